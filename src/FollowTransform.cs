using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Will position your transform to align with the Leader transform. Handles the difference if the leader has a rigidbody
/// </summary>
public class FollowTransform : MonoBehaviour {

    public Transform Leader; // Something to follow

    public bool DestroyWhenLeaderIsDestroyed; // destroy this game object when the leader is destroyed
    public bool DisableRenderersWhenLeaderIsInactive; //should any renderers that i have be disabled when the leader is disabled
    List<Renderer> Renderers; //all renderers i have

    private Rigidbody2D body; //do i have a rigidbody component

    private Vector3 PositionOffset; // the distance from the leader

    private bool initializedPosition;




    /// <summary>
    /// Start only sets up the follow offset when Init has not already been called, so an earlier
    /// Init keeps its offset.
    /// </summary>
    private void Start() {
        if(!initializedPosition) {
            Init();
        }
    }

    public void Init() {
        // The local position becomes the world offset from the leader: a local position of (1, 0,
        // 0) keeps this object one unit right of the leader.
        PositionOffset = transform.localPosition;
        AlignPositionInstantly();

        initializedPosition = true;
    }

	// get rigidbody and renderers
	private void Awake() {
        Renderers = new List<Renderer>();
        body = GetComponent<Rigidbody2D>();
        GetComponentsInChildren(Renderers);
    }

    // align position with the leader
    private void LateUpdate() {
        AlignPosition();
    }

    //move the transform to align its position with the leader
    public void AlignPositionInstantly() {
        if(Leader !=null) {
            transform.position = Leader.position + PositionOffset;

            if(body!=null) {
                // The body is moved too, so the rigidbody's position matches the transform at
                // once.
                body.position = transform.position;
            }
        }
    }

    //align the transform using its rigidbody if avaiable
    public void AlignPosition() {

        if(Leader != null) {

            if(body!=null) {
                // MovePosition applies during the next physics step, so an object with a rigidbody
                // follows through physics instead of being placed directly.
                body.MovePosition(Leader.position + PositionOffset);
            } else {
                transform.position = Leader.position + PositionOffset;
            }

            if (DisableRenderersWhenLeaderIsInactive && Renderers.Count>=1) {
                for (int i = 0; i < Renderers.Count; i++) {
                    Renderers[i].enabled = Leader.gameObject.activeInHierarchy;
                }
            }
        } else if(DestroyWhenLeaderIsDestroyed) {
            Destroy(gameObject);
        }
    }

}
