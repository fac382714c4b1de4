using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Builds the first scene, "MainMenu": the services that start the game (settings, audio, Steam, Host, version label)
/// and the menu (Play, Online, Tutorial, Options, Language, Invite friends, Exit; the options and language menus; the
/// menu extras).
/// </summary>
public static class MainMenuScene
{
	public const string Version = "1.0.0";

	// The services that start the game and stay loaded (settings, audio, Host, Steam); development scenes hold them too.
	public static void Services()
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
	}

	public static void Build()
	{
		Services();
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
		InviteFriendsButton invite = Item<InviteFriendsButton>(items, "invite friends", 5);
		ExitButton exit = Item<ExitButton>(items, "exit", 6);
		mainMenu.ConfiguredMenuItems = new List<GameObject> { play.gameObject, online.gameObject, tutorial.gameObject, options.gameObject, invite.gameObject, exit.gameObject };

		List<GameObject> optionRows = OptionRows(optionsMenu.transform);
		OptionsButton back = Item<OptionsButton>(optionsMenu.transform, "back", optionRows.Count);
		back.reverse = true;
		Link(options, mainMenu, optionsMenu);
		Link(back, mainMenu, optionsMenu);
		optionRows.Add(back.gameObject);
		optionsMenu.ConfiguredMenuItems = optionRows;
		LanguageMenus(canvas, mainMenu);
		MenuLooks(canvas);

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
			// A free place, shown while looking for players, opens the friends overlay to invite one.
			Ui.Pointer(frame.lookingForPlayersCircles[i], null, frame.ClickOpenOverlay);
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
		// A menu put away goes up off the screen, its lowest item too, so it takes no pointer.
		menu.AnimateOutOptions = AnimationCurve.EaseInOut(0, 0, 0.3f, 2400);
		return menu;
	}

	// A menu item: its component on a rect with a label (localized: the label is a key of the table), one row down per index
	// (its place in the menu's list), the longest menu's 14 rows inside the screen's height. Hovering it picks it, and a
	// click on a button item clicks it.
	static T Item<T>(Transform menu, string label, int row, bool localized = true) where T : Component
	{
		RectTransform rt = Ui.Node(label, menu, 0, 500 - row * 76, 500, 70);
		Ui.Image("Background", rt);
		Ui.Text("Label", rt, label, localized);
		T item = rt.gameObject.AddComponent<T>();
		UnityAction click = item switch { PlayButton b => b.Click, OptionsButton b => b.Click, InviteFriendsButton b => b.Click, ExitButton b => b.Click, _ => null };
		Ui.Pointer(rt, () => menu.GetComponent<MainMenu>().Select(row), click);
		return item;
	}

	// An OptionsButton that goes from the main menu to a submenu, or back with reverse.
	static void Link(OptionsButton button, MainMenu mainMenu, MainMenu subMenu)
	{
		button.mainMenu = mainMenu;
		button.optionsMenu = subMenu;
		button.onClick = new UnityEvent();
		button.players = new List<int>();
		button.ClickButtons = new Constants.Button[0];
	}

	// The options rows: one for each setting Settings keeps and shows, stepped with the arrows and saved at each step.
	static List<GameObject> OptionRows(Transform menu)
	{
		Settings settings = GameAssets.Settings;
		AudioChanger audio = menu.gameObject.AddComponent<AudioChanger>();
		string[] onOff = { "on", "off" };
		string[] volumes = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" };
		return new List<GameObject>
		{
			Selector(menu, "number of abilities", 0, "NumberOfAbilities", new[] { "1", "2", "3" }, -1, i => settings.NumberOfAbilities = i + 1),
			Selector(menu, "screen shake", 1, "AllowScreenShake", onOff, 0, i => settings.AllowScreenShake = i == 0),
			Selector(menu, "vsync", 2, "Vsync", onOff, 0, i => settings.Vsync = i == 0),
			Selector(menu, "music volume", 3, "MusicVolume", volumes, 0, i => settings.MusicVolume = i, audio.UpdateMusicVolume),
			Selector(menu, "sound volume", 4, "SfxVolume", volumes, 0, i => settings.SfxVolume = i, audio.UpdateSfxVolume),
			Selector(menu, "rumble", 5, "Rumble", new[] { "off", "on", "strong" }, 0, i => settings.Rumble = i),
			Selector(menu, "window mode", 6, "FullScreen", new[] { "windowed", "borderless", "full screen" }, 0, i => settings.FullScreen = i),
			ResolutionRow(menu, 7),
			Selector(menu, "hide", 8, "Hide", new[] { "nothing", "names", "names and avatars" }, 0, i => settings.Hide = i)
		};
	}

	// A SettingSelector row for a setting by name: one text per choice (a word is a key of the table), arrows that step it,
	// and for choice i an event that sets it (set(i)), saves, then runs then.
	static GameObject Selector(Transform menu, string label, int row, string setting, string[] choices, int indexAdd, System.Action<int> set, UnityAction then = null)
	{
		SettingSelector selector = Item<SettingSelector>(menu, label, row);
		selector.settings = GameAssets.Settings;
		selector.setting = setting;
		selector.optionIndexAdd_HACK = indexAdd;
		selector.Images = new GameObject[choices.Length];
		selector.SetSetting = new UnityEvent[choices.Length];
		for (int i = 0; i < choices.Length; i++)
		{
			int choice = i;
			selector.Images[i] = Ui.Text("Choice" + i, selector.transform, choices[i], !int.TryParse(choices[i], out _), 200, 0).gameObject;
			selector.SetSetting[i] = new UnityEvent();
			selector.SetSetting[i].AddListener(() =>
			{
				set(choice);
				GameAssets.Settings.Save();
			});
			if (then != null)
			{
				selector.SetSetting[i].AddListener(then);
			}
		}
		Arrows(selector.transform, selector.Previous, selector.Next);
		return selector.gameObject;
	}

	// The resolution row: the screen sizes Screen offers, width and height shown apart; each step is saved, which applies it.
	static GameObject ResolutionRow(Transform menu, int row)
	{
		ResolutionSelector selector = Item<ResolutionSelector>(menu, "resolution", row);
		selector.settings = GameAssets.Settings;
		selector.widthTextMesh = Ui.Text("Width", selector.transform, "", false, 160, 0);
		Ui.Text("By", selector.transform, "x", false, 200, 0);
		selector.HeightTextMesh = Ui.Text("Height", selector.transform, "", false, 240, 0);
		Arrows(selector.transform, () =>
		{
			selector.Previous();
			GameAssets.Settings.Save();
		}, () =>
		{
			selector.Next();
			GameAssets.Settings.Save();
		});
		return selector.gameObject;
	}

	static void Arrows(Transform row, UnityAction previous, UnityAction next)
	{
		Arrow(row, "ArrowLeft", true).onClick.AddListener(previous);
		Arrow(row, "ArrowRight", false).onClick.AddListener(next);
	}

	// The languages in the order of the Language enum, each named in itself.
	static readonly string[] LanguageNames = { "English", "Deutsch", "Español", "Français", "Italiano", "日本語", "한국어", "Polski", "Português (Brasil)", "Русский", "Svenska", "Türkçe", "简体中文", "繁體中文" };

	// The main menu's language item (with the ModeSelector that holds the language menu) opens the language menu: a row
	// per language, named in itself; choosing one sets it (LanguageMenu.SetLanguage) and goes back to the main menu.
	static void LanguageMenus(Transform canvas, MainMenu mainMenu)
	{
		MainMenu languageMenu = Menu("LanguageMenu", canvas, true);
		OptionsButton open = Item<OptionsButton>(mainMenu.transform, "language", 4);
		Link(open, mainMenu, languageMenu);
		open.gameObject.AddComponent<ModeSelector>().languageMenu = languageMenu;
		mainMenu.ConfiguredMenuItems.Insert(4, open.gameObject);

		LanguageMenu chooser = languageMenu.gameObject.AddComponent<LanguageMenu>();
		chooser.settings = GameAssets.Settings;
		chooser.MainMenu = mainMenu;
		chooser.languageMenu = languageMenu;
		chooser.localizationText = open.GetComponentInChildren<LocalizedText>();
		languageMenu.ConfiguredMenuItems = new List<GameObject>();
		for (int i = 0; i < LanguageNames.Length; i++)
		{
			int language = i;
			OptionsButton row = Item<OptionsButton>(languageMenu.transform, LanguageNames[i], i, false);
			Link(row, mainMenu, languageMenu);
			row.reverse = true;
			row.onClick.AddListener(() => chooser.SetLanguage(language));
			languageMenu.ConfiguredMenuItems.Add(row.gameObject);
		}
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
		rt.gameObject.AddComponent<Button>().onClick.AddListener(link.OnClick);
		Ui.Pointer(rt, link.OnHoverEnter, null, link.OnHoverExit);
		AnimateInOutUI slide = Ui.Slide(rt.gameObject, rt);
		slide.autoCallAnimateInOnStart = true;
		return slide;
	}

	// The menus' own looks: each item's border and label coloured by whether it is the one picked (the online item greyed
	// without Steam), the option rows' choices sized like their label, the title flying in, the version sliding in, and the
	// circles behind.
	static void MenuLooks(Transform canvas)
	{
		foreach (MainMenu menu in canvas.GetComponentsInChildren<MainMenu>(true))
		{
			foreach (GameObject item in menu.ConfiguredMenuItems)
			{
				// An item's first image is its background, its first text its label.
				TextMeshProUGUI label = item.GetComponentInChildren<TextMeshProUGUI>();
				SelectionBorder border = item.GetComponentInChildren<Image>().gameObject.AddComponent<SelectionBorder>();
				border.SelectedBorderColor = Color.white;
				border.UnSelectedBorderColor = Color.gray;
				border.SelectedTextColor = Color.black;
				border.UnselectedTextColor = Color.white;
				border.texts = new[] { label };
				PlayButton play = item.GetComponent<PlayButton>();
				border.overrideAlphaIfNotOnSteam = play != null && play.startOnlineInstead;
				foreach (TextMeshProUGUI text in item.GetComponentsInChildren<TextMeshProUGUI>(true))
				{
					if (text != label)
					{
						text.gameObject.AddComponent<SetFontSizeBasedOnParent>().parent = label;
					}
				}
			}
		}

		GameObject title = new GameObject("Title");
		title.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite;
		title.transform.position = new Vector3(4, 3, 0);
		AnimateIn flyIn = title.AddComponent<AnimateIn>();
		flyIn.Animation01 = AnimationCurve.EaseInOut(0, 0, 0.5f, 1);
		flyIn.StartPosition = new Vector2(4, 12);
		flyIn.LoopAnimation01 = new AnimationCurve();

		AnimateInUI version = canvas.GetComponentInChildren<printText>().gameObject.AddComponent<AnimateInUI>();
		version.animateIn = AnimationCurve.EaseInOut(0, -100, 0.5f, 0);
		version.direction = Vector2.up;

		Circles(canvas);
	}

	// The circles behind a menu, whose shader time runs on across the menus (CircleBG), and the camera it reads.
	public static void Circles(Transform canvas)
	{
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		Image circles = Ui.Image("Circles", canvas);
		circles.material = MatchArt.Material();
		circles.gameObject.AddComponent<CircleBG>();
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
