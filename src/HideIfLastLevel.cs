using UnityEngine;

/// <summary>
/// The Unity hooks are empty, so this component has no effect.
/// </summary>
public class HideIfLastLevel : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
