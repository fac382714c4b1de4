/*
 * A named, serializable sequence of velocity frames for the Inspector to edit.
 */
using System;

[Serializable]
public struct VAnimation
{
	public string name;
	public VelocityFrame[] animation;
}
