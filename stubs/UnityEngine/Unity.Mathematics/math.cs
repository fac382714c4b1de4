// Stand-in for the Unity.Mathematics package's math class: the one function the game calls.
#pragma warning disable CS8981
namespace Unity.Mathematics
{
	public static class math
	{
		public static double abs(double x)
		{
			return System.Math.Abs(x);
		}
	}
}
