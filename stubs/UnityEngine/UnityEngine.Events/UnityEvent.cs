// Stand-in for the engine's UnityEngine.Events.UnityEvent: a list of listeners called in order.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	[System.Serializable]
	public class UnityEvent
	{
		// Listeners are delegates, which Instantiate cannot re-point, so a copy starts with none.
		[System.NonSerialized]
		readonly List<UnityAction> m_Listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			m_Listeners.Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			m_Listeners.Remove(call);
		}

		public void RemoveAllListeners()
		{
			m_Listeners.Clear();
		}

		public void Invoke()
		{
			foreach (UnityAction listener in m_Listeners.ToArray())
				listener();
		}
	}
}
