// Stand-in for the engine's UnityEngine.ISerializationCallbackReceiver: Instantiate calls these around its field copy.
namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();

		void OnAfterDeserialize();
	}
}
