/*
 * Lets a menu row cycle through the display resolutions the screen reports, showing the chosen
 * width and height and copying them into the Settings asset. Init, run from Awake, builds a list
 * with one entry per size and points the cursor at the entry matching the stored settings. Next
 * and Previous move the cursor with wraparound and refresh the labels at once, and Update enables
 * the child arrow buttons only while InputActive is set.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Rendering;
using TMPro;
using Steamworks;
using Steamworks.Data;
using System.Linq.Expressions;

public class ResolutionSelector : MonoBehaviour, IMenuItem
{
    private int optionIndex = 0;
    [SerializeField] public Settings settings;
    [SerializeField] public TextMeshProUGUI widthTextMesh;
    [SerializeField] public TextMeshProUGUI HeightTextMesh;
    private bool inputActive;
    private List<Resolution> resolutions;
    private BindInputAxisToButton[] InputArrows;
    public bool InputActive
    {
        get => inputActive;
        set
        {
            inputActive = value;
        }
    }
    void Awake()
    {
        // Get all possible resolutions and make sure to remove duplicates
        Init();
    }
    public void Init()
    {
        // Screen.resolutions can list one size several times with different refresh rates; the
        // inner loop keeps only the first entry for each width and height pair.
        resolutions = new List<Resolution>(Screen.resolutions.Length);
        for (int i = 0; i < Screen.resolutions.Length; i++) {
            // Check if the resulution is already in the list
            bool includeInList = false;
            for (int j = 0; j < resolutions.Count; ++j) {
                if (Screen.resolutions[i].width == resolutions[j].width && Screen.resolutions[i].height == resolutions[j].height) {
                    includeInList = true;
                    break;
                }
            }
            if (!includeInList) resolutions.Add(Screen.resolutions[i]);
        }

        // If no entry matches the stored size, the cursor falls back to index 0.
        int indexOfCurrentResolution = 0;
        for (int i = 0; i < resolutions.Count; i++) {
            if (resolutions[i].width == settings.ResolutionWidth) {
                if (resolutions[i].height == settings.ResolutionHeight) {
                    indexOfCurrentResolution = i;
                    break;
                }
            }
        }
        optionIndex = indexOfCurrentResolution;
        InputArrows = GetComponentsInChildren<BindInputAxisToButton>();
    }

    private void Update()
    {
        widthTextMesh.text = resolutions[optionIndex].width.ToString();
        HeightTextMesh.text = resolutions[optionIndex].height.ToString();
        
        for (int i = 0; i < InputArrows.Length; i++) {
            InputArrows[i].enabled = InputActive;
        }
    }

    public void Next()
    {
        optionIndex = (optionIndex + 1) % resolutions.Count;
        // Only the Settings properties change here; Settings.Save is what writes them to
        // PlayerPrefs and applies them to the screen.
        settings.ResolutionWidth = resolutions[optionIndex].width;
        settings.ResolutionHeight = resolutions[optionIndex].height;
        Update();
    }

    public void Previous()
    {
        // Adding Count before the modulo keeps the result non-negative: with 5 entries, index 0
        // steps back to (0 - 1 + 5) % 5 = 4.
        optionIndex = (optionIndex - 1 + resolutions.Count) % resolutions.Count;
        settings.ResolutionWidth = resolutions[optionIndex].width;
        settings.ResolutionHeight = resolutions[optionIndex].height;
        Update();
    }
}
