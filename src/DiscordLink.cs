/*
 * Tints this object's UI Image with one of two colors on hover and opens an external invite page
 * in the browser when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiscordLink : MonoBehaviour
{
    public Color normalColor;
    public Color hoverColor;
    public AnimationCurve scaleAnim;

    Image image;

    void Awake() 
    {
        // Both hover handlers use this cached Image, so the object needs an Image component.
        image = GetComponent<Image>();
    }

    void Update() { }
    public void OnHoverEnter() { image.color = hoverColor; }
    public void OnHoverExit() { image.color = normalColor; }

    public void OnClick()
    {
        Application.OpenURL("https://discord.gg/exampleinvite");
    }
}
