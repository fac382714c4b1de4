/*
 * Holds named sprite animations as a Unity asset and looks them up by name. The inspector fills
 * three arrays of frame, velocity and 2D animations; OnEnable copies each into a name-keyed
 * dictionary. GetAnimation, GetVelocityMap and Get2DAnimation read from those dictionaries and
 * throw when a name is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BoplFixedMath;


/// <summary>
/// Pairs a sprite with a speed range given by speedFrom and speedTo as fixed-point values.
/// </summary>
[Serializable]
public struct VelocityFrame
{
    public Sprite sprite;
    public Fix speedFrom;
    public Fix speedTo;
    public VelocityFrame(Sprite sprite, Fix from, Fix to)
    {
        this.sprite = sprite;
        this.speedFrom = from;
        this.speedTo = to;
    }
}


/// <summary>
/// One sprite and how long it stays shown, as a whole count.
/// </summary>
[Serializable]
public struct SpriteFrame
{
    public Sprite sprite;
    public int frameDuration;
    public SpriteFrame(Sprite sprite, int frameDuration)
    {
        this.sprite = sprite;
        this.frameDuration = frameDuration;
    }
}
[Serializable]
public struct Animation
{
    public string name;
    public SpriteFrame[] animation;

    public Animation(string name, SpriteFrame[] animation)
    {
        this.name = name;
        this.animation = animation;
    }
}
/// <summary>
/// A sequence of sprite frames plus its own frameDuration; Animation2D groups several of these
/// under one name.
/// </summary>
[Serializable]
public struct Animation2DFrame
{
    public SpriteFrame[] animation;
    public int frameDuration;

    public Animation2DFrame(string name, SpriteFrame[] animation, int frameDuration)
    {
        this.animation = animation;
        this.frameDuration = frameDuration;
    }
}

[Serializable]
public struct Animation2D
{
    public Animation2DFrame[] animation2D;
    public string name;

    public Animation2D(string name, Animation2DFrame[] animation2D)
    {
        this.animation2D = animation2D;
        this.name = name;
    }
}


[CreateAssetMenu(fileName = "Data", menuName = "2DAnimation/AnimationData", order = 1)]
public class AnimationData : ScriptableObject
{
    public int defaultFrameDuration;
    public Animation[] animations;
    public VAnimation[] velocityAnimations;
    public Animation2D[] animation2Ds;

    Dictionary<string, SpriteFrame[]> spriteFrames = new Dictionary<string, SpriteFrame[]>();
    Dictionary<string, VelocityFrame[]> velocityFrames = new Dictionary<string, VelocityFrame[]>();
    Dictionary<string, Animation2DFrame[]> animation2DFrames = new Dictionary<string, Animation2DFrame[]>();

    /// <summary>
    /// Each array is keyed by its entries' name; Dictionary.Add throws on a duplicate name, so
    /// names must be unique within each array, and a null or empty array leaves its dictionary
    /// empty.
    /// </summary>
    private void OnEnable()
    {
        if (animations != null && animations.Length > 0)
        {
            for (int i = 0; i < animations.Length; i++)
            {
                spriteFrames.Add(animations[i].name, animations[i].animation);
            }
        }
        if (velocityAnimations != null && velocityAnimations.Length > 0)
        {
            for (int i = 0; i < velocityAnimations.Length; i++)
            {
                velocityFrames.Add(velocityAnimations[i].name, velocityAnimations[i].animation);
            }
        }
        if (animation2Ds != null && animation2Ds.Length > 0)
        {
            for (int i = 0; i < animation2Ds.Length; i++)
            {
                animation2DFrames.Add(animation2Ds[i].name, animation2Ds[i].animation2D);
            }
        }
    }

    public SpriteFrame[] GetAnimation(string animationName)
    {
        if (spriteFrames.TryGetValue(animationName, out SpriteFrame[] animation))
        {
            return animation;
        }
        // A missing name raises a plain Exception carrying the name rather than returning null, so
        // a bad name fails at the lookup.
        throw new Exception("animation '" + animationName + " is not specified");
    }
    public VelocityFrame[] GetVelocityMap(string animationName)
    {
        if (velocityFrames.TryGetValue(animationName, out VelocityFrame[] animation))
        {
            return animation;
        }
        throw new Exception("Velocity animation '" + animationName + "' is not specified");
    }
    public Animation2DFrame[] Get2DAnimation(string animationName)
    {
        if (animation2DFrames.TryGetValue(animationName, out Animation2DFrame[] animation))
        {
            return animation;
        }
        throw new Exception("2danimation '" + animationName + " is not specified");
    }
}
