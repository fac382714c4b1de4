// Stand-in for the engine's UnityEngine.Behaviour: a component that can be enabled; MonoBehaviours get OnEnable/OnDisable.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value)
				{
					return;
				}
				m_Enabled = value;
				if (this is MonoBehaviour mb)
				{
					if (value)
					{
						EngineLoop.Activate(mb);
					}
					else
					{
						EngineLoop.Deactivate(mb);
					}
				}
			}
		}

		public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
	}
}
