/*
 * Holds user preferences in a ScriptableObject reached through the static Get, loading them from
 * PlayerPrefs in Init and writing and applying them in Save. Init must run first: it sets the
 * static instance and ends with Save, so stored or default values reach the screen, vsync and
 * avatar visibility at once. Online, a positive lobby ability count overrides the local one, and
 * the lobby owner broadcasts its own count on each save.
 */
using UnityEngine;
using System;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using Steamworks;
using UnityEngine.SceneManagement;

[CreateAssetMenu(fileName = "Settings", menuName = "Dynaslimes/Settings", order = 1)]
public class Settings : ScriptableObject
{
    private static Settings instance;
    [SerializeField] public GameModeSelection GameMode;

    public static Settings Get() { return instance; }
    private int numberOfAbilities;


    /// <summary>
    /// Compared with Steam's game language; the matching position, cast to Language, becomes the
    /// default when no language is stored.
    /// </summary>
    public static string[] languages = new string[] { "english", "german", "spanish", "french", "italian", "japanese", "koreana", "polish", "brazilian", "russian", "swedish", "turkish", "schinese", "tchinese" };
    public void Init()
    {
        instance = this;
        numberOfAbilities = PlayerPrefs.GetInt("NumberOfAbilities", 3);
        AllowScreenShake = PlayerPrefs.GetInt("AllowScreenShake", 1) == 1;
        Vsync = PlayerPrefs.GetInt("Vsync", 0) == 1;
        // Volumes are stored as steps: the defaults are (int)(255 * 0.7) / 25 = 178 / 25 = 7 and
        // 255 / 25 = 10.
        MusicVolume = PlayerPrefs.GetInt("MusicVolume", (int)(255 * 0.7) / 25);
        SfxVolume = PlayerPrefs.GetInt("SfxVolume", (int)(255f * 1f) / 25);
        Rumble = PlayerPrefs.GetInt("Rumble", 1);
        FullScreen = PlayerPrefs.GetInt("FullScreen", 1);
        int lang = 0;

        if (SteamClient.IsValid)
        {
         for (int i = 0; i < languages.Length; ++i)
         {
             if (SteamApps.GameLanguage.Equals(languages[i]))
             {
                 lang = i;
                 break;
             }
         }
        }
        
        Language = (Language)PlayerPrefs.GetInt("Language", lang);

        ResolutionWidth = PlayerPrefs.GetInt("ResolutionWidth", Screen.currentResolution.width);
        ResolutionHeight = PlayerPrefs.GetInt("ResolutionHeight", Screen.currentResolution.height);

        Hide = PlayerPrefs.GetInt("Hide", 0);

        Save();
     }

    public void Save()
    {
        PlayerPrefs.SetInt("NumberOfAbilities", numberOfAbilities);
        PlayerPrefs.SetInt("AllowScreenShake", AllowScreenShake ? 1 : 0);
        PlayerPrefs.SetInt("MusicVolume", MusicVolume);
        PlayerPrefs.SetInt("SfxVolume", SfxVolume);
        PlayerPrefs.SetInt("Rumble", Rumble);
        PlayerPrefs.SetInt("Vsync", Vsync ? 1 : 0);
        PlayerPrefs.SetInt("ResolutionWidth", ResolutionWidth);
        PlayerPrefs.SetInt("ResolutionHeight", ResolutionHeight);
        PlayerPrefs.SetInt("FullScreen", FullScreen);
        PlayerPrefs.SetInt("Hide", Hide);

        FullScreenMode setmode;
        // FullScreen 0 maps to windowed, 1 to a full-screen window and any other value to
        // exclusive full screen.
        if (FullScreen == 0)
            setmode = FullScreenMode.Windowed;

        else if (FullScreen == 1)
            setmode = FullScreenMode.FullScreenWindow;

        else
            setmode = FullScreenMode.ExclusiveFullScreen;


        // Resolution and quality level are only reset when size or mode differs from the current
        // screen, so repeated saves leave the display alone.
        if (Screen.currentResolution.width != ResolutionWidth || Screen.currentResolution.height != ResolutionHeight || Screen.fullScreenMode != setmode) {
            Screen.SetResolution(ResolutionWidth, ResolutionHeight, setmode);
            SettingsInitializer.UpdateQualityLevelBasedOnResolution(ResolutionHeight);
        }

        QualitySettings.vSyncCount = Vsync ? 1 : 0;

        if(SteamClient.IsValid && SteamManager.instance != null && SteamManager.instance.currentLobby.IsOwnedBy(SteamClient.SteamId))
        {
            GameLobby.nrOfAbilities = numberOfAbilities;
            SteamManager.instance.BroadcastLobbyInitPacket();
        }

        // Reads Hide through the static instance that Init sets.
        if(Get().Hide == 2)
        {
            SteamFrame.HideAllAvatars();
        }
        else
        {
            SteamFrame.ShowAllAvatars();
        }
    }

    public int TrueNumberOfAbilities
    {
        get { return numberOfAbilities; }
    }
    public int NumberOfAbilities {
        get
        {
            // In an online game a positive lobby count wins; otherwise the stored count is used,
            // or 2 when it is zero or below. TrueNumberOfAbilities bypasses both rules.
            if (GameLobby.nrOfAbilities > 0 && GameLobby.isOnlineGame) return GameLobby.nrOfAbilities;
            return (numberOfAbilities > 0) ? numberOfAbilities : 2;
        }
        set { numberOfAbilities = value; }

    }
    public bool AllowScreenShake { get; set; }
    public bool Vsync { get; set; }
    public int FullScreen { get; set; }
    public int MusicVolume { get; set; }
    public int SfxVolume { get; set; }
    public int Rumble { get; set; }
    public int ResolutionWidth { get; set; }
    public int ResolutionHeight { get; set; }
    public Language Language { get; set; }
    public int Hide { get; set; }
}
