// Stand-in for the engine's UnityEngine.MonoBehaviour: the script base the frame loop sends its messages to; coroutines.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		internal bool onEnableCalled;
		Messages messages;

		internal Messages Messages => messages ??= Messages.For(GetType());

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(this, routine);
			EngineLoop.coroutines.Add(coroutine);
			EngineLoop.Step(coroutine);
			return coroutine;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in EngineLoop.coroutines)
			{
				if (c.owner == this)
				{
					c.done = true;
				}
			}
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}
}
