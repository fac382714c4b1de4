/*
 * Mirrors an object horizontally by swapping its local scale between (1,1,1) and (-1,1,1), and
 * tracks the facing in a flag.
 */
using UnityEngine;

public class FlippingTransform : MonoBehaviour
{
    private readonly Vector3 faceRight = new Vector3(1,1,1);
    private readonly Vector3 faceLeft = new Vector3(-1,1,1);

    private bool isFacingRight = true;
    public void alignTransform(bool facingRight)
    {
        isFacingRight = facingRight;
        transform.localScale = facingRight ? faceRight : faceLeft;
    }
    
    public void flipFacing()
    {
        // The new scale is picked from the old flag, so the flag is inverted only after this line.
        transform.localScale = isFacingRight ? faceLeft : faceRight;
        isFacingRight = !isFacingRight;
    }

    public bool facingRight()
    {
        return isFacingRight;
    }
}
