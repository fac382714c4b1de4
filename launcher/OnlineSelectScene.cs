using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds "ChSelect_online", the online lobby and select screen: the handler with the local player's box (as in
/// CharacterSelect), one card per other lobby member, a loading circle per free card, and the start and find players
/// buttons.
/// </summary>
public static class OnlineSelectScene
{
	/// <summary>
	/// The cards take slots 1 to 3, and slot 0 is the local player's box.
	/// </summary>
	const int Cards = 3;

	public static void Build()
	{
		Transform canvas = Ui.Node("Canvas", null, 0, 0, 1920, 1080);
		CharacterSelectHandler_online handler = new GameObject("CharacterSelectHandler_online").AddComponent<CharacterSelectHandler_online>();
		handler.playerColors = GameAssets.PlayerColors;
		// One out delay, where the offline screen has one per box.
		Serialized.Set(handler, "animateOutDelays", new[] { 0f });
		handler.blue = new Color(0.2f, 0.5f, 1f);
		handler.darkBlue = new Color(0.1f, 0.2f, 0.5f);
		handler.orange = new Color(1f, 0.6f, 0.2f);
		// The three disabled colours share one grey.
		handler.disabledBlue = handler.disabledDarkBlue = handler.disabledOrange = new Color(0.5f, 0.5f, 0.5f);
		handler.disabledWhite = new Color(0.8f, 0.8f, 0.8f);
		handler.loadingCircleRotationSpeed = 1f;
		// Index 0 puts the local box in the leftmost slot, x -720, starting on team 0 and player
		// colour 0.
		handler.characterSelectBox = CharacterSelectScene.Box(canvas, 0);

		RectTransform start = Ui.Node("StartButton", canvas, 300, -480, 400, 100);
		handler.startBorder = Ui.Image("Border", start);
		handler.startText = Ui.Text("Label", start, "start", true);
		handler.startButton = Ui.Slide(start.gameObject, Ui.Node("Visual", start));
		Ui.Pointer(start, handler.HoverStartButton, handler.ClickStartButton, handler.DeHoverStartButton);
		RectTransform find = Ui.Node("FindPlayersButton", canvas, -300, -480, 400, 100);
		handler.findPlayersBorder = Ui.Image("Border", find);
		handler.findPlayersText = Ui.Text("Label", find, "find players");
		handler.findPlayersStopText = Ui.Text("StopLabel", find, "stop looking");
		handler.findPlayersButton = Ui.Slide(find.gameObject, Ui.Node("Visual", find));
		Ui.Pointer(find, handler.HoverFindButton, handler.ClickFindButton, handler.DeHoverFindButton);
		new GameObject("EventSystem").AddComponent<MultiEventSystem>();

		handler.networkPlayerBoxes = new CSBox_online[Cards];
		handler.loadingCircles = new Image[Cards];
		for (int i = 0; i < Cards; i++)
		{
			handler.networkPlayerBoxes[i] = Card(canvas, i + 1);
			handler.loadingCircles[i] = Ui.Image("LoadingCircle" + i, canvas, null, -240 + (i + 1) * 480, 0);
		}
	}

	// A lobby member's card: team-coloured border and fill, its slime, name, ping and the choosing / ready labels.
	static CSBox_online Card(Transform canvas, int slot)
	{
		// Same pitch as the boxes, so slots 1, 2 and 3 sit at -240, 240 and 720.
		RectTransform rt = Ui.Node("CSBox_online" + slot, canvas, -720 + slot * 480, 0, 440, 900);
		Ui.Slide(rt.gameObject, Ui.Node("Visual", rt));
		CSBox_online card = rt.gameObject.AddComponent<CSBox_online>();
		Serialized.Set(card, "teamColors", GameAssets.TeamColors);
		Serialized.Set(card, "playerColors", GameAssets.PlayerColors);
		card.borderImages = new[] { Ui.Image("Border", rt) };
		card.fillImages = new[] { Ui.Image("Fill", rt) };
		card.characters = new[] { Ui.Image("Character", rt) };
		// Every card's slime starts with the first player colour's UI material, so that list must
		// not be empty.
		card.characters[0].material = GameAssets.PlayerColors[0].uiMaterial;
		card.playerNameText = Ui.Text("PlayerName", rt, "", false, 0, -380);
		card.pingText = Ui.Text("Ping", rt, "", false, 0, 380);
		card.textsToColor = new[] { card.playerNameText };
		card.choosingText = Label(rt, "Choosing", "choosing", false);
		card.readyText = Label(rt, "Ready", "ready!", true);
		return card;
	}

	static AnimateInOutUI Label(Transform card, string name, string text, bool localized)
	{
		RectTransform rt = Ui.Text(name, card, text, localized, 0, -300).rectTransform;
		return Ui.Slide(rt.gameObject, rt);
	}
}
