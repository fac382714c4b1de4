using UnityEngine;

public class VaryScaleWithWorldPos : MonoBehaviour
{
    public float yStrength = 0;
    public float xStrength = 0;
    public Vector2 offset;
    
    private Vector3 scaleOrigin;
    // Start is called before the first frame update
    void Start()
    {
        scaleOrigin = transform.localScale;
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 newScale = transform.localScale;
        // Only Y scale varies. Sine takes world units as radians, so the pattern repeats every 2π
        // units.
        newScale.y =
            scaleOrigin.y + Mathf.Sin(transform.position.x + offset.x) * xStrength + Mathf.Sin(transform.position.y + offset.y) * yStrength;
        transform.localScale = newScale;
    }
}
