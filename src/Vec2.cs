using System;
using UnityEngine;

namespace BoplFixedMath
{
	/// <summary>
	/// Deterministic 2D vector of two Fix values. A unit vector doubles as a rotation: ComplexMul multiplies two
	/// of them as complex numbers, which adds their angles.
	/// </summary>
	[Serializable]
	public struct Vec2
	{
		public Fix x;
		public Fix y;

		public static readonly Vec2 zero = new Vec2(Fix.Zero, Fix.Zero);
		public static readonly Vec2 up = new Vec2(Fix.Zero, Fix.One);
		public static readonly Vec2 down = new Vec2(Fix.Zero, Fix.NegativeOne);
		public static readonly Vec2 left = new Vec2(Fix.NegativeOne, Fix.Zero);
		public static readonly Vec2 right = new Vec2(Fix.One, Fix.Zero);

		public Vec2(Fix x, Fix y)
		{
			this.x = x;
			this.y = y;
		}

		/// <summary>The unit vector at the given angle in radians.</summary>
		public Vec2(Fix angle)
		{
			x = Fix.Cos(angle);
			y = Fix.Sin(angle);
		}

		public static Vec2 operator +(Vec2 a, Vec2 b) => new Vec2(a.x + b.x, a.y + b.y);
		public static Vec2 operator -(Vec2 a, Vec2 b) => new Vec2(a.x - b.x, a.y - b.y);
		public static Vec2 operator -(Vec2 a) => new Vec2(-a.x, -a.y);
		public static Vec2 operator *(Vec2 a, Fix s) => new Vec2(a.x * s, a.y * s);
		public static Vec2 operator *(Fix s, Vec2 a) => new Vec2(a.x * s, a.y * s);
		public static Vec2 operator /(Vec2 a, Fix s) => new Vec2(a.x / s, a.y / s);
		public static bool operator ==(Vec2 a, Vec2 b) => a.x == b.x && a.y == b.y;
		public static bool operator !=(Vec2 a, Vec2 b) => a.x != b.x || a.y != b.y;

		public static implicit operator Vector2(Vec2 v) => new Vector2((float)v.x, (float)v.y);
		public static implicit operator Vector3(Vec2 v) => new Vector3((float)v.x, (float)v.y, 0f);
		public static explicit operator Vec2(Vector2 v) => new Vec2(v.x, v.y);
		public static explicit operator Vec2(Vector3 v) => new Vec2(v.x, v.y);

		public Vector3 ToVector() => (Vector3)this;
		public Vector2 ToVector2() => (Vector2)this;

		public override bool Equals(object obj) => obj is Vec2 other && this == other;
		public override int GetHashCode() => x.GetHashCode() * 31 + y.GetHashCode();
		public override string ToString() => "(" + x + ", " + y + ")";

		public static Fix Dot(Vec2 a, Vec2 b) => a.x * b.x + a.y * b.y;

		/// <summary>The z part of the 3D cross product: positive when b lies counter-clockwise of a.</summary>
		public static Fix Cross(Vec2 a, Vec2 b) => a.x * b.y - a.y * b.x;

		/// <summary>The cross product of an angular velocity (about z) with a vector: w x r.</summary>
		public static Vec2 CrossProduct2(Fix w, Vec2 r) => new Vec2(-w * r.y, w * r.x);

		public static Fix SqrMagnitude(Vec2 v) => v.x * v.x + v.y * v.y;

		/// <summary>The length, computed on the raw values so large vectors don't overflow.</summary>
		public static Fix Magnitude(Vec2 v)
		{
			Int128 sum = (Int128)v.x.rawValue * v.x.rawValue + (Int128)v.y.rawValue * v.y.rawValue;
			return Fix.FromRaw((long)Fix.ISqrt((UInt128)sum));
		}

		public static Fix Distance(Vec2 a, Vec2 b) => Magnitude(a - b);

		/// <summary>Divides by the length; a zero vector has none and throws.</summary>
		public static Vec2 Normalized(Vec2 v) => v / Magnitude(v);

		/// <summary>Like Normalized, but a zero vector stays zero.</summary>
		public static Vec2 NormalizedSafe(Vec2 v)
		{
			Fix magnitude = Magnitude(v);
			return magnitude == Fix.Zero ? zero : v / magnitude;
		}

		public Vec2 NormalizedSafe() => NormalizedSafe(this);

		public static Vec2 ComplexMul(Vec2 a, Vec2 b) => new Vec2(a.x * b.x - a.y * b.y, a.x * b.y + a.y * b.x);

		/// <summary>Turns the vector a quarter turn counter-clockwise.</summary>
		public static Vec2 MulByI(Vec2 v) => new Vec2(-v.y, v.x);

		public Vec2 MulByI() => MulByI(this);

		/// <summary>Turns the vector a quarter turn clockwise.</summary>
		public static Vec2 MulByNegI(Vec2 v) => new Vec2(v.y, -v.x);

		public static Vec2 Lerp(Vec2 a, Vec2 b, Fix t) => a + (b - a) * t;

		/// <summary>Lerp, then normalised.</summary>
		public static Vec2 nlerp(Vec2 a, Vec2 b, Fix t) => NormalizedSafe(Lerp(a, b, t));

		/// <summary>Turns a toward b by the fraction t of the angle between them; the length is lerped.</summary>
		public static Vec2 Slerp(Vec2 a, Vec2 b, Fix t)
		{
			Fix lengthA = Magnitude(a);
			Fix lengthB = Magnitude(b);
			if (lengthA == Fix.Zero || lengthB == Fix.Zero)
			{
				return Lerp(a, b, t);
			}
			Fix angle = Fix.Atan2(Cross(a, b), Dot(a, b));
			return ComplexMul(a / lengthA, new Vec2(angle * t)) * Fix.Lerp(lengthA, lengthB, t);
		}

		/// <summary>The angle of the vector in radians, in [0, 2 Pi).</summary>
		public static Fix NormalizedVectorAngle(Vec2 v)
		{
			Fix angle = Fix.Atan2(v.y, v.x);
			return angle < Fix.Zero ? angle + Fix.PiTimes2 : angle;
		}

		/// <summary>
		/// Turns the unit vector current toward the unit vector target by at most maxRadiansDelta; returns target once
		/// it is within reach.
		/// </summary>
		public static Vec2 ApproachNormalizedVector(Vec2 current, Vec2 target, Fix maxRadiansDelta)
		{
			Fix angle = Fix.Atan2(Cross(current, target), Dot(current, target));
			if (Fix.Abs(angle) <= maxRadiansDelta)
			{
				return target;
			}
			return ComplexMul(current, new Vec2(angle > Fix.Zero ? maxRadiansDelta : -maxRadiansDelta));
		}
	}
}
