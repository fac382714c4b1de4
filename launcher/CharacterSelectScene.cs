/*
 * Builds the character select scene entirely in code. It creates a 1920x1080 canvas, a handler
 * wired with colours and a start button, slide-in hints, background circles, an event system, a
 * device joiner and four player boxes side by side. Box creates one box: seven selectable rows,
 * state backgrounds with their slide animations, a join panel and an ability grid. Helper methods
 * then fill each row's component fields, and Team must run after Selectable because it reads the
 * label that Selectable made. The grid cell template is built once and kept in a static field, so
 * every grid from every caller of Box shares it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Builds "CharacterSelect" (build index 5): the handler, the start button, the hints, the circles behind and four boxes.
/// A box's selectables, top to bottom: rebind keys, team, the three ability slots, colour, ready.
/// </summary>
public static class CharacterSelectScene
{
	/// <summary>
	/// Number of player boxes. Box places each one at x = -720 + index * 480, so indices 0..3 sit
	/// at -720, -240, 240 and 720, evenly spread about the canvas centre.
	/// </summary>
	const int Boxes = 4;
	/// <summary>
	/// Template for ability grid cells, built by the first Box call and reused by every later grid.
	/// </summary>
	static AbilityGridEntry entryPrefab;

	public static void Build()
	{
		Transform canvas = Ui.Node("Canvas", null, 0, 0, 1920, 1080);
		CharacterSelectHandler handler = new GameObject("CharacterSelectHandler").AddComponent<CharacterSelectHandler>();
		// Serialized.Set assigns fields by name instead of through direct member access.
		Serialized.Set(handler, "playerColors", GameAssets.PlayerColors);
		// One delay per box, 0.05 s apart, in box order.
		Serialized.Set(handler, "animateOutDelays", new[] { 0f, 0.05f, 0.1f, 0.15f });
		handler.blue = new Color(0.2f, 0.5f, 1f);
		handler.darkBlue = new Color(0.1f, 0.2f, 0.5f);
		handler.orange = new Color(1f, 0.6f, 0.2f);
		RectTransform start = Ui.Node("StartButton", canvas, 0, -480, 400, 100);
		handler.startBorder = Ui.Image("Border", start);
		handler.startText = Ui.Text("Label", start, "start", true);
		// The slide is attached to the button object and moves only its Visual child.
		handler.startButton = Ui.Slide(start.gameObject, Ui.Node("Visual", start));
		Ui.Pointer(start, handler.HoverStartButton, handler.ClickStartButton, handler.DeHoverStartButton);
		Hints(canvas);
		MainMenuScene.Circles(canvas);
		new GameObject("EventSystem").AddComponent<MultiEventSystem>();

		GameObject joiner = new GameObject("DeviceJoiner");
		joiner.AddComponent<PlayerInputManager>();
		joiner.AddComponent<DeviceJoiner>();

		// Filled in index order, so characterSelectBoxes[i] has RectangleIndex i.
		handler.characterSelectBoxes = new CharacterSelectBox[Boxes];
		for (int i = 0; i < Boxes; i++)
		{
			handler.characterSelectBoxes[i] = Box(canvas, i);
		}
	}

	// A player's box; the online select screen has one too.
	public static CharacterSelectBox Box(Transform canvas, int index)
	{
		// Built only once and inside EngineLoop.PrefabScope; later boxes, including ones from
		// other screens, reuse the same template.
		if (entryPrefab == null)
		{
			using (EngineLoop.PrefabScope())
			{
				entryPrefab = GridEntry();
			}
		}
		// Each box is 440x900, so a 40-unit gap is left between neighbours spaced 480 apart.
		RectTransform rt = Ui.Node("CharacterSelectBox" + index, canvas, -720 + index * 480, 0, 440, 900);
		CharacterSelectBox box = rt.gameObject.AddComponent<CharacterSelectBox>();
		box.RectangleIndex = index;

		// Row y positions from top to bottom are 380, 280, 180, 80, -20 (ability rows step down
		// 100 from 180), -150 and -300.
		KeyBindButton keyBind = Selectable<KeyBindButton>(rt, "KeyBind", 380);
		TeamSelector team = Selectable<TeamSelector>(rt, "Team", 280);
		SelectAbility[] abilities = new SelectAbility[3];
		for (int k = 0; k < 3; k++)
		{
			abilities[k] = Selectable<SelectAbility>(rt, "Ability" + k, 180 - k * 100);
		}
		SelectColor color = Selectable<SelectColor>(rt, "Color", -150);
		ReadyButton ready = Selectable<ReadyButton>(rt, "Ready", -300);
		// This order fixes the row indices used by SetSelectedHover and the arrow list: 0 key
		// bind, 1 team, 2 to 4 abilities, 5 colour, 6 ready.
		box.selectables = new List<SelectableMonoBehaviour> { keyBind, team, abilities[0], abilities[1], abilities[2], color, ready };
		box.arrow_Separation_YPos = new List<Vector2>();
		box.imagesToDisable = new List<Image>();
		box.animateSelectables = new AnimateInOutUI[box.selectables.Count];
		for (int s = 0; s < box.selectables.Count; s++)
		{
			// Arrow positions are x 170 and the row's own y, so entry s always matches
			// selectables[s].
			box.arrow_Separation_YPos.Add(new Vector2(170, box.selectables[s].GetComponent<RectTransform>().anchoredPosition.y));
			// A null entry keeps imagesToDisable the same length as selectables.
			box.imagesToDisable.Add(null);
			box.animateSelectables[s] = Ui.Slide(box.selectables[s].gameObject, Ui.Node("Visual", box.selectables[s].transform));
			// Hovering a row without pointer handlers of its own selects it, a click on an ability slot opens the grid.
			int row = s;
			if (!(box.selectables[s] is IPointerEnterHandler))
			{
				// The lambda captures row, the per-iteration copy, not s; a for loop's variable is
				// shared by all closures, so s would already be 7 when any hover fires. Only
				// ability rows get a click handler.
				Ui.Pointer(box.selectables[s], () => box.SetSelectedHover(row), box.selectables[s] is SelectAbility ? box.ClickEnterAbilityGrid : (UnityAction)null);
			}
		}
		// The values 180 and 80 equal the y of the first two ability rows.
		box.AbilitySelectYPos1 = 130;
		box.AbilitySelectYPos2 = new[] { 180f, 80f };

		box.arrows = Ui.Node("Arrows", rt, 0, 0, 400, 60);
		box.arrowL = Ui.Image("ArrowL", box.arrows).rectTransform;
		box.arrowR = Ui.Image("ArrowR", box.arrows).rectTransform;
		// The join panel covers the whole box at the same size.
		box.joinColor = Ui.Node("Join", rt, 0, 0, 440, 900);
		box.joinBorder = Ui.Image("JoinBorder", rt).rectTransform;
		box.selectColor = Ui.Image("SelectColor", rt).rectTransform;
		box.selectBorder = Ui.Image("SelectBorder", rt).rectTransform;
		box.readyColor = Ui.Image("ReadyColor", rt).rectTransform;
		box.readyBorder = Ui.Image("ReadyBorder", rt).rectTransform;
		// The player name sits at y -380, below the ready row at -300.
		box.readyPlayerNameText = Ui.Text("PlayerName", rt, "", false, 0, -380);
		// The join panel itself starts in place and slides out when the box is joined (back on leaving), so it takes the
		// pointer only while the box waits to be joined.
		box.animateJoin = Ui.Slide(box.joinColor.gameObject, box.joinColor);
		box.animateJoin.startHeight = 0;
		box.animateSelect = Ui.Slide(box.selectColor.gameObject, Ui.Node("Visual", box.selectColor));
		box.animateReady = Ui.Slide(box.readyColor.gameObject, Ui.Node("Visual", box.readyColor));
		// The ready border's slide is kept as a one-element array.
		box.animateReadyBox = new[] { Ui.Slide(box.readyBorder.gameObject, Ui.Node("Visual", box.readyBorder)) };
		// The controller icon is placed 120 left of the key bind row's centre.
		box.rebindImageControllerImage = Ui.Image("ControllerIcon", keyBind.transform, null, -120, 0);
		box.controllerSprite = GameAssets.NewSprite();
		box.keyboardMouseSprite = GameAssets.NewSprite();

		// The join component lives on the join panel and refers back to the box through csb.
		CharSelectClickToJoin join = box.joinColor.gameObject.AddComponent<CharSelectClickToJoin>();
		join.csb = box;
		join.fillImage = Ui.Image("Fill", box.joinColor);
		join.borderImage = Ui.Image("Border", box.joinColor);
		join.textComponent = Ui.Text("Label", box.joinColor, "join", true);
		join.baseColor = new Color(0.9f, 0.9f, 0.9f);
		join.hoverColor = Color.white;
		join.borderBaseColor = new Color(0.5f, 0.5f, 0.5f);
		join.borderHoverColor = new Color(0.2f, 0.5f, 1f);
		join.textBaseColor = new Color(0.3f, 0.3f, 0.3f);
		join.textHoverColor = Color.black;

		box.abilityGrid = Grid(rt, box);
		// A mark for each ability slot, left on only where the number of abilities uses that slot.
		for (int k = 0; k < 3; k++)
		{
			// Mark k sits at the y of ability row k (180, 80, -20) and carries its slot number
			// 0..2.
			Ui.Node("SlotMark" + k, rt, 0, 180 - k * 100).gameObject.AddComponent<DisableIfNotEnoughAbilitesAreEnabled>().AbilityNumber = k;
		}
		// Fill-in runs only after every row exists, because Team needs the ready and key bind
		// rows.
		KeyBind(keyBind, box, rt);
		Team(team, box, ready, keyBind, index);
		for (int k = 0; k < 3; k++)
		{
			// Slot k starts with icon 2 + k, so slots 0..2 show sprites 2, 3 and 4 of
			// AbilityIcons.
			Ability(abilities[k], box, GameAssets.AbilityIcons.sprites[2 + k].sprite);
		}
		Colour(color, box, index);
		ready.charSelectBox = box;
		// The ready row's button image is added onto the row object itself.
		ready.buttonImage = ready.gameObject.AddComponent<Image>();
		ready.FakeArrows = Ui.Node("FakeArrows", ready.transform).gameObject;
		ready.HoverScaleAnim = Ui.Bump();
		ready.hoverColorAddition = new Color(0.1f, 0.1f, 0.1f, 0);
		ready.clickColorAddition = new Color(0.2f, 0.2f, 0.2f, 0);
		// The arrows step the selected row; the state backgrounds lie behind the rows and take no pointer.
		Ui.Pointer(box.arrowL, null, box.ClickLeft);
		Ui.Pointer(box.arrowR, null, box.ClickRight);
		// Every Image under each background, the background's own included, stops taking raycasts,
		// so clicks pass through to the rows.
		foreach (RectTransform back in new[] { box.joinBorder, box.selectColor, box.selectBorder, box.readyColor, box.readyBorder })
		{
			foreach (Image image in back.GetComponentsInChildren<Image>())
			{
				image.raycastTarget = false;
			}
		}
		return box;
	}

	// The hints that slide in and out over the boxes: the heading once, then "A" and its box again and again.
	static void Hints(Transform canvas)
	{
		// The hint layer covers the whole canvas; its pieces are positioned near the top, at y 480
		// and 420.
		SelectYourAbilities hints = Ui.Node("SelectYourAbilities", canvas, 0, 0, 1920, 1080).gameObject.AddComponent<SelectYourAbilities>();
		Serialized.Set(hints, "SelectAbilitiesText", Ui.Node("SelectAbilitiesText", hints.transform, 0, 480));
		Serialized.Set(hints, "AText", Ui.Node("AText", hints.transform, -100, 420));
		Serialized.Set(hints, "UseAbilityText", Ui.Node("UseAbilityText", hints.transform, 100, 420));
		// The blue box is passed as a one-element array.
		Serialized.Set(hints, "bigBlueBox", new[] { Ui.Node("BigBlueBox", hints.transform, 0, 420, 600, 80) });
		Serialized.Set(hints, "curve", MatchArt.Curve(0, 1, 0.5f, 0));
	}

	// A selectable row with its label; rows other than the team and the buttons start disabled, as they wait to be selected.
	static T Selectable<T>(Transform box, string name, float y) where T : SelectableMonoBehaviour
	{
		// Every row is 380x80 and centred at x 0 within the box.
		RectTransform rt = Ui.Node(name, box, 0, y, 380, 80);
		T selectable = rt.gameObject.AddComponent<T>();
		selectable.text = Ui.Text("Label", rt, "");
		// Only ability and colour rows start disabled; key bind, team and ready stay enabled.
		if (selectable is SelectAbility || selectable is SelectColor)
		{
			selectable.enabled = false;
		}
		return selectable;
	}

	static void KeyBind(KeyBindButton keyBind, CharacterSelectBox box, Transform boxTransform)
	{
		// The keyboard list repeats the four gamepad keys in the same order and adds four
		// directions, so any index below 4 names a key shared by both devices.
		string[] gamepadKeys = { "jump", "ability_1", "ability_3", "ability_2" };
		string[] keyboardKeys = { "jump", "ability_1", "ability_3", "ability_2", "up", "left", "down", "right" };
		keyBind.gameObject.AddComponent<AnimateTransformUI>();
		keyBind.charSelectBox = box;
		keyBind.buttonImage = keyBind.gameObject.AddComponent<Image>();
		keyBind.FakeArrows = Ui.Node("FakeArrows", keyBind.transform).gameObject;
		keyBind.HoverScaleAnim = Ui.Bump();
		keyBind.hoverColorAddition = new Color(0.1f, 0.1f, 0.1f, 0);
		keyBind.clickColorAddition = new Color(0.2f, 0.2f, 0.2f, 0);
		keyBind.KeyListGamePad = gamepadKeys;
		keyBind.KeyListKeyboardMouse = keyboardKeys;
		// All entries start false.
		keyBind.MouseOnlyKeyList = new bool[keyboardKeys.Length];
		keyBind.CircleIndicators_gamePad = Sprites(gamepadKeys.Length);
		keyBind.CircleIndicators_keyboard = Sprites(keyboardKeys.Length);
		keyBind.indicatorRotations_keyboard = new float[keyboardKeys.Length];

		RectTransform cover = Ui.Node("RebindKeysCover", boxTransform, 0, 0, 440, 900);
		keyBind.RebindKeysCover = cover.gameObject;
		keyBind.RebindKeyText = Ui.Text("Prompt", cover, "", false, 0, 300);
		keyBind.rebindImage = Ui.Image("Indicator", cover, null, 0, 200);
		keyBind.mouseOnlyText = Ui.Text("MouseOnly", cover, "mouse only", true, 0, 120);
		keyBind.mouseOnlyText.gameObject.AddComponent<AnimateTransformUI>();
		keyBind.bindListParentTop = Ui.Node("ListTop", cover, 0, 0, 400, 300);
		keyBind.bindListParentBottom = Ui.Node("ListBottom", cover, 0, -300, 400, 300);
		keyBind.bindingListHypens = new TextMeshProUGUI[2];
		for (int i = 0; i < 2; i++)
		{
			// Hyphen 0 goes in the top list and hyphen 1 in the bottom list.
			keyBind.bindingListHypens[i] = Ui.Text("Hyphen" + i, i == 0 ? keyBind.bindListParentTop : keyBind.bindListParentBottom, "-");
		}
		keyBind.bindingListLabels = new TextMeshProUGUI[keyboardKeys.Length];
		keyBind.bindingListArrows = new Image[keyboardKeys.Length];
		keyBind.bindingListChoices = new TextMeshProUGUI[keyboardKeys.Length];
		for (int i = 0; i < keyboardKeys.Length; i++)
		{
			// The first four keys go in the top list and the rest in the bottom one. y = 100 - (i
			// % 4) * 60 gives 100, 40, -20, -80 in each; for example i = 5, "left", lands in the
			// bottom list at y 40.
			Transform list = i < gamepadKeys.Length ? keyBind.bindListParentTop : keyBind.bindListParentBottom;
			float y = 100 - (i % gamepadKeys.Length) * 60;
			keyBind.bindingListLabels[i] = Ui.Text("Label" + i, list, keyboardKeys[i], true, -120, y);
			keyBind.bindingListArrows[i] = Ui.Image("Arrow" + i, list, null, 0, y);
			keyBind.bindingListChoices[i] = Ui.Text("Choice" + i, list, "", false, 120, y);
			keyBind.bindingListChoices[i].gameObject.AddComponent<AnimateTransformUI>();
		}
		// The cover is hidden only after all its children are built.
		cover.gameObject.SetActive(false);
	}

	static void Team(TeamSelector team, CharacterSelectBox box, ReadyButton ready, KeyBindButton keyBind, int index)
	{
		team.gameObject.AddComponent<AnimateTransformUI>();
		team.csb = box;
		team.teams = GameAssets.TeamColors;
		// The team index wraps by box index; with two team colours, boxes 0..3 start on teams 0,
		// 1, 0, 1.
		team.selectedIndex = index % GameAssets.TeamColors.Length;
		team.saturatedColorImages = new[] { Ui.Image("Saturated", team.transform) };
		// The team selector recolours the box's shared select and ready backgrounds, not only its
		// own row.
		team.fillColorImages = new[] { box.selectColor.GetComponent<Image>(), box.readyColor.GetComponent<Image>() };
		team.borderColorImages = new[] { box.selectBorder.GetComponent<Image>(), box.readyBorder.GetComponent<Image>() };
		// An empty array, not null.
		team.borderColorButtons = new Button[0];
		// team.text was set by Selectable, which ran earlier in Box.
		team.textsToColor = new[] { team.text };
		team.readyButton = ready;
		team.keybindButton = keyBind;
	}

	static void Ability(SelectAbility ability, CharacterSelectBox box, Sprite start)
	{
		ability.gameObject.AddComponent<AnimateTransformUI>();
		ability.csb = box;
		ability.abilityIcons = GameAssets.AbilityIcons;
		ability.abilityIconRenderer = Ui.Image("Icon", ability.transform, start);
		ability.abilityIconLockRenderer = Ui.Image("Lock", ability.transform);
		// The lock image exists but starts hidden.
		ability.abilityIconLockRenderer.enabled = false;
		ability.BorderRenderer = Ui.Image("Border", ability.transform);
		ability.circlesRenderer = Ui.Image("Circles", ability.transform);
		ability.circlesSprite_1_2 = GameAssets.NewSprite();
		ability.circlesSprite_3 = GameAssets.NewSprite();
	}

	static void Colour(SelectColor color, CharacterSelectBox box, int index)
	{
		color.gameObject.AddComponent<AnimateTransformUI>();
		color.csb = box;
		color.playerColors = GameAssets.PlayerColors;
		// Each box starts on the colour matching its index, which needs PlayerColors to have at
		// least Boxes entries.
		color.selectedIndex = index;
		color.character = Ui.Image("Character", color.transform);
		// The ready-state character is parented to the box's ready background, not to the colour
		// row.
		color.readyCharacter = Ui.Image("ReadyCharacter", box.readyColor);
		WobbleAnimation wobble = Ui.Node("Wobble", color.transform).gameObject.AddComponent<WobbleAnimation>();
		wobble.idleImage = color.character;
		// The chained assignment gives the wobble and the colour row the same image.
		wobble.wobbleImage = color.wobbleCharacter = Ui.Image("WobbleCharacter", color.transform);
		wobble.idleAnimation = Sprites(4);
		wobble.wobbleAnimation = Sprites(4);
		color.wobbleAnimation = wobble;
	}

	static AbilityGrid Grid(Transform boxTransform, CharacterSelectBox box)
	{
		RectTransform rt = Ui.Node("AbilityGrid", boxTransform, 0, 0, 420, 540);
		AbilityGrid grid = rt.gameObject.AddComponent<AbilityGrid>();
		// The grid itself slides in when opened and out when closed; its border, put in front of the cells, takes no pointer.
		Ui.Slide(rt.gameObject, rt);
		grid.entryPrefab = entryPrefab;
		grid.abilityIcons = GameAssets.AbilityIcons;
		grid.abilityIcons_demo = GameAssets.AbilityIconsDemo;
		grid.csb = box;
		grid.selectionCircle = Ui.Image("SelectionCircle", rt).rectTransform;
		grid.text = Ui.Text("AbilityName", rt, "", false, 0, -300);
		grid.borderImage = Ui.Image("Border", rt);
		// The border is excluded from raycasts so it doesn't block pointer events on the cells.
		grid.borderImage.raycastTarget = false;
		grid.LockSprite = GameAssets.NewSprite();
		grid.notAvailableInDemo = Ui.Text("NotInDemo", rt, "not available in demo", true, 0, -350);
		return grid;
	}

	static AbilityGridEntry GridEntry()
	{
		// The template has no parent, so it is a root object.
		RectTransform rt = Ui.Node("AbilityGridEntry", null);
		AbilityGridEntry entry = rt.gameObject.AddComponent<AbilityGridEntry>();
		Serialized.Set(entry, "iconRenderer", Ui.Image("Icon", rt));
		Serialized.Set(entry, "borderRenderer", Ui.Image("Border", rt));
		Serialized.Set(entry, "lockRenderer", Ui.Image("Lock", rt));
		// Hovering a cell picks it, a click takes it: saved calls, as a prefab's are, so each copy calls its own.
		CallOnHover pointer = rt.gameObject.AddComponent<CallOnHover>();
		pointer.onHover = new UnityEvent();
		// "Select" and "Click" are plain strings, so renaming those methods on AbilityGridEntry is
		// not caught at compile time.
		pointer.onHover.AddPersistentListener(entry, "Select");
		pointer.onClick = new UnityEvent();
		pointer.onClick.AddPersistentListener(entry, "Click");
		return entry;
	}

	/// <summary>
	/// Returns count new sprites from GameAssets.NewSprite; a count of 0 gives an empty array.
	/// </summary>
	static Sprite[] Sprites(int count)
	{
		Sprite[] sprites = new Sprite[count];
		for (int i = 0; i < count; i++)
		{
			sprites[i] = GameAssets.NewSprite();
		}
		return sprites;
	}
}
