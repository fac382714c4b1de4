using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Builds the first scene, "MainMenu": the services that start the game (settings, audio, Steam, Host, version label)
/// and the menu (Play, Online, Tutorial, Options, Exit; the options menu; the menu extras).
/// </summary>
public static class MainMenuScene
{
	public const string Version = "1.0.0";

	public static void Build()
	{
		SettingsInitializer settingsInitializer = new GameObject("SettingsInitializer").AddComponent<SettingsInitializer>();
		settingsInitializer.settings = GameAssets.Settings;
		settingsInitializer.localizationTable = GameAssets.LocalizationTable;

		AudioManager audio = new GameObject("AudioManager").AddComponent<AudioManager>();
		audio.settings = GameAssets.Settings;
		audio.sounds = GameAssets.Sounds;
		audio.songs = GameAssets.Songs;
		audio.menuSong = GameAssets.MenuSong;

		Host host = NewHost();

		SteamManager steam = new GameObject("SteamManager").AddComponent<SteamManager>();
		Serialized.Set(steam, "abilityIconsFull", GameAssets.AbilityIcons);
		Serialized.Set(steam, "abilityIconsDemo", GameAssets.AbilityIconsDemo);
		steam.networkClient = host;

		new GameObject("EventSystem").AddComponent<MultiEventSystem>();
		Transform canvas = Ui.Node("Canvas", null, 0, 0, 1920, 1080);
		Ui.Text("Version", canvas, Version, false, 880, -520).gameObject.AddComponent<printText>();
		Ui.Text("DisconnectText", canvas, "", false, 0, -400).gameObject.AddComponent<ErrorHandlingTextDisconnect>();
		Background();
		CursorTint();

		MainMenu mainMenu = Menu("MainMenu", canvas, false);
		MainMenu optionsMenu = Menu("OptionsMenu", canvas, true);
		AnimateInOutUI discord = Discord(canvas);

		Transform items = mainMenu.transform;
		PlayButton play = Item<PlayButton>(items, "play", 0);
		PlayButton online = Item<PlayButton>(items, "online", 1);
		PlayButton tutorial = Item<PlayButton>(items, "tutorial", 2);
		foreach (PlayButton button in new[] { play, online, tutorial })
		{
			button.settings = GameAssets.Settings;
			button.mainMenu = mainMenu;
			button.discordButton = discord;
		}
		online.startOnlineInstead = true;
		tutorial.startTutorialInstead = true;
		OptionsButton options = Item<OptionsButton>(items, "options", 3);
		ExitButton exit = Item<ExitButton>(items, "exit", 4);
		mainMenu.ConfiguredMenuItems = new List<GameObject> { play.gameObject, online.gameObject, tutorial.gameObject, options.gameObject, exit.gameObject };

		SettingSelector abilities = AbilityCountSelector(optionsMenu.transform);
		OptionsButton back = Item<OptionsButton>(optionsMenu.transform, "back", 1);
		back.reverse = true;
		foreach (OptionsButton button in new[] { options, back })
		{
			button.mainMenu = mainMenu;
			button.optionsMenu = optionsMenu;
			button.onClick = new UnityEvent();
			button.players = new List<int>();
			button.ClickButtons = new Constants.Button[0];
		}
		optionsMenu.ConfiguredMenuItems = new List<GameObject> { abilities.gameObject, back.gameObject };

		Ui.Node("InviteFriends", canvas, 700, 400).gameObject.AddComponent<InviteFriendsButton>();
		LobbyFrame(canvas);
	}

	// The Steam lobby frame, kept across scenes: this user's square (its button leaves the lobby), one square per member
	// (the owner's kick buttons) and a "looking for players" circle in each free place; and the text shown while no one
	// else is in the lobby.
	static void LobbyFrame(Transform canvas)
	{
		RectTransform rt = Ui.Node("SteamFrame", null, 700, 480, 300, 80);
		SteamFrame frame = rt.gameObject.AddComponent<SteamFrame>();
		frame.playerColors = GameAssets.PlayerColors;
		frame.steamState = Object.FindObjectOfType<SteamManager>();
		frame.SelfSquare = FrameButton(rt, "SelfSquare", 0);
		frame.SelfSquare.button.onClick.AddListener(frame.ClickLeave);
		for (int i = 0; i < frame.lookingForPlayersCircles.Length; i++)
		{
			int index = i;
			SteamFrameButton square = FrameButton(rt, "Square" + i, (i + 1) * frame.buttonSeparation);
			square.button.onClick.AddListener(() => frame.ClickKickPlayer(index));
			square.gameObject.SetActive(false);
			frame.squares.Add(square);
			frame.lookingForPlayersCircles[i] = Ui.Image("LookingForPlayers" + i, rt, null, (i + 1) * frame.buttonSeparation, 0);
		}
		TextMeshProUGUI empty = Ui.Text("LobbyEmptyText", canvas, "no one else is in your lobby", false, 700, 400);
		empty.gameObject.AddComponent<ShowTextIfLobbyEmpty>().text = empty;
	}

	static SteamFrameButton FrameButton(Transform frame, string name, float x)
	{
		RectTransform rt = Ui.Node(name, frame, x, 0, 64, 64);
		SteamFrameButton square = rt.gameObject.AddComponent<SteamFrameButton>();
		square.image = rt.gameObject.AddComponent<Image>();
		square.image.material = MatchArt.Material();
		square.button = rt.gameObject.AddComponent<Button>();
		return square;
	}

	// The online and replay driver with its debug text (the Replay scene has one of its own).
	public static Host NewHost()
	{
		Host host = new GameObject("Host").AddComponent<Host>();
		Serialized.Set(host, "playerColors", GameAssets.PlayerColors);
		host.DebugTextRenderer = new GameObject("HostDebugText").AddComponent<TextMeshPro>();
		return host;
	}

	static MainMenu Menu(string name, Transform canvas, bool startDisabled)
	{
		MainMenu menu = Ui.Node(name, canvas, -500, 0, 600, 800).gameObject.AddComponent<MainMenu>();
		menu.startDisabled = startDisabled;
		menu.AnimateInOptions = AnimationCurve.EaseInOut(0, -600, 0.3f, 0);
		menu.AnimateOutOptions = AnimationCurve.EaseInOut(0, 0, 0.3f, 1200);
		return menu;
	}

	// A menu item: its component on a rect with a localized label, one row down per index.
	static T Item<T>(Transform menu, string label, int row) where T : Component
	{
		RectTransform rt = Ui.Node(label, menu, 0, 300 - row * 150, 500, 120);
		Ui.Image("Background", rt);
		Ui.Text("Label", rt, label, true);
		return rt.gameObject.AddComponent<T>();
	}

	// Options row for Settings.NumberOfAbilities: one image per choice (1-3), arrows that step it and save.
	static SettingSelector AbilityCountSelector(Transform menu)
	{
		SettingSelector selector = Item<SettingSelector>(menu, "number of abilities", 0);
		Settings settings = GameAssets.Settings;
		selector.settings = settings;
		selector.setting = "NumberOfAbilities";
		selector.optionIndexAdd_HACK = -1;
		selector.Images = new GameObject[3];
		selector.SetSetting = new UnityEvent[3];
		for (int i = 0; i < 3; i++)
		{
			int count = i + 1;
			selector.Images[i] = Ui.Text("Choice" + count, selector.transform, count.ToString(), false, 200, 0).gameObject;
			selector.SetSetting[i] = new UnityEvent();
			selector.SetSetting[i].AddListener(() =>
			{
				settings.NumberOfAbilities = count;
				settings.Save();
			});
		}
		Arrow(selector.transform, "ArrowLeft", true).onClick.AddListener(selector.Previous);
		Arrow(selector.transform, "ArrowRight", false).onClick.AddListener(selector.Next);
		return selector;
	}

	static Button Arrow(Transform parent, string name, bool left)
	{
		RectTransform rt = Ui.Node(name, parent, left ? 120 : 280, 0, 40, 40);
		rt.gameObject.AddComponent<Image>().sprite = GameAssets.BlankSprite;
		Button button = rt.gameObject.AddComponent<Button>();
		rt.gameObject.AddComponent<BindInputAxisToButton>().reverseDirection = left;
		return button;
	}

	static AnimateInOutUI Discord(Transform canvas)
	{
		RectTransform rt = Ui.Node("Discord", canvas, 850, -450, 120, 120);
		rt.gameObject.AddComponent<Image>().sprite = GameAssets.BlankSprite;
		DiscordLink link = rt.gameObject.AddComponent<DiscordLink>();
		link.normalColor = Color.white;
		link.hoverColor = new Color(0.8f, 0.8f, 1f);
		link.scaleAnim = Ui.Bump();
		AnimateInOutUI slide = Ui.Slide(rt.gameObject, rt);
		slide.autoCallAnimateInOnStart = true;
		return slide;
	}

	// The looping video backdrop.
	static void Background()
	{
		GameObject go = new GameObject("VideoBackground");
		go.AddComponent<SpriteRenderer>().material = new Material(Shader.Find("VideoBlend"));
		go.AddComponent<VideoPlayer>();
		VideoHandler video = go.AddComponent<VideoHandler>();
		video.clips = new[] { new VideoClip(320, 180) };
		video.fadeoutAnimation01 = AnimationCurve.EaseInOut(0, 0, 0.5f, 1);
	}

	static void CursorTint()
	{
		CursorUpdater cursor = new GameObject("CursorUpdater").AddComponent<CursorUpdater>();
		cursor.originalTexture = new Texture2D(16, 16);
		cursor.CursorBufferTexture = new Texture2D(16, 16);
		cursor.defaultCursorColor = Color.white;
	}
}
