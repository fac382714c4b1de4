/*
 * Drives the darkness aura's visuals from a local clock: glow shader radii, flare alpha, character
 * tint and a black fade follow curves or lerps in AnimateEffects, which runs on Start, every frame
 * and on RestartEffects. StartUnstableAnimation records the clock time from which UnstableScale
 * scales the aura. ExitEffect and CancelEffect reset the tint and spawn one-off prefabs at the
 * aura.
 */
using TMPro;
using UnityEngine;

public class DarknessAura : MonoBehaviour
{
    public SpriteRenderer redGlow;
    public SpriteRenderer blackGlow;
    public SpriteRenderer blackStreams;
    public SpriteRenderer BlackFade;
    public SpriteRenderer OrangeFlare;
    public Color TargetColor;
    public SpriteRenderer character;


    public SpriteRenderer BlackBorderPrefab;
    public SpriteRenderer BlackSpherePrefab;
    public SpriteRenderer ExitEffectPrefab;

    public AnimationCurve RedGlowAnimation;
    public AnimationCurve BlackGlowAnimation;
    public AnimationCurve BlackStreamsAnimation;
    public AnimationCurve OrangeFlareAnimation;
    public AnimationCurve UnstableScale;



    public float BlackFadeAlphaFrom;
    public float BlackFadeAlphaTo;
    public float BlackFadeAnimTime = 3f;


    float TimeSetUnstable;
    /// <summary>
    /// Seconds since the last restart, advanced by frame time, so the aura follows rendered frames
    /// rather than simulation ticks.
    /// </summary>
    float localTime = 0;


    public float maxAffectRadius = 1f;
    private const string property = "_AffectRadius";

    // Start is called before the first frame update
    void Start()
    {
        localTime = 0f;
        AnimateEffects();
        transform.localScale = new Vector3(1f, 1f, 1f);
    }

    // Update is called once per frame
    void Update()
    {
        localTime += Time.deltaTime;
        AnimateEffects();
    }

    public void RestartEffects()
    {
        localTime = 0f;
        AnimateEffects();
        // float.MaxValue turns unstable scaling off, since localTime never exceeds it.
        TimeSetUnstable = float.MaxValue;
        transform.localScale = new Vector3(1f, 1f, 1f);
    }

    private void AnimateEffects()
    {
        redGlow.material.SetFloat(property,  RedGlowAnimation.Evaluate(localTime));
        blackGlow.material.SetFloat(property,  BlackGlowAnimation.Evaluate(localTime));
        blackStreams.material.SetFloat(property,  BlackStreamsAnimation.Evaluate(localTime));
        // Tint duration is the time of RedGlowAnimation's last key, or 1 when it has no keys;
        // Color.Lerp clamps, so with a 3 second curve the character is half tinted at 1.5 seconds
        // and stays fully tinted after 3.
        float animationTime = 1f;
        if (RedGlowAnimation != null && RedGlowAnimation.keys.Length >= 1)
        {
            animationTime = RedGlowAnimation.keys[RedGlowAnimation.keys.Length-1].time;
        }

        Color temp = OrangeFlare.color;
        temp.a = OrangeFlareAnimation.Evaluate(localTime);
        OrangeFlare.color = temp;

        character.color = Color.Lerp(Color.white, TargetColor, localTime / animationTime);

        temp = BlackFade.color;
        // Black fade alpha moves linearly from BlackFadeAlphaFrom to BlackFadeAlphaTo over
        // BlackFadeAnimTime seconds, then holds.
        temp.a = Mathf.Lerp(BlackFadeAlphaFrom, BlackFadeAlphaTo, localTime / BlackFadeAnimTime);
        BlackFade.color = temp;

        if (TimeSetUnstable < localTime)
        {
            // Scale is evaluated on the time since becoming unstable and keeps the current z.
            float scale = UnstableScale.Evaluate(localTime - TimeSetUnstable);
            transform.localScale = new Vector3(scale, scale, transform.localScale.z);
        }
    }

    public void StartUnstableAnimation(bool isUnstable)
    {
        if (isUnstable)
        {
            TimeSetUnstable = localTime;
        }
        else
        {
            TimeSetUnstable = float.MaxValue;
        }
    }

    public void ExitEffect()
    {
        character.color = Color.white;
        // The spawn point adds the sphere prefab's own position to the aura's position as an
        // offset.
        Vector3 sphereLocation = transform.position + BlackSpherePrefab.transform.position;

        GameObject.Instantiate(BlackBorderPrefab, sphereLocation, Quaternion.identity);
        GameObject.Instantiate(BlackSpherePrefab, sphereLocation, Quaternion.identity);
    }

    public void CancelEffect()
    {
        character.color = Color.white;
        Vector3 sphereLocation = transform.position + BlackSpherePrefab.transform.position;

        GameObject.Instantiate(ExitEffectPrefab, sphereLocation, Quaternion.identity);
    }
}
