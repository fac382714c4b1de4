/*
 * Copies the parent label's font size onto this object's own label every frame, writing only when
 * the two differ.
 */
using UnityEngine;
using BoplFixedMath;
using TMPro;

public class SetFontSizeBasedOnParent : MonoBehaviour
{
    public TextMeshProUGUI parent;
    private TextMeshProUGUI text;

    void Awake() {
        text = this.GetComponent<TextMeshProUGUI>();
    }

    void Update() {
        if (text.fontSize != parent.fontSize) {
            text.fontSize = parent.fontSize;
        }
    }
}
