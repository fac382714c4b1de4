using System;

namespace BoplFixedMath
{
	/// <summary>Four Fix values, used to hold four projections or distances side by side.</summary>
	[Serializable]
	public struct Vec4
	{
		public Fix x;
		public Fix y;
		public Fix z;
		public Fix w;
	}
}
