/*
 * Passes Unity event-system pointer enter, click and exit callbacks on to three UnityEvents, so
 * reactions can be wired in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;


public class CallOnHover : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerClickHandler, UnityEngine.EventSystems.IPointerExitHandler 
{
    public UnityEvent onHover;
    public UnityEvent onClick;
    public UnityEvent onExitHover;

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // The null-conditional call skips an unassigned event.
        onClick?.Invoke();
    }

    public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        onHover?.Invoke();
    }

    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        onExitHover?.Invoke();
    }
}
