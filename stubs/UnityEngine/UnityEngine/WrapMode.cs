// Stand-in for the engine's UnityEngine.WrapMode: how a curve continues outside its keys.
namespace UnityEngine
{
	public enum WrapMode
	{
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}
}
