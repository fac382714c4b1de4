// Stand-in for the engine's UnityEngine.Events.UnityEvent: saved calls (target and method, copied by Instantiate) and
// listeners added by code, called in that order.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	[System.Serializable]
	public class UnityEvent
	{
		// The calls a scene or prefab saves: the engine re-points their targets in a copy.
		[SerializeField]
		List<Object> m_PersistentTargets = new List<Object>();
		[SerializeField]
		List<string> m_PersistentMethods = new List<string>();

		// Listeners are delegates, which Instantiate cannot re-point, so a copy starts with none.
		[System.NonSerialized]
		readonly List<UnityAction> m_Listeners = new List<UnityAction>();

		// Stand-in only: what the editor does when a call is wired up in the inspector.
		public void AddPersistentListener(Object target, string methodName)
		{
			m_PersistentTargets.Add(target);
			m_PersistentMethods.Add(methodName);
		}

		public void AddListener(UnityAction call)
		{
			m_Listeners.Add(call);
		}

		public void Invoke()
		{
			for (int i = 0; i < m_PersistentTargets.Count; i++)
			{
				Object target = m_PersistentTargets[i];
				if (target != null)
				{
					target.GetType().GetMethod(m_PersistentMethods[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null).Invoke(target, null);
				}
			}
			foreach (UnityAction listener in m_Listeners.ToArray())
				listener();
		}
	}
}
