using UnityEngine;

/// <summary>
/// Used to stop objects from rotating as their parent object rotates, used to make up for fixed math limitations when animating. Does this by just working backwards from the parent object
/// </summary>
public class NullifyParentRotation : MonoBehaviour {
    Quaternion rotation;
    private void Awake()
    {
        
    }
    private void LateUpdate()
    {
        // Applies the negated Euler angles of the parent's local rotation; this cancels exactly
        // when the parent rotates on one axis, as in 2D.
        transform.localRotation = Quaternion.Euler(-transform.parent.localRotation.eulerAngles);
    }
}
