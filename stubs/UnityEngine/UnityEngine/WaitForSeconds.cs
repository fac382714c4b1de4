// Stand-in for the engine's UnityEngine.WaitForSeconds: a coroutine resumes once this much scaled time has passed.
namespace UnityEngine
{
	public sealed class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}
}
