/*
 * Component that holds a serialized scale curve and an empty AnimateClick.
 */
using BoplFixedMath;
using UnityEngine;
using UnityEngine.Internal;

public class NullAbility : MonoBehaviour
{
    [SerializeField] private AnimationCurve ScaleAnim;

    private void AnimateClick()
    {
    }
}
