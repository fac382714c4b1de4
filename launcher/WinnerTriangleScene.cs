using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the additive results scene "winnerTriangle": the canvas (kept across loads) holding the
/// inactive results screen, which is the stats list with its triangles and buttons, and one circle
/// per player slot with the winner's score panel and the editable ability list.
/// </summary>
public static class WinnerTriangleScene
{
	public static void Build()
	{
		GameObject canvas = UI("WinnerTriangleCanvas", null);
		canvas.AddComponent<DontDestroyOnLoad>();
		WinnerTriangleCanvas winnerCanvas = canvas.AddComponent<WinnerTriangleCanvas>();

		GameObject screen = UI("winnerTriangle", canvas.transform);
		screen.SetActive(false);

		HandleAbilitySelectUI abilitySelectUi = UI("AbilitySelectUI", screen.transform).AddComponent<HandleAbilitySelectUI>();
		abilitySelectUi.circles = new AbilitySelectCircle[4];
		for (int i = 0; i < 4; i++)
		{
			abilitySelectUi.circles[i] = BuildCircle(abilitySelectUi.transform, i);
		}

		GameObject statsObject = UI("CharacterStatsList", screen.transform);
		CharacterStatsList stats = statsObject.AddComponent<CharacterStatsList>();
		stats.Delay = 0.5f;
		stats.DelaySpacing = 0.2f;
		stats.buttonsTextsDelay = 0.3f;
		stats.nextLevelRef = Button("NextLevel", statsObject.transform);
		stats.changeAbilitiesRef = Button("ChangeAbilities", statsObject.transform);
		stats.WinnerTriangleRef = Triangle("WinnerTriangle", statsObject.transform, 1, out Image[] winner);
		stats.WinnerRef = winner[0];
		stats.DrawTriangleRef = Triangle("DrawTriangle", statsObject.transform, 4, out stats.winnersOfDraw);
		stats.teams2v2TriangleRef = Triangle("Teams2v2Triangle", statsObject.transform, 2, out stats.teams2v2WinnersRef);
		stats.teams3v1TriangleRef = Triangle("Teams3v1Triangle", statsObject.transform, 3, out stats.teams3v1WinnersRef);
		stats.abilitySelectUi = abilitySelectUi;
		stats.abilityIcons = GameAssets.AbilityIcons;

		winnerCanvas.charStatsList = stats;
	}

	static GameObject UI(string name, Transform parent)
	{
		GameObject go = MatchPrefabs.Object(name, parent, "UI");
		go.AddComponent<RectTransform>();
		return go;
	}

	static Image Image(string name, Transform parent)
	{
		return LevelScene.UIImage(name, parent);
	}

	static TextMeshProUGUI Text(string name, Transform parent, string text)
	{
		TextMeshProUGUI label = UI(name, parent).AddComponent<TextMeshProUGUI>();
		label.text = text;
		return label;
	}

	// A button label that animates in: the stats list turns it on and sets "visible".
	static GameObject Button(string name, Transform parent)
	{
		GameObject go = UI(name, parent);
		go.AddComponent<Animator>();
		Text("Label", go.transform, name);
		go.SetActive(false);
		return go;
	}

	static Animator Triangle(string name, Transform parent, int winners, out Image[] images)
	{
		GameObject go = UI(name, parent);
		Animator animator = go.AddComponent<Animator>();
		images = new Image[winners];
		for (int i = 0; i < winners; i++)
		{
			images[i] = Image("Winner" + i, go.transform);
		}
		go.SetActive(false);
		return animator;
	}

	static AbilitySelectCircle BuildCircle(Transform parent, int index)
	{
		GameObject go = UI("AbilitySelectCircle" + index, parent);
		RectTransform rect = go.GetComponent<RectTransform>();
		rect.anchoredPosition = new Vector2(-300 + 200 * index, -200);
		Image fill = Image("Fill", go.transform);
		Image border = Image("Border", go.transform);

		GameObject winnerObject = UI("Winner", go.transform);
		AbilitySelectWinner winner = winnerObject.AddComponent<AbilitySelectWinner>();
		Serialized.Set(winner, "rectTrans", winnerObject.GetComponent<RectTransform>());
		Serialized.Set(winner, "character", Image("Character", winnerObject.transform));
		Serialized.Set(winner, "ScoreText", Text("Score", winnerObject.transform, "0"));

		AbilitySelectCircle circle = go.AddComponent<AbilitySelectCircle>();
		circle.winner = winner;
		circle.loser = BuildAbilityList(go.transform);
		Serialized.Set(circle, "moveUpAnim", MatchArt.Curve(0, 0, 0.5f, 1));
		Serialized.Set(circle, "startPosition", new Vector2(0, -400));
		Serialized.Set(circle, "targetPosition", new Vector2(0, -200));
		Serialized.Set(circle, "WiggleAnimation", MatchArt.Curve(0, 0, 0.1f, 10, 0.2f, -10, 0.3f, 0));
		Serialized.Set(circle, "FILL_Images", new[] { fill });
		Serialized.Set(circle, "BORDER_Images", new[] { border });
		Serialized.Set(circle, "BORDER_Texts", new TextMeshProUGUI[0]);
		Serialized.Set(circle, "BORDER_Buttons", new UnityEngine.UI.Button[0]);
		Serialized.Set(circle, "teamColors", GameAssets.TeamColors);
		Serialized.Set(circle, "rectTrans", rect);
		return circle;
	}

	// The loser's panel: the character, the arrow that opens the ability list, the list of three
	// ability circles with its arrows, the busy dots and the score.
	static AbilitySelectController BuildAbilityList(Transform parent)
	{
		GameObject go = UI("AbilityList", parent);
		RectTransform character = UI("Character", go.transform).GetComponent<RectTransform>();
		for (int i = 0; i < 3; i++)
		{
			Image("CharacterImage" + i, character);
		}
		RectTransform arrow = Image("Arrow", go.transform).rectTransform;

		GameObject listObject = UI("AbilityCircles", go.transform);
		MidGameAbilitySelect list = listObject.AddComponent<MidGameAbilitySelect>();
		list.Circles = new RectTransform[3];
		for (int i = 0; i < 3; i++)
		{
			RectTransform circle = UI("Circle" + i, listObject.transform).GetComponent<RectTransform>();
			circle.anchoredPosition = new Vector2(0, 72 * (i + 1));
			Image("Icon", circle).material = MatchArt.Material();
			list.Circles[i] = circle;
		}
		list.ArrowL = Image("ArrowL", listObject.transform).rectTransform;
		list.ArrowR = Image("ArrowR", listObject.transform).rectTransform;
		list.ArrowImages = new[] { list.ArrowL.GetComponent<Image>(), list.ArrowR.GetComponent<Image>() };
		list.AbilityIcons = GameAssets.AbilityIcons;
		list.AbilityIcons_demo = GameAssets.AbilityIconsDemo;
		list.lockedSprite = MatchArt.Sprite();
		list.ArrowMovementX = MatchArt.Curve(0, 0, 0.5f, 10, 1, 0);
		Serialized.Set(list, "ScaleAnimation", MatchArt.Curve(0, 1.2f, 1, 1));
		Serialized.Set(list, "RotationAnimation", MatchArt.Curve(0, 10, 1, 0));

		RectTransform dots = UI("BusyDots", go.transform).GetComponent<RectTransform>();
		RectTransform[] dot = new RectTransform[3];
		for (int i = 0; i < 3; i++)
		{
			dot[i] = Image("Dot" + i, dots).rectTransform;
		}

		AbilitySelectController controller = go.AddComponent<AbilitySelectController>();
		Serialized.Set(controller, "character", character);
		Serialized.Set(controller, "arrow", arrow);
		Serialized.Set(controller, "abilityCirclesParent", list);
		Serialized.Set(controller, "rectTrans", go.GetComponent<RectTransform>());
		Serialized.Set(controller, "OpenAnimation01", MatchArt.Curve(0, 0, 0.3f, 1, 0.6f, 1));
		Serialized.Set(controller, "ScaleAnimation", MatchArt.Curve(0, 1.3f, 0.3f, 1));
		Serialized.Set(controller, "ScoreText", Text("Score", go.transform, "0"));
		Serialized.Set(controller, "busyDotsParent", dots);
		Serialized.Set(controller, "dots", dot);
		controller.busyDotsAnimation = MatchArt.Curve(0, 0, 0.5f, 1, 1, 0);
		controller.teamColors = GameAssets.TeamColors;
		return controller;
	}
}
