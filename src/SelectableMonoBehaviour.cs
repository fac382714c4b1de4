/*
 * Base class for a row in a character select box. Activate and DeActivate toggle the component's
 * enabled flag, and the other hooks do nothing unless overridden.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SelectableMonoBehaviour : MonoBehaviour
{
    /// <summary>
    /// Navigation passes over Skip rows, and they cannot be selected.
    /// </summary>
    [HideInInspector]
    public bool Skip;

    public TextMeshProUGUI text;

    public virtual void Activate() {
        enabled = true;
    }

    public virtual void DeActivate() {
        enabled = false;
    }

    public virtual void Move(bool goRight)
    {
        
    }

    public virtual void Select(int index) { 
        
    }

    public virtual void UpdatePlayerInit(ref PlayerInit init, int index) { }

    public virtual void SetToPlayerChoices(Player player, int index) { }

}
