/*
 * Deterministic fixed-point maths: conversions to and from int, long, float and double; arithmetic
 * that widens to Int128 and rounds through RoundShift; an integer square root; and Sin, Cos and
 * Atan2 computed by CORDIC loops at 61 fractional bits. SinCos wraps and folds the angle into
 * [-Pi/2, Pi/2] before rotating, while Atan2 rescales the vector and moves it to the right
 * half-plane before vectoring. Acos is built from Sqrt and Atan2. Both loops read the shared
 * read-only atanTable, which is built once when the type loads and whose 62 entries set the number
 * of iterations.
 */
using System;

namespace BoplFixedMath
{
	/// <summary>
	/// Deterministic fixed-point number: a 64-bit raw value with 32 fractional bits. All maths is done on
	/// integers, so every machine computes the same bits. Multiplication and division round to the nearest
	/// raw step, halves away from zero, so (-a) * b == -(a * b).
	/// </summary>
	[Serializable]
	public struct Fix
	{
		const int FractionBits = 32;
		const long OneRaw = 1L << FractionBits;

		// Inside Sin, Cos and Atan2 angles and vectors carry 61 fractional bits.
		const int CordicBits = 61;
		const long PiCordic = 7244019458077122842L;
		const long PiOver2Cordic = 3622009729038561421L;
		const long CordicGain = 1400229935014726477L;
		/// <summary>
		/// Built once when the type loads; both CORDIC loops run exactly one iteration per entry.
		/// </summary>
		static readonly long[] atanTable = BuildAtanTable();

		/// <summary>
		/// The number times 2^32, so 1.5 is stored as 3 &lt;&lt; 31 and -1 as -(1 &lt;&lt; 32); the
		/// smallest step is 2^-32.
		/// </summary>
		internal long rawValue;

		/// <summary>
		/// A default struct has rawValue zero, which is why this equals zero.
		/// </summary>
		public static readonly Fix Zero = new Fix();
		public static readonly Fix One = FromRaw(OneRaw);
		public static readonly Fix NegativeOne = FromRaw(-OneRaw);
		/// <summary>
		/// MaxValue and minValue are the raw long extremes, roughly plus and minus 2^31.
		/// </summary>
		public static readonly Fix MaxValue = FromRaw(long.MaxValue);
		public static readonly Fix minValue = FromRaw(long.MinValue);
		public static readonly Fix Pi = FromRaw(13493037705L);
		public static readonly Fix PiTimes2 = FromRaw(26986075409L);
		public static readonly Fix PiOver2 = FromRaw(6746518852L);

		public Fix(int value)
		{
			// This fits for every int, because 2^31 - 1 shifted left by 32 is still below 2^63.
			rawValue = (long)value << FractionBits;
		}

		public Fix(double value)
		{
			// Rounds to the nearest raw step with halves away from zero, the same rule * and /
			// use.
			rawValue = (long)Math.Round(value * OneRaw, MidpointRounding.AwayFromZero);
		}

		public static Fix FromRaw(long raw)
		{
			Fix f;
			f.rawValue = raw;
			return f;
		}

		public static implicit operator Fix(int value) => new Fix(value);
		public static implicit operator Fix(long value) => FromRaw(value << FractionBits);
		public static implicit operator Fix(float value) => new Fix((double)value);
		public static implicit operator Fix(double value) => new Fix(value);

		/// <summary>
		/// Divides exactly in double first, so precision is lost only when the result is rounded to
		/// float.
		/// </summary>
		public static implicit operator float(Fix value) => (float)((double)value.rawValue / OneRaw);
		public static explicit operator double(Fix value) => (double)value.rawValue / OneRaw;
		/// <summary>
		/// Truncates toward zero: -1.5 gives -1, whereas a plain arithmetic right shift would give
		/// -2.
		/// </summary>
		public static explicit operator long(Fix value) => value.rawValue >= 0 ? value.rawValue >> FractionBits : -(-value.rawValue >> FractionBits);
		public static explicit operator int(Fix value) => (int)(long)value;

		public static Fix operator +(Fix a, Fix b) => FromRaw(a.rawValue + b.rawValue);
		public static Fix operator -(Fix a, Fix b) => FromRaw(a.rawValue - b.rawValue);
		public static Fix operator -(Fix a) => FromRaw(-a.rawValue);
		/// <summary>
		/// Both operands share the same scale, so the raw remainder is the Fix remainder. For
		/// example, 5.5 % 2 is 1.5, with the sign following a. A zero b throws, as long % does.
		/// </summary>
		public static Fix operator %(Fix a, Fix b) => FromRaw(a.rawValue % b.rawValue);

		public static Fix operator *(Fix a, Fix b)
		{
			// The Int128 product carries 64 fractional bits and RoundShift drops 32 of them. For
			// 1.5 * 2, (3 << 31) * (1 << 33) is 3 << 64, which shifts back to 3 << 32, that is 3.
			return FromRaw(RoundShift((Int128)a.rawValue * b.rawValue, FractionBits));
		}

		public static Fix operator /(Fix a, Fix b)
		{
			if (b.rawValue == 0)
			{
				throw new DivideByZeroException();
			}
			// Widening a to 128 bits before the shift keeps 32 fractional bits in the quotient
			// without overflow.
			Int128 num = (Int128)a.rawValue << FractionBits;
			Int128 den = b.rawValue;
			bool negative = (num < 0) != (den < 0);
			// Adding half the divisor to the magnitude rounds to nearest with halves away from
			// zero; the sign is restored afterwards. For example, one raw step divided by 2.0
			// gives (2^32 + 2^32) / 2^33 = 1 step, and minus one step gives -1 step.
			Int128 q = (Int128.Abs(num) + Int128.Abs(den) / 2) / Int128.Abs(den);
			return FromRaw((long)(negative ? -q : q));
		}

		public static bool operator ==(Fix a, Fix b) => a.rawValue == b.rawValue;
		public static bool operator !=(Fix a, Fix b) => a.rawValue != b.rawValue;
		public static bool operator <(Fix a, Fix b) => a.rawValue < b.rawValue;
		public static bool operator >(Fix a, Fix b) => a.rawValue > b.rawValue;
		public static bool operator <=(Fix a, Fix b) => a.rawValue <= b.rawValue;
		public static bool operator >=(Fix a, Fix b) => a.rawValue >= b.rawValue;

		public override bool Equals(object obj) => obj is Fix other && rawValue == other.rawValue;
		public override int GetHashCode() => rawValue.GetHashCode();
		public override string ToString() => ((double)this).ToString("0.#####", System.Globalization.CultureInfo.InvariantCulture);

		public static Fix Abs(Fix value) => value.rawValue < 0 ? FromRaw(-value.rawValue) : value;

		public static Fix SlowAbs(Fix value) => Abs(value);

		public static Fix Max(Fix a, Fix b) => a.rawValue > b.rawValue ? a : b;

		public static Fix Min(Fix a, Fix b) => a.rawValue < b.rawValue ? a : b;

		/// <summary>
		/// min is tested first, so when min &gt; max the result is min.
		/// </summary>
		public static Fix Clamp(Fix value, Fix min, Fix max) => value < min ? min : (value > max ? max : value);

		public static Fix Clamp01(Fix value) => Clamp(value, Zero, One);

		/// <summary>-1, 0 or 1.</summary>
		public static int Sign(Fix value) => Math.Sign(value.rawValue);

		/// <summary>-1 or 1: zero counts as positive.</summary>
		public static int Sign2(Fix value) => value.rawValue < 0 ? -1 : 1;

		/// <summary>
		/// t is not clamped, so values outside [0, 1] extrapolate. t = 1 returns b exactly, because
		/// multiplying by One is exact.
		/// </summary>
		public static Fix Lerp(Fix a, Fix b, Fix t) => a + (b - a) * t;

		public static Fix SlowMod(Fix a, Fix b) => a % b;

		/// <summary>
		/// Adding one step less than 1 and then masking off the fraction rounds up. For example,
		/// 1.25 becomes 2 and 2 stays 2. The mask floors two's-complement values, so -1.5 becomes
		/// -1.
		/// </summary>
		public static Fix Ceiling(Fix value) => FromRaw((value.rawValue + (OneRaw - 1)) & ~(OneRaw - 1));

		/// <summary>The square root, exact to the last raw step (rounded down); zero for zero or less.</summary>
		public static Fix Sqrt(Fix value)
		{
			if (value.rawValue <= 0)
			{
				return Zero;
			}
			// sqrt(raw * 2^32) equals sqrt(value) * 2^32, the raw form of the answer. For 4, raw
			// 2^34 shifted up becomes 2^66, whose root 2^33 is 2.
			return FromRaw((long)ISqrt((UInt128)value.rawValue << FractionBits));
		}

		/// <summary>
		/// Bit-by-bit integer square root that returns floor(sqrt(n)). bit walks down the powers of
		/// four, and each step settles one bit of root.
		/// </summary>
		internal static UInt128 ISqrt(UInt128 n)
		{
			UInt128 root = 0;
			UInt128 bit = (UInt128)1 << 126;
			// Starts at the largest power of four not above n; for n = 10 that is 4.
			while (bit > n)
			{
				bit >>= 2;
			}
			while (bit != 0)
			{
				// Tracing n = 10: 10 >= 4 leaves n at 6 and root at 4. With bit 1, 6 >= 5 leaves n
				// at 1 and root at 3, which is floor(sqrt(10)).
				if (n >= root + bit)
				{
					n -= root + bit;
					root = (root >> 1) + bit;
				}
				else
				{
					root >>= 1;
				}
				bit >>= 2;
			}
			return root;
		}

		public static Fix Sin(Fix angle)
		{
			// Sin and Cos each run the full rotation and keep only one of its two outputs.
			SinCos(angle, out Fix sin, out Fix cos);
			return sin;
		}

		public static Fix Cos(Fix angle)
		{
			SinCos(angle, out Fix sin, out Fix cos);
			return cos;
		}

		/// <summary>The angle of (x, y) in radians, in (-Pi, Pi]; zero for (0, 0).</summary>
		public static Fix Atan2(Fix y, Fix x)
		{
			if (x.rawValue == 0 && y.rawValue == 0)
			{
				return Zero;
			}
			// Scale both up together so the larger one has 60 significant bits; the angle is unchanged.
			long max = Math.Max(AbsRaw(x.rawValue), AbsRaw(y.rawValue));
			// 63 minus the leading zero count is the index of the top set bit. For x = 1 the raw
			// top bit is 32, so shift is 28 and x becomes 2^60. Inputs whose top bit is above 60
			// shift right instead.
			int shift = 60 - (63 - System.Numerics.BitOperations.LeadingZeroCount((ulong)max));
			Int128 xs = shift >= 0 ? (Int128)x.rawValue << shift : (Int128)x.rawValue >> -shift;
			Int128 ys = shift >= 0 ? (Int128)y.rawValue << shift : (Int128)y.rawValue >> -shift;
			// Both values are now below 2^61 in magnitude, so they fit a long with headroom for cx
			// to grow during the loop.
			long cx = (long)xs;
			long cy = (long)ys;
			long angle = 0;
			// Vectoring works on the right half-plane: a vector on the left is turned by Pi first.
			if (cx < 0)
			{
				// cy >= 0 picks +Pi, so a point on the negative x axis maps to Pi rather than -Pi.
				angle = cy >= 0 ? PiCordic : -PiCordic;
				cx = -cx;
				cy = -cy;
			}
			for (int i = 0; i < atanTable.Length; i++)
			{
				long nx;
				// Each step turns the vector by atan(2^-i) toward the x axis, in whichever
				// direction shrinks cy, and adds that angle to the total. cx grows, but only the
				// angle is used.
				if (cy > 0)
				{
					nx = cx + (cy >> i);
					cy -= cx >> i;
					angle += atanTable[i];
				}
				else
				{
					nx = cx - (cy >> i);
					cy += cx >> i;
					angle -= atanTable[i];
				}
				cx = nx;
			}
			// Drops 29 fractional bits, going from 61 to 32 with the shared rounding.
			return FromRaw(RoundShift(angle, CordicBits - FractionBits));
		}

		/// <summary>The arc cosine in [0, Pi]; the input is clamped to [-1, 1].</summary>
		public static Fix Acos(Fix value)
		{
			value = Clamp(value, NegativeOne, One);
			// Acos(0) is Atan2(1, 0), which is Pi/2, and Acos(-1) is Atan2(0, -1), which is Pi.
			// The square root is never negative, so results stay in [0, Pi].
			return Atan2(Sqrt(One - value * value), value);
		}

		static void SinCos(Fix angle, out Fix sin, out Fix cos)
		{
			// C# % keeps the sign of the angle, giving a value in (-2Pi, 2Pi); the two checks then
			// bring it into [-Pi, Pi]. For example, 4 wraps to about -2.28.
			long r = angle.rawValue % PiTimes2.rawValue;
			if (r > Pi.rawValue)
			{
				r -= PiTimes2.rawValue;
			}
			else if (r < -Pi.rawValue)
			{
				r += PiTimes2.rawValue;
			}
			// A value within plus or minus Pi shifted up 29 bits still fits in a long.
			long z = r << (CordicBits - FractionBits);
			int cosSign = 1;
			// sin(Pi - z) == sin(z) and cos(Pi - z) == -cos(z): fold into [-Pi/2, Pi/2].
			if (z > PiOver2Cordic)
			{
				z = PiCordic - z;
				cosSign = -1;
			}
			else if (z < -PiOver2Cordic)
			{
				z = -PiCordic - z;
				cosSign = -1;
			}
			// Starting x at CordicGain shrinks the vector in advance, so the combined growth of
			// the rotations leaves it at unit length, with x ending as cos z and y as sin z.
			long x = CordicGain;
			long y = 0;
			for (int i = 0; i < atanTable.Length; i++)
			{
				long nx;
				// Rotation mode: each step turns by plus or minus atan(2^-i) in the direction that
				// drives z toward zero.
				if (z >= 0)
				{
					nx = x - (y >> i);
					y += x >> i;
					z -= atanTable[i];
				}
				else
				{
					nx = x + (y >> i);
					y -= x >> i;
					z += atanTable[i];
				}
				x = nx;
			}
			sin = FromRaw(RoundShift(y, CordicBits - FractionBits));
			// For example, 3Pi/4 folds to Pi/4 with cosSign -1, which gives sin about 0.707 and
			// cos about -0.707.
			cos = FromRaw(cosSign * RoundShift(x, CordicBits - FractionBits));
		}

		static long AbsRaw(long raw) => raw < 0 ? -raw : raw;

		static long RoundShift(Int128 value, int bits)
		{
			Int128 half = (Int128)1 << (bits - 1);
			// Negative values are rounded on their magnitude, so halves go away from zero either
			// way. With 32 bits, raw 3 << 31 (1.5 steps) gives 2 and its negation gives -2. bits
			// must be at least 1.
			return (long)(value >= 0 ? (value + half) >> bits : -((-value + half) >> bits));
		}

		static long[] BuildAtanTable()
		{
			// atan(2^-i) with 61 fractional bits; from i = 22 on it equals 2^-i to that precision.
			long[] head =
			{
				1811004864519280711L, 1069098597953152948L, 564882337777596249L, 286743094836456889L,
				143927976672616092L, 72034151524184357L, 36025865417378411L, 18014032019027246L,
				9007153442175927L, 4503593900760542L, 2251799097857775L, 1125899817364151L,
				562949942236502L, 281474975312555L, 140737488180565L, 70368744155819L,
				35184372086101L, 17592186044075L, 8796093022165L, 4398046511099L,
				2199023255551L, 1099511627776L,
			};
			// 62 entries, one per iteration. The last is 1 << 0, a single raw step at 61
			// fractional bits.
			long[] table = new long[CordicBits + 1];
			for (int i = 0; i < table.Length; i++)
			{
				table[i] = i < head.Length ? head[i] : 1L << (CordicBits - i);
			}
			return table;
		}
	}
}
