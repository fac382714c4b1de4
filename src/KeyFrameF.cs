/*
 * A serializable curve key in Fix: time, value, and in and out tangents.
 */
using System;
using BoplFixedMath;

[Serializable]
public struct KeyFrameF
{
	public Fix time;
	public Fix value;
	public Fix inTangent;
	public Fix outTangent;
}
