/*
 * Checks the Fix fixed-point type and the Vec2 helpers built on it: rounding, square root,
 * trigonometry, conversions and MaxValue as an upper bound. Exact results are checked for
 * equality, and approximate ones against a tolerance counted in raw steps.
 */
using System;
using BoplFixedMath;
using Xunit;

public class FixTests
{
	/// <summary>
	/// The smallest positive Fix, one raw unit. The tolerances below are multiples of it.
	/// </summary>
	static readonly Fix Step = Fix.FromRaw(1);

	[Fact]
	public void MultiplicationAndDivisionRoundToNearestAndKeepTheSign()
	{
		Assert.Equal((Fix)(-1.5), (Fix)(-3) * (Fix)0.5);
		Assert.Equal(-((Fix)3 * (Fix)0.5), (Fix)(-3) * (Fix)0.5);
		// Half a raw step rounds away from zero, on both sides.
		Assert.Equal(Step, Step * (Fix)0.5);
		Assert.Equal(-Step, -Step * (Fix)0.5);
		// A quarter of a raw step is below the half-way point, so the product rounds down to zero.
		Assert.Equal(Fix.Zero, Step * (Fix)0.25);
		Assert.Equal((Fix)3.5, (Fix)7 / (Fix)2);
		Assert.Equal((Fix)(-3.5), (Fix)(-7) / (Fix)2);
		Assert.Equal((Fix)(-3.5), (Fix)7 / (Fix)(-2));
		Assert.Equal(Fix.FromRaw(1431655765), Fix.One / (Fix)3);
		// This is one raw step above twice the raw value of one third, so the quotient is rounded
		// on its own rather than built from 1/3.
		Assert.Equal(Fix.FromRaw(2863311531), (Fix)2 / (Fix)3);
		Assert.Throws<DivideByZeroException>(() => Fix.One / Fix.Zero);
	}

	[Fact]
	public void SqrtIsExactOnSquaresAndZeroBelowZero()
	{
		// 1414 squared is 1999396, so the root comes out exact.
		Assert.Equal((Fix)1414, Fix.Sqrt(1999396));
		Assert.Equal((Fix)0.5, Fix.Sqrt(0.25));
		Assert.True(Fix.Abs(Fix.Sqrt(2) - (Fix)1.41421356237) <= Step);
		Assert.Equal(Fix.Zero, Fix.Sqrt(-4));
		// A 3-4-5 triangle scaled by a million, so the magnitude is exactly 5000000.
		Assert.Equal((Fix)5000000, Vec2.Magnitude(new Vec2(3000000, 4000000)));
	}

	[Fact]
	public void TrigonometryAtTheQuadrantEdges()
	{
		// Allows four raw steps of error.
		Fix tolerance = Fix.FromRaw(4);
		void Near(double expected, Fix actual) => Assert.True(Fix.Abs(actual - expected) <= tolerance, expected + " != " + actual);
		Near(0, Fix.Sin(Fix.Zero));
		Near(1, Fix.Cos(Fix.Zero));
		Near(1, Fix.Sin(Fix.PiOver2));
		Near(0, Fix.Cos(Fix.PiOver2));
		Near(0, Fix.Sin(Fix.Pi));
		Near(-1, Fix.Cos(Fix.Pi));
		Near(-1, Fix.Sin(-Fix.PiOver2));
		Near(1, Fix.Cos(Fix.PiTimes2));
		// The angle is 3π/2 plus three full turns, so the sine reduces to −1.
		Near(-1, Fix.Sin(Fix.Pi + Fix.PiOver2 + Fix.PiTimes2 * 3));

		Near(0, Fix.Atan2(0, 1));
		Near(Math.PI / 2, Fix.Atan2(1, 0));
		Near(Math.PI, Fix.Atan2(0, -1));
		Near(-Math.PI / 2, Fix.Atan2(-1, 0));
		Near(-Math.PI * 3 / 4, Fix.Atan2(-2, -2));
		Assert.Equal(Fix.Zero, Fix.Atan2(0, 0));

		Near(Math.PI, Fix.Acos(-1));
		Near(0, Fix.Acos(1));
		Near(Math.PI / 2, Fix.Acos(0));
		// An input just above 1 still gives the angle of 1 instead of failing.
		Near(0, Fix.Acos((Fix)1 + Step * 8));

		// Angles run from 0 to 2π, so straight down is 3π/2 rather than −π/2.
		Near(Math.PI * 3 / 2, Vec2.NormalizedVectorAngle(Vec2.down));
	}

	[Fact]
	public void VectorHelpersHandleZeroAndRotation()
	{
		Assert.Equal(Vec2.zero, Vec2.NormalizedSafe(Vec2.zero));
		Assert.Throws<DivideByZeroException>(() => Vec2.Normalized(Vec2.zero));
		Assert.Equal(Vec2.up, Vec2.ComplexMul(Vec2.right, Vec2.up));
		Assert.Equal(Vec2.left, Vec2.MulByI(Vec2.up));
		Assert.Equal(Vec2.right, Vec2.MulByNegI(Vec2.up));
		Assert.Equal(Vec2.up, Vec2.ApproachNormalizedVector(Vec2.right, Vec2.up, Fix.Pi));
		Vec2 step = Vec2.ApproachNormalizedVector(Vec2.right, Vec2.down, (Fix)0.5);
		// Turning from right toward down by at most 0.5 rad ends below the axis, at 2π − 0.5 in
		// the 0..2π range.
		Assert.True(step.y < Fix.Zero && Fix.Abs(Vec2.NormalizedVectorAngle(step) - (Fix.PiTimes2 - (Fix)0.5)) <= Fix.FromRaw(8));
	}

	[Fact]
	public void ConversionsToAndFromFloat()
	{
		Assert.Equal(0.1f, (float)(Fix)0.1f);
		Assert.Equal(-2.75f, (float)(Fix)(-2.75f));
		// Casts to integers truncate toward zero: −2.75 gives −2, and 2.75 gives 2.
		Assert.Equal(-2, (int)(Fix)(-2.75));
		Assert.Equal(2L, (long)(Fix)2.75);
		Assert.Equal((Fix)(-1), Fix.Ceiling(-1.5));
		Assert.Equal((Fix)3, Fix.Ceiling(2.0000001));
		Assert.Equal((Fix)0.5, 0.5f.ToFix());
		Assert.Equal((Fix)2000000, (Fix)2000000L);
		Assert.Equal(2000000.0, (double)(Fix)2000000);
	}

	[Fact]
	public void MaxValueActsAsInfinityInComparisons()
	{
		Fix huge = (Fix)2000000 * (Fix)1000;
		Assert.True(huge < Fix.MaxValue);
		Assert.True(-huge > Fix.minValue);
		Assert.Equal(huge, Fix.Min(Fix.MaxValue, huge));
		Assert.Equal(1, Fix.Sign(Fix.MaxValue));
		// Sign2 counts zero as positive, while Sign gives 0 for it.
		Assert.Equal(1, Fix.Sign2(Fix.Zero));
		Assert.Equal(0, Fix.Sign(Fix.Zero));
	}
}
