// Stand-in for the engine's UnityEngine.EventSystems.EventSystem: the current system; no selection, raycasting or input module.
namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		protected override void OnEnable()
		{
			base.OnEnable();
			if (current == null)
				current = this;
		}

		protected override void OnDisable()
		{
			if (current == this)
				current = null;
			base.OnDisable();
		}

		protected virtual void Update()
		{
		}
	}
}
