/*
 * Initializes shared settings and localization once per process on the first Awake, picks a
 * quality level from screen height and prepares replay saving; later instances return at once
 * because of the static flag.
 */
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UIElements;

public partial class SettingsInitializer : MonoBehaviour
{
    public Settings settings;
    public LocalizationTable localizationTable;

    static bool hasBeenInitialized;
    private void Awake()
    {
        if (hasBeenInitialized)
        {
            return;
        }

        settings.Init();
        settings.hideFlags = HideFlags.DontUnloadUnusedAsset;

        if (localizationTable != null)
        {
            localizationTable.hideFlags = HideFlags.None;
        }

        LocalizedText.localizationTable = localizationTable;
        UpdateQualityLevelBasedOnResolution(Screen.currentResolution.height);
        hasBeenInitialized = true;

        Host.PrepareReplaySaving();
    }

    /// <summary>
    /// A height of 1550 or more gives level 2, 1000 up to 1550 gives 1 and anything lower gives 0:
    /// a height of 1080 selects level 1.
    /// </summary>
    public static void UpdateQualityLevelBasedOnResolution(float screenHeight)
    {
        if (screenHeight >= 1550)
        {
            QualitySettings.SetQualityLevel(2);
        }
        else if (screenHeight >= 1000)
        {
            QualitySettings.SetQualityLevel(1);
        }
        else
        {
            QualitySettings.SetQualityLevel(0);   
        }
    }
}
