using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the additive results scene "winnerTriangle": the canvas (kept across loads) holding the
/// inactive results screen, which is the stats list with its triangles and buttons, and one circle
/// per player slot with the winner's score panel, the editable ability list and the ability slots.
/// </summary>
public static class WinnerTriangleScene
{
	public static void Build()
	{
		GameObject canvas = Ui.Node("WinnerTriangleCanvas", null).gameObject;
		canvas.AddComponent<DontDestroyOnLoad>();
		WinnerTriangleCanvas winnerCanvas = canvas.AddComponent<WinnerTriangleCanvas>();

		GameObject screen = Ui.Node("winnerTriangle", canvas.transform).gameObject;
		// Built inactive, so Unity defers Awake on everything below until the screen is first
		// activated.
		screen.SetActive(false);

		HandleAbilitySelectUI abilitySelectUi = Ui.Node("AbilitySelectUI", screen.transform).gameObject.AddComponent<HandleAbilitySelectUI>();
		// Four circles at x -300, -100, 100 and 300.
		abilitySelectUi.circles = new AbilitySelectCircle[4];
		for (int i = 0; i < 4; i++)
		{
			abilitySelectUi.circles[i] = BuildCircle(abilitySelectUi.transform, i);
		}

		GameObject statsObject = Ui.Node("CharacterStatsList", screen.transform).gameObject;
		CharacterStatsList stats = statsObject.AddComponent<CharacterStatsList>();
		stats.Delay = 0.5f;
		stats.DelaySpacing = 0.2f;
		stats.buttonsTextsDelay = 0.3f;
		// Next level goes on the right at x 500, and change abilities on the left at -500.
		stats.nextLevelRef = Button("NextLevel", statsObject.transform, 500, stats.OnEnterHover_NextLevel, stats.OnClick_NextLevel, stats.OnExitHover_NextLevel);
		stats.changeAbilitiesRef = Button("ChangeAbilities", statsObject.transform, -500, stats.OnEnterHover_AbilitySelect, stats.OnClick_AbilitySelect, stats.OnExitHover_AbilitySelect);
		// The winner image count per triangle is 1 for a single winner, 4 for a draw, 2 for 2v2
		// and 3 for 3v1.
		stats.WinnerTriangleRef = Triangle("WinnerTriangle", statsObject.transform, 1, out Image[] winner);
		stats.WinnerRef = winner[0];
		stats.DrawTriangleRef = Triangle("DrawTriangle", statsObject.transform, 4, out stats.winnersOfDraw);
		stats.teams2v2TriangleRef = Triangle("Teams2v2Triangle", statsObject.transform, 2, out stats.teams2v2WinnersRef);
		stats.teams3v1TriangleRef = Triangle("Teams3v1Triangle", statsObject.transform, 3, out stats.teams3v1WinnersRef);
		stats.abilitySelectUi = abilitySelectUi;
		stats.abilityIcons = GameAssets.AbilityIcons;

		winnerCanvas.charStatsList = stats;
	}

	// A button label that animates in, below the circles: the stats list turns it on and sets "visible"; the pointer on its
	// label calls the stats list's hover, click and exit.
	static GameObject Button(string name, Transform parent, float x, UnityAction hover, UnityAction click, UnityAction exit)
	{
		GameObject go = Ui.Node(name, parent, x, -450, 300, 60).gameObject;
		go.AddComponent<Animator>();
		// The pointer sits on the label, whose text is the button's name as given.
		Ui.Pointer(Ui.Text("Label", go.transform, name), hover, click, exit);
		ButtonWithChildTextColoring coloring = go.AddComponent<ButtonWithChildTextColoring>();
		coloring.normalColor = Color.white;
		coloring.highlightedColor = new Color(1f, 0.6f, 0.2f);
		coloring.PressedColor = new Color(0.8f, 0.4f, 0.1f);
		coloring.DisabledColor = Color.gray;
		coloring.DefaultColor = Color.white;
		// Hidden until the stats list turns it on.
		go.SetActive(false);
		return go;
	}

	static Animator Triangle(string name, Transform parent, int winners, out Image[] images)
	{
		GameObject go = Ui.Node(name, parent).gameObject;
		Animator animator = go.AddComponent<Animator>();
		images = new Image[winners];
		for (int i = 0; i < winners; i++)
		{
			images[i] = Ui.Image("Winner" + i, go.transform);
		}
		go.SetActive(false);
		return animator;
	}

	static AbilitySelectCircle BuildCircle(Transform parent, int index)
	{
		RectTransform rect = Ui.Node("AbilitySelectCircle" + index, parent, -300 + 200 * index, -200);
		Image fill = Ui.Image("Fill", rect);
		Image border = Ui.Image("Border", rect);

		RectTransform winnerRect = Ui.Node("Winner", rect);
		AbilitySelectWinner winner = winnerRect.gameObject.AddComponent<AbilitySelectWinner>();
		Serialized.Set(winner, "rectTrans", winnerRect);
		Serialized.Set(winner, "character", Ui.Image("Character", winnerRect));
		Serialized.Set(winner, "ScoreText", Ui.Text("Score", winnerRect, "0"));

		AbilitySelectCircle circle = rect.gameObject.AddComponent<AbilitySelectCircle>();
		circle.winner = winner;
		circle.loser = BuildAbilityList(rect);
		BuildAbilitySlots(rect);
		Serialized.Set(circle, "moveUpAnim", MatchArt.Curve(0, 0, 0.5f, 1));
		// The circle moves up 200, from y -400 to -200, which is the y BuildCircle places it at.
		Serialized.Set(circle, "startPosition", new Vector2(0, -400));
		Serialized.Set(circle, "targetPosition", new Vector2(0, -200));
		Serialized.Set(circle, "WiggleAnimation", MatchArt.Curve(0, 0, 0.1f, 10, 0.2f, -10, 0.3f, 0));
		Serialized.Set(circle, "FILL_Images", new[] { fill });
		Serialized.Set(circle, "BORDER_Images", new[] { border });
		// Empty arrays rather than null.
		Serialized.Set(circle, "BORDER_Texts", new TextMeshProUGUI[0]);
		Serialized.Set(circle, "BORDER_Buttons", new UnityEngine.UI.Button[0]);
		Serialized.Set(circle, "teamColors", GameAssets.TeamColors);
		Serialized.Set(circle, "rectTrans", rect);
		return circle;
	}

	// The player's three ability slots: an icon (hidden until an ability is put in) and a placeholder each.
	static void BuildAbilitySlots(Transform parent)
	{
		AbilitySelectCharacter slots = Ui.Node("AbilitySlots", parent).gameObject.AddComponent<AbilitySelectCharacter>();
		Image[] icons = new Image[3];
		GameObject[] placeholders = new GameObject[3];
		for (int i = 0; i < 3; i++)
		{
			// Icon and placeholder share each spot, at x -60, 0 and 60. The icon starts hidden and
			// the placeholder shown.
			icons[i] = Ui.Image("Icon" + i, slots.transform, null, -60 + 60 * i, 0);
			icons[i].gameObject.SetActive(false);
			placeholders[i] = Ui.Image("UnSelected" + i, slots.transform, null, -60 + 60 * i, 0).gameObject;
		}
		// X, Y and Z are slots 0, 1 and 2.
		slots.IconX = icons[0];
		slots.IconY = icons[1];
		slots.IconZ = icons[2];
		slots.UnSelectedX = placeholders[0];
		slots.UnSelectedY = placeholders[1];
		slots.UnSelectedZ = placeholders[2];
	}

	// The loser's panel: the character, the arrow above it that opens and closes the ability list (a click),
	// the list of three ability circles (hovering one picks it) with its arrows (a click changes its ability),
	// the busy dots and the score.
	static AbilitySelectController BuildAbilityList(Transform parent)
	{
		RectTransform rect = Ui.Node("AbilityList", parent);
		RectTransform character = Ui.Node("Character", rect);
		for (int i = 0; i < 3; i++)
		{
			Ui.Image("CharacterImage" + i, character);
		}
		RectTransform arrow = Ui.Image("Arrow", rect, null, 0, 100).rectTransform;

		RectTransform listRect = Ui.Node("AbilityCircles", rect);
		MidGameAbilitySelect list = listRect.gameObject.AddComponent<MidGameAbilitySelect>();
		list.Circles = new RectTransform[3];
		for (int i = 0; i < 3; i++)
		{
			// A copy per pass, so each hover lambda keeps its own index.
			int index = i;
			// The circles stack upward 72 apart, at y 72, 144 and 216.
			RectTransform circle = Ui.Node("Circle" + i, listRect, 0, 72 * (i + 1));
			Ui.Image("Icon", circle).material = MatchArt.Material();
			Ui.Pointer(circle, () => list.HoverCircle(index), null);
			list.Circles[i] = circle;
		}
		list.ArrowL = Ui.Image("ArrowL", listRect).rectTransform;
		list.ArrowR = Ui.Image("ArrowR", listRect).rectTransform;
		Ui.Pointer(list.ArrowL, null, () => list.ClickArrow(false));
		Ui.Pointer(list.ArrowR, null, () => list.ClickArrow(true));
		// The order is left, then right, matching ArrowL and ArrowR.
		list.ArrowImages = new[] { list.ArrowL.GetComponent<Image>(), list.ArrowR.GetComponent<Image>() };
		AbilityListFrame frame = Ui.Node("Frame", listRect).gameObject.AddComponent<AbilityListFrame>();
		frame.ArrowUp = Ui.Image("ArrowUp", frame.transform);
		frame.ArrowDown = Ui.Image("ArrowDown", frame.transform);
		frame.animation = MatchArt.Curve(0, 0, 0.1f, 10, 0.2f, 0);
		list.AbilityIcons = GameAssets.AbilityIcons;
		list.AbilityIcons_demo = GameAssets.AbilityIconsDemo;
		list.lockedSprite = GameAssets.BlankSprite;
		list.ArrowMovementX = MatchArt.Curve(0, 0, 0.5f, 10, 1, 0);
		Serialized.Set(list, "ScaleAnimation", MatchArt.Curve(0, 1.2f, 1, 1));
		Serialized.Set(list, "RotationAnimation", MatchArt.Curve(0, 10, 1, 0));

		RectTransform dots = Ui.Node("BusyDots", rect);
		RectTransform[] dot = new RectTransform[3];
		for (int i = 0; i < 3; i++)
		{
			dot[i] = Ui.Image("Dot" + i, dots).rectTransform;
		}

		AbilitySelectController controller = rect.gameObject.AddComponent<AbilitySelectController>();
		Serialized.Set(controller, "character", character);
		Serialized.Set(controller, "arrow", arrow);
		Serialized.Set(controller, "abilityCirclesParent", list);
		Serialized.Set(controller, "rectTrans", rect);
		Serialized.Set(controller, "OpenAnimation01", MatchArt.Curve(0, 0, 0.3f, 1, 0.6f, 1));
		Serialized.Set(controller, "ScaleAnimation", MatchArt.Curve(0, 1.3f, 0.3f, 1));
		Serialized.Set(controller, "ScoreText", Ui.Text("Score", rect, "0"));
		Serialized.Set(controller, "busyDotsParent", dots);
		Serialized.Set(controller, "dots", dot);
		controller.busyDotsAnimation = MatchArt.Curve(0, 0, 0.5f, 1, 1, 0);
		controller.teamColors = GameAssets.TeamColors;
		Ui.Pointer(arrow, null, controller.ClickArrow);
		return controller;
	}
}
