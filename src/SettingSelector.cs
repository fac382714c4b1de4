/*
 * Cycles through a fixed row of option images for one setting, showing only the image at the
 * current index and turning child arrow input bindings on or off with InputActive. Init reads the
 * starting index by reflection from a named property on the Settings object. Next and Previous
 * wrap the index around the image count, invoke the matching event and refresh the display
 * straight away.
 */
using System.Reflection;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;

public class SettingSelector : MonoBehaviour, IMenuItem
{
    private int optionIndex;
    public Settings settings;
    public GameObject[] Images;
    bool inputActive;
    public string setting;
    public int optionIndexAdd_HACK;
    BindInputAxisToButton[] InputArrows;

    public UnityEvent[] SetSetting;

    public bool InputActive 
    { 
        get
        {
            return inputActive;
        }
        set
        {
            inputActive = value;
        }
    }

    void Awake()
    {
        Init();
    }

    public void Init()
    {
        if (settings != null)
        {
            // Looks the property up by the name stored in setting, so that name must match a
            // property on the Settings type.
            object val = settings.GetType().GetProperty(setting).GetValue(settings);
            int idx;
            if (val.GetType() == typeof(bool))
            {
                // Bools map true to index 0 and false to index 1, so the first image stands for
                // true.
                idx = (bool)val ? 0 : 1;
            }
            else
            {
                // Other values are unboxed as int and shifted by optionIndexAdd_HACK; a stored 2
                // with an offset of 1 selects image 3.
                idx = (int)val + optionIndexAdd_HACK;
            }
            optionIndex = idx;
        }
        else
        {
            optionIndex = 0;
        }
        InputArrows = GetComponentsInChildren<BindInputAxisToButton>();
    }

    void Update()
    {
        for (int i = 0; i < Images.Length; i++)
        {
            if (optionIndex == i)
            {
                Images[i].SetActive(true);
            }
            else
            {
                Images[i].SetActive(false);
            }
        }

        for (int i = 0; i < InputArrows.Length; i++)
        {
            InputArrows[i].enabled = InputActive;
        }
    }

    public void Next()
    {
        // Wraps forward: with 3 images, index 2 goes to 0.
        optionIndex = (optionIndex + 1) % Images.Length;

        // SetSetting is indexed by the new option, so it needs at least as many entries as Images.
        SetSetting[optionIndex].Invoke();
        // Calling Update directly shows the new image in this frame rather than the next.
        Update();
    }

    public void Previous()
    {
        // Adding Images.Length before the modulo keeps the result non-negative: with 3 images,
        // index 0 gives (0 - 1 + 3) % 3 = 2.
        optionIndex = (optionIndex - 1 + Images.Length) % Images.Length;

        SetSetting[optionIndex].Invoke();
        Update();
    }
}
