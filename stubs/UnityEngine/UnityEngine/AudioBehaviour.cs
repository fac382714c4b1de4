// Stand-in for the engine's UnityEngine.AudioBehaviour: the base of audio components.
namespace UnityEngine
{
	public class AudioBehaviour : Behaviour
	{
	}
}
