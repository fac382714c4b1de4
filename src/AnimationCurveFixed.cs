/*
 * Turns a serialized Unity AnimationCurve into fixed-point keyframes and samples it with cubic
 * Hermite interpolation between the two keys around t. Init must run first to fill keys. Evaluate
 * still reads the curve's pre- and post-wrap modes on each call. For Loop and PingPong it folds
 * times outside the key range back inside; for any other mode it holds the end key's value.
 */
using BoplFixedMath;
using UnityEngine;
[System.Serializable]
public class AnimationCurveFixed
{
    [SerializeField]
    private AnimationCurve Anim;

    public KeyFrameF[] keys;
    public Fix Evaluate(Fix t)
    {
        if (keys.Length >= 2 && t <= keys[0].time)
        {
            Fix firstFrame = keys[0].time;
            Fix animLen = keys[keys.Length - 1].time - firstFrame;
            switch (Anim.preWrapMode)
            {
                case WrapMode.Loop:
                    t -= firstFrame;
                    // Counts back from the last key by the overshoot; for example, keys at 0 and 2
                    // with t = -0.5 give 2 - 0.5 = 1.5.
                    t = (animLen - Fix.SlowMod(Fix.SlowAbs(t), animLen));

                    t += firstFrame;
                    break;
                case WrapMode.PingPong:
                    t -= firstFrame;
                    int close = (int)Fix.SlowAbs(t / animLen);
                    t = (animLen - Fix.SlowMod(Fix.SlowAbs(t), animLen));
                    t = Fix.SlowMod(t, animLen);
                    if (close % 2 == 0)
                    {
                        t = animLen - t;
                    }

                    t += firstFrame;
                    break;
                default:
                    return keys[0].value;
            }
        }
        else if (keys.Length >= 2 && t >= keys[keys.Length - 1].time)
        {
            Fix firstFrame = keys[0].time;
            Fix animLen = keys[keys.Length - 1].time - firstFrame;
            switch (Anim.postWrapMode)
            {
                case WrapMode.Loop:
                    t -= firstFrame;
                    // Keys at 0 and 2 with t = 2.5 give 0.5, and a t exactly on the last key wraps
                    // to the first key.
                    t = Fix.SlowMod(t, animLen);
                    t += firstFrame;
                    break;
                case WrapMode.PingPong:
                    t -= firstFrame;
                    int close = (int)Fix.SlowAbs(t / animLen);
                    t = Fix.SlowMod(t, animLen);
                    // Odd passes run backwards: t = 2.5 over a length of 2 gives close 1 and a
                    // remainder of 0.5, which is mirrored to 1.5.
                    if (close % 2 != 0)
                    {
                        t = animLen - t;
                    }
                    t += firstFrame;
                    break;
                default:
                    return keys[keys.Length - 1].value;
            }
        }

        for (int i = 1; i < keys.Length; i++)
        {
            if (t <= keys[i].time)
            {
                return Evaluate(t, keys[i - 1], keys[i]);
            }
        }


        // Reached when there are fewer than two keys, so an empty or single-key curve evaluates to
        // zero.
        return Fix.Zero;
    }


    Fix Evaluate(Fix t, KeyFrameF key1, KeyFrameF key2)
    {
        Fix distance = key2.time - key1.time;

        t = (t - key1.time) / distance;

        // Tangents are per unit of time while t is normalized to 0..1, so they are scaled by the
        // segment length.
        Fix m1 = key1.outTangent * distance;
        Fix m2 = key2.inTangent * distance;

        Fix t2 = t * t;
        Fix t3 = t2 * t;

        Fix h0 = 2 * t3 - 3 * t2 + 1;
        Fix h1 = t3 - 2 * t2 + t;
        Fix h2 = t3 - t2;
        Fix h3 = -2 * t3 + 3 * t2;

        return h0 * key1.value + h1 * m1 + h2 * m2 + h3 * key2.value;
    }

    public void Init()
    {
        keys = new KeyFrameF[Anim.length];
        for (int i = 0; i < Anim.length; i++)
        {
            keys[i] = new KeyFrameF()
            {
                value = (Fix)Anim.keys[i].value,
                time = (Fix)Anim.keys[i].time,
                inTangent = (Fix)Anim.keys[i].inTangent,
                outTangent = (Fix)Anim.keys[i].outTangent
            };
        }
    }
}
