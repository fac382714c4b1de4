/*
 * Shakes an object using a trauma value that callers raise and that decays linearly over time.
 * Each frame the offset is maxOffset × trauma² × Perlin noise centred on zero. The offset is
 * written as the object's world position, which returns to the origin once trauma reaches zero.
 */
using UnityEngine;

public class ShakableCamera : MonoBehaviour
{
    public float traumaDecayRate = 0.6f;
    public float maxOffset = 1.5f;
    public float perlinSpeed = 16f;
    public float maxTrauma = 1.0f;
    public bool shakeX = true;
    public bool shakeY = true;
    public Settings settings;

    private float trauma;
    private float shake;
    private float seed = 0.23f;
    void Start()
    {
        trauma = 0f;
    }

    public float GetTrauma()
    {
        return trauma;
    }

    public void AddTrauma(float deltaTrauma)
    {
        // Adds to trauma and caps it at maxTrauma. AddMinTrauma instead only raises trauma to at
        // least minTrauma.
        trauma = Mathf.Min(maxTrauma, trauma + deltaTrauma);
    }

    public void AddMinTrauma(float minTrauma)
    {
        trauma = Mathf.Min(Mathf.Max(trauma, minTrauma), maxTrauma);
    }

    void Update()
    {
        // When shaking is disallowed, the method exits before decay, so trauma and position stay
        // as they are.
        if (!settings.AllowScreenShake)
            return;

        trauma -= traumaDecayRate * Time.deltaTime;
        trauma = (trauma < 0) ? 0 : trauma;

        if (trauma == 0)
        {
            transform.position = Vector3.zero;
            return;
        }

        // Squaring softens small trauma. A trauma of 0.5 gives a shake of 0.25, so with maxOffset
        // 1.5 the offset stays within roughly ±0.375.
        shake = trauma*trauma;

        float xoff = 0;
        float yoff = 0;

        if (shakeX)
            xoff = maxOffset * shake * (Mathf.PerlinNoise(Time.time*perlinSpeed, seed) - 0.5f) * 2 ;
        // The y axis samples noise with a shifted seed so it moves independently of x.
        if (shakeY)
            yoff = maxOffset * shake * (Mathf.PerlinNoise(Time.time*perlinSpeed, seed + 0.5f) - 0.5f) * 2 ;
        
        Vector3 offset = new Vector3(xoff, yoff, 0);
        transform.position = offset;
    }
}
