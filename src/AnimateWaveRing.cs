/*
 * Feeds an animation curve's value into the sprite material's _Progress property each frame,
 * pausing while game time is stopped. With selfDestruct set, it destroys the object once the
 * curve's duration has passed.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimateWaveRing : MonoBehaviour
{
    public AnimationCurve animation;
    Material mat;
    float timePassed;
	public bool selfDestruct;
	void Awake()
    {
        mat = GetComponent<SpriteRenderer>().material;
    }

    void Start()
    {
        timePassed = 0;
    }

    void Update()
    {
        if(GameTime.IsTimeStopped())
        {
            return;
        }
        timePassed += Time.deltaTime;
        float scale = animation.Evaluate(timePassed);
        mat.SetFloat("_Progress", scale);
        if(!selfDestruct)return;
        if(timePassed >= Tools.Duration(animation))
        {
            Destroy(gameObject);
        }
    }
}
