namespace BoplFixedMath
{
	/// <summary>ToFix() on the number literals and values the tuning fields are written with.</summary>
	public static class FixExtensions
	{
		public static Fix ToFix(this int value) => value;

		public static Fix ToFix(this float value) => value;

		public static Fix ToFix(this double value) => value;
	}
}
