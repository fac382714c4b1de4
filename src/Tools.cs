/*
 * Static helpers for fixed-point vector math, rotation from directions, curve durations and layer
 * mask tests. The debug drawing helpers last for one frame, one fixed step or a given time.
 */
using BoplFixedMath;
using UnityEngine;

public static class Tools
{

	public static void print(string msg)
	{
		Debug.LogFormat(LogType.Log, LogOption.NoStacktrace, null, "{0}", msg);
	}

	public static Vec2 Reflect(Vec2 v, Vec2 n)
	{
		// With n a unit normal, the result reverses v's component along n and keeps its component
		// along p. Since p appears in both factors, its sign does not matter. For v (1, -1) and n
		// (0, 1), this gives (1, 1).
		var p = Vec2.MulByNegI(n);
		
		return n * Vec2.Dot(-v, n) + p * Vec2.Dot(p, v);
	}

	public static Fix GetRotationFromDirection(Vec2 dir, Vec2 upVector)
	{
		// Acos gives 0..π from upVector. When dir has positive x, the angle becomes 2π minus that
		// value. With up (0, 1), (-1, 0) therefore gives π/2 and (1, 0) gives 3π/2, in radians.
		var angle = Fix.Acos(Vec2.Dot(Vec2.Normalized(dir), Vec2.Normalized(upVector)));
		if (dir.x > 0)
		{
			angle = Fix.PiTimes2 - angle;
		}

		return angle;
	}

	public static float Duration(this AnimationCurve curve)
	{
		// Returns the last key's time. An empty curve throws an index exception.
		return curve.keys[curve.keys.Length - 1].time;
	}
	
	public static Fix Duration(this AnimationCurveFixed curve)
	{
		return curve.keys[curve.keys.Length - 1].time;
	}
	
	public static void SetRotationFromUpDirection(Vec2 direction, FixTransform t)
	{
		t.up = direction;
	}

	public static void SetRotationFromInput(FixTransform fixTrans, Vec2 input, Fix deadZoneRadius, Vec2 upVector)
	{
		// The dead zone is tested per axis, so it is a square rather than a circle. With radius
		// 0.2, (0.15, 0.15) is ignored even though its length is about 0.21.
		if (!(Fix.Abs(input.x) >= deadZoneRadius || Fix.Abs(input.y) >= deadZoneRadius)) return;

		// Input and upVector are normalized before Acos, so the input length does not change the angle. The rotation is
		// stored in degrees.
		var angle = Fix.Acos(Vec2.Dot(Vec2.Normalized(input), Vec2.Normalized(upVector)));
		if (input.x > 0)
			angle = Fix.PiTimes2 - angle;
		
		fixTrans.rotation = angle * (Fix)180 / Fix.Pi;
	}

	public static Fix Angle2(Vec2 a, Vec2 b)
	{
		// Scaling each vector by the other's length makes them equal in length. 2·atan2 of their
		// difference and sum then gives the angle in 0..π. For a (1, 0) and b (0, 2), this is
		// 2·atan2(√5, √5) = π/2.
		var _a = a * Vec2.Magnitude(b);
		var _b = b * Vec2.Magnitude(a);
		return (Fix) 2 * Fix.Atan2(Vec2.Magnitude(_a - _b), Vec2.Magnitude(_a + _b));
	}

	public static bool LayerMaskContains(LayerMask mask, string LayerMaskName)
	{
		return ((1 << LayerMask.NameToLayer(LayerMaskName)) & mask.value) != 0;
	}

	public static bool LayerMaskContains(LayerMask mask, int layer)
	{
		return ((1 << layer) & mask.value) != 0;
	}
	
	
	public static void Debug_DrawLine_fu(Vec2 from, Vec2 to, Color c)
	{
		// _fu draws last one fixed simulation step, and _u draws last one rendered frame.
		Debug.DrawLine((Vector3)from, (Vector3)to, c, (float)GameTime.FixedTimeStep);
	}
	
	public static void Debug_DrawLine(Vec2 from, Vec2 to, Color c, float time)
	{
		Debug.DrawLine((Vector3)from, (Vector3)to, c, time);
	}
	
	public static void Debug_DrawPos_fu(Vec2 pos, Color c)
	{
		Vector3 offset = new Vector2(0.3f, 0.3f);
		Debug.DrawLine((Vector3)pos + offset, (Vector3)pos - offset, c, (float)GameTime.FixedTimeStep);
		offset = new Vector2(-0.3f, 0.3f);
		Debug.DrawLine((Vector3)pos + offset, (Vector3)pos - offset, c, (float)GameTime.FixedTimeStep);
	}
	
	public static void Debug_DrawPos_u(Vec2 pos, Color c)
	{
		Vector3 offset = new Vector2(0.3f, 0.3f);
		Debug.DrawLine((Vector3)pos + offset, (Vector3)pos - offset, c, Time.deltaTime);
		offset = new Vector2(-0.3f, 0.3f);
		Debug.DrawLine((Vector3)pos + offset, (Vector3)pos - offset, c, Time.deltaTime);
	}
	
	public static void Debug_DrawPos(Vec2 pos, Color c, float time)
	{
		Vector3 offset = new Vector2(0.3f, 0.3f);
		Debug.DrawLine((Vector3)pos + offset, (Vector3)pos - offset, c, time);
		offset = new Vector2(-0.3f, 0.3f);
		Debug.DrawLine((Vector3)pos + offset, (Vector3)pos - offset, c, time);
	}
	
	public static void Debug_DrawAABB(AABB bb, Color c, float time)
	{
		var bl = (Vector2) bb.min;
		var tr = (Vector2) bb.max;
		var tl = (Vector2) bb.min;
		tl.y = tr.y;
		var br = (Vector2) bb.max;
		br.y = bl.y;
		Debug.DrawLine(tl, tr, c, time);
		Debug.DrawLine(tr, br, c, time);
		Debug.DrawLine(br, bl, c, time);
		Debug.DrawLine(bl, tl, c, time);
	}
	
	public static void Debug_DrawLine_u(Vec2 from, Vec2 to, Color c)
	{
		Debug.DrawLine((Vector3)from, (Vector3)to, c, Time.deltaTime);
	}
}
