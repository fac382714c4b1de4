// Stand-in for the engine's UnityEngine.Random: a seeded generator, the same sequence every run.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random generator = new System.Random(0);

		// Between 0 and 1, both included.
		public static float value => (float)(generator.Next(0, 16777217) / 16777216.0);

		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = generator.NextDouble() * 2.0 * Math.PI;
				double radius = Math.Sqrt(generator.NextDouble());
				return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
			}
		}

		// The maximum is excluded, unless it is not above the minimum.
		public static int Range(int minInclusive, int maxExclusive)
		{
			return maxExclusive > minInclusive ? generator.Next(minInclusive, maxExclusive) : minInclusive;
		}
	}
}
