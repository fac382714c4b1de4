/*
 * Shows up to three ability slots, X, Y and Z, for a character, and each slot shows either an icon
 * or an unselected placeholder. Settings' NumberOfAbilities decides which slots exist: X needs at
 * least 1, Y at least 2 and Z at least 3. Calls for a slot beyond that count change nothing.
 * SetAbility swaps a slot from placeholder to icon, ResetAbility swaps it back, and ResetAbilites
 * does that for every slot in use.
 */
using UnityEngine;
using UnityEngine.UI;


public class AbilitySelectCharacter : MonoBehaviour
{
    public Image IconX;
    public Image IconY;
    public Image IconZ;
    public GameObject UnSelectedX;
    public GameObject UnSelectedY;
    public GameObject UnSelectedZ;

    /// <summary>
    /// With NumberOfAbilities at 2, only the Z placeholder is hidden, and later calls for Z return
    /// early, so it stays hidden.
    /// </summary>
    public void Start()
    {
        if (Settings.Get().NumberOfAbilities < 1) UnSelectedX.SetActive(false);
        if (Settings.Get().NumberOfAbilities < 2) UnSelectedY.SetActive(false);
        if (Settings.Get().NumberOfAbilities < 3) UnSelectedZ.SetActive(false);
    }

    public void SetAbility(AbilityIndicator CircleIndex, Sprite iconSprite)
    {
        Image imageController;
        GameObject Unselected;
        switch (CircleIndex)
        {
            case AbilityIndicator.X:
                if (Settings.Get().NumberOfAbilities < 1) return;
                imageController = IconX;
                Unselected = UnSelectedX;
                break;
            case AbilityIndicator.Y:
                if (Settings.Get().NumberOfAbilities < 2) return;
                imageController = IconY;
                Unselected = UnSelectedY;
                break;
            case AbilityIndicator.Z:
                if (Settings.Get().NumberOfAbilities < 3) return;
                imageController = IconZ;
                Unselected = UnSelectedZ;
                break;
            // A value outside X, Y and Z falls back to the Z slot and skips the count check.
            default:
                imageController = IconZ;
                Unselected = UnSelectedZ;
                break;
        }
        // The icon is shown and its placeholder hidden in one step, so only one of the pair is
        // visible.
        imageController.sprite = iconSprite;
        imageController.gameObject.SetActive(true);
        Unselected.SetActive(false);
    }

    public void ResetAbility(AbilityIndicator CircleIndex)
    {
        Image imageController;
        GameObject Unselected;
        switch (CircleIndex)
        {
            case AbilityIndicator.X:
                if (Settings.Get().NumberOfAbilities < 1) return;
                imageController = IconX;
                Unselected = UnSelectedX;
                break;
            case AbilityIndicator.Y:
                if (Settings.Get().NumberOfAbilities < 2) return;
                imageController = IconY;
                Unselected = UnSelectedY;
                break;
            case AbilityIndicator.Z:
                if (Settings.Get().NumberOfAbilities < 3) return;
                imageController = IconZ;
                Unselected = UnSelectedZ;
                break;
            default:
                imageController = IconZ;
                Unselected = UnSelectedZ;
                break;
        }
        // The reverse of SetAbility; the icon keeps its sprite while hidden.
        imageController.gameObject.SetActive(false);
        Unselected.SetActive(true);
    }
    /// <summary>
    /// Unlike ResetAbility, this checks each slot against the count directly and has no fallback
    /// slot.
    /// </summary>
    public void ResetAbilites()
    {
        if (Settings.Get().NumberOfAbilities >= 1)
        {
            IconX.gameObject.SetActive(false);
            UnSelectedX.SetActive(true);
        }
        if (Settings.Get().NumberOfAbilities >= 2)
        {
            IconY.gameObject.SetActive(false);
            UnSelectedY.SetActive(true);
        }
        if (Settings.Get().NumberOfAbilities >= 3)
        {
            IconZ.gameObject.SetActive(false);
            UnSelectedZ.SetActive(true);
        }
    }

    public enum AbilityIndicator
    {
        X,
        Y,
        Z
    }
}
