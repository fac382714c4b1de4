using UnityEngine;
using BoplFixedMath;

public class MotionBlur : MonoBehaviour
{
    static float SpeedRange = 300f;
    private SpriteRenderer spriteRen;
    private BoplBody body;
    // Start is called before the first frame update
    void Start()
    {
        spriteRen = GetComponent<SpriteRenderer>();
        body = GetComponent<BoplBody>();
        if (body == null) {
            body = GetComponentInParent<BoplBody>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Maps each velocity component from -300..300 to 0..1: 0 gives 0.5 and 150 gives 0.75.
        // Values outside that range fall outside 0..1. Blue is always 0.5.
        Color col = new Color(clampFrom0to1((float)body.velocity.x), clampFrom0to1((float)body.velocity.y), clampFrom0to1(0), 1);//this is creating the motion map for opengl, values below 0.5 mean negative velocity, where above mean positive, it goes both directions so 0.5 is 0 velocity, and can be assigned to rest
        // Reading material gives this renderer its own material instance, so each sprite carries
        // its own velocity.
        spriteRen.material.SetColor("_Velocity", col);
    }
    float clampFrom0to1(float input)
    {
        return (input + SpeedRange) / (2f * SpeedRange);
    }
}
