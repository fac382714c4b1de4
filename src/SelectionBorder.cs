/*
 * Recolours a menu item's border image, texts and button normal colours every frame according to
 * whether the parent IMenuItem has input. Without the DLC, items flagged overrideColorIfDemo use
 * the demo colours in both states, and items flagged overrideAlphaIfNotOnSteam drop to half alpha
 * while the Steam client is not valid.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
using Steamworks;

public class SelectionBorder : MonoBehaviour
{
    [SerializeField] public Color SelectedBorderColor;
    [SerializeField] public Color UnSelectedBorderColor;
    [SerializeField] public Color SelectedTextColor;
    [SerializeField] public Color UnselectedTextColor;
    private Image Border;
    [SerializeField] public TextMeshProUGUI[] texts;
    [SerializeField] public Button[] ButtonsWithTextColors;
    private IMenuItem ParentMenuItem;
    [SerializeField] public bool overrideColorIfDemo = false;
    [SerializeField] public bool overrideAlphaIfNotOnSteam = false;
    [SerializeField] public Color demoOnlyBorderColor;
    [SerializeField] public Color demoOnlyTextColor;


    void Awake()
    {
        Border = GetComponent<Image>();
        // Looked up once; its InputActive picks the selected or unselected colours on every
        // Update.
        ParentMenuItem = GetComponentInParent<IMenuItem>();
    }

    private void Update()
    {
        bool demo = !SteamManager.instance.dlc.HasDLC();
        Color BorderColor = (overrideColorIfDemo && demo ? demoOnlyBorderColor : UnSelectedBorderColor);
        Color BorderColorSelected = (overrideColorIfDemo && demo ? demoOnlyBorderColor : SelectedBorderColor);
        Color TextColor = (overrideColorIfDemo && demo ? demoOnlyTextColor : UnselectedTextColor);
        Color TextColorSelected = (overrideColorIfDemo && demo ? demoOnlyTextColor : SelectedTextColor);
        if(overrideAlphaIfNotOnSteam & !SteamClient.IsValid)
        {
            TextColor.a = 0.5f;
            BorderColor.a = 0.5f;
            BorderColorSelected.a = 0.5f;
            TextColorSelected.a = 0.5f;
        }
        if (ParentMenuItem.InputActive)
        {
            // Border and both arrays may be absent, so each is null-checked before use.
            if (Border != null)
                Border.color = BorderColorSelected;

            if (texts != null)
            {
                for (int i = 0; i < texts.Length; ++i)
                {
                    texts[i].color = TextColorSelected;
                }
            }

            if(ButtonsWithTextColors != null)
            {
                for (int i = 0; i < ButtonsWithTextColors.Length; ++i)
                {
                    // ColorBlock is a struct, so it is copied, edited and assigned back for the
                    // change to reach the button.
                    ColorBlock colorblock = ButtonsWithTextColors[i].colors;
                    colorblock.normalColor = BorderColorSelected;
                    ButtonsWithTextColors[i].colors = colorblock;
                }
            }
        }
        else
        {
            if (Border != null)
                Border.color = BorderColor;

            if (texts != null)
            {
                for (int i = 0; i < texts.Length; ++i)
                {
                    texts[i].color = TextColor;
                }
            }

            if (ButtonsWithTextColors != null)
            {
                for (int i = 0; i < ButtonsWithTextColors.Length; ++i)
                {
                    ColorBlock colorblock = ButtonsWithTextColors[i].colors;
                    // When inactive the buttons take the text colour, not the border colour, as
                    // their normal colour.
                    colorblock.normalColor = TextColor;
                    ButtonsWithTextColors[i].colors = colorblock;
                }
            }
        }
        
    }
}
