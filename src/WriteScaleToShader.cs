/*
 * Each frame, copies the transform's local x scale into the "_Scale" float on the sprite's
 * material.
 */
using UnityEngine;

public class WriteScaleToShader : MonoBehaviour
{
    private SpriteRenderer spriteRen;

    void Awake()
    {
        spriteRen = GetComponent<SpriteRenderer>();
    }

    void Start()
    {

    }

    void Update()
    {
        // This goes through the material property, not sharedMaterial.
        spriteRen.material.SetFloat("_Scale", transform.localScale.x);
    }

    void OnDrawGizmos()
    {
        
    }
}
