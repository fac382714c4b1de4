using UnityEngine;

// Makes this event system the current one while it updates, then restores the previous one
public class MultiEventSystem : UnityEngine.EventSystems.EventSystem
{
    protected override void OnEnable()
    {
        base.OnEnable();
    }

    protected override void Update()
    {
        // Restoring current afterwards lets several event systems each run their own UI in the
        // same frame.
        var oldSystem = current;
        current = this;
        base.Update();
        current = oldSystem;
    }
}
