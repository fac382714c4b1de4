/*
 * Draws an arrow for a force vector. The bar is stretched and the tip moved to match the scaled
 * force length, and the arrow is rotated to point along the force. Both sprites are hidden when
 * the length is below minLength.
 */
using UnityEngine;
using BoplFixedMath;

public class ForceArrow : MonoBehaviour {
	public SpriteRenderer rectangle;
	public SpriteRenderer Triangle;

	public float forceMultiplier = 0.1f;
	public float minLength = 1.0f;
    private Vector3 triangleStartPos, RectangleStartPos;
    private Vector3 oScaleTriangle, oScaleRectangle;
    private void Awake()
    {
        triangleStartPos = Triangle.transform.position;
        RectangleStartPos = rectangle.transform.position;
        oScaleTriangle = Triangle.transform.localScale;
        oScaleRectangle = rectangle.transform.localScale;
    }
	public void SetForce(Vector2 force) {
		force *= forceMultiplier;
		float length = force.magnitude;
		if (length < minLength) {
			this.rectangle.enabled = false;
			this.Triangle.enabled = false;
		} else if (!this.rectangle.enabled) {
			this.rectangle.enabled = true;
			this.Triangle.enabled = true;
		}
        // Undoes the parent's scale so the arrow keeps its proportions.
        float invertX = 1 /transform.parent.localScale.x;
        float invertY = 1 /transform.parent.localScale.y;
        transform.localScale = new Vector3(invertX, invertY, 1);

        // For a force of (0, 30) and a multiplier of 0.1, length is 3. The bar's y scale becomes 3
        // and the tip sits at 2.8.
        Triangle.transform.localPosition = new Vector3(Triangle.transform.localPosition.x, length - 0.2f, 0);
        rectangle.transform.localScale= new Vector3(oScaleRectangle.x, length, 1);
        // Skips rotating a zero vector, which would divide by zero.
        if (length != 0)
            transform.rotation = Quaternion.FromToRotation(Vector3.up, force / length);
    }
}
