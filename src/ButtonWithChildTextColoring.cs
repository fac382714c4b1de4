/*
 * Recolors a child TextMeshProUGUI every frame from a selection state that other code sets, and
 * uses the disabled color whenever interactable is false.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class ButtonWithChildTextColoring : MonoBehaviour
{
    private TextMeshProUGUI text;

    public SelectionState currentSelectionState { get; set; }
    public Color normalColor;
    public Color highlightedColor;
    public Color PressedColor;
    public Color DisabledColor;
    public Color DefaultColor;

    public bool interactable { get; set; }

    // Start is called before the first frame update
    void Start()
    {
        // Takes the first TextMeshProUGUI on this object or its children; one must exist, or Start
        // and Update throw.
        text = GetComponentInChildren<TextMeshProUGUI>();
        interactable = true;
        text.color = normalColor;
    }

    // Update is called once per frame
    void Update()
    {
        if (interactable)
        {
            // This class never sets the state itself; a value outside the four listed falls back
            // to DefaultColor.
            text.color = currentSelectionState switch
            {
                SelectionState.Normal => normalColor,
                SelectionState.Highlighted => highlightedColor,
                SelectionState.Pressed => PressedColor,
                SelectionState.Disabled => DisabledColor,
                _ => DefaultColor,
            };
        }
        else {
            text.color = DisabledColor;
        }
    }

    
}
