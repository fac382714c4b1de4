using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Makes the canvas pieces the scenes are built from: rect nodes, images and texts with blank art, and what the pointer
/// on a node calls.
/// </summary>
public static class Ui
{
	public static RectTransform Node(string name, Transform parent, float x = 0, float y = 0, float width = 100, float height = 100)
	{
		RectTransform rt = MatchPrefabs.Object(name, parent, "UI").AddComponent<RectTransform>();
		rt.sizeDelta = new Vector2(width, height);
		rt.anchoredPosition = new Vector2(x, y);
		return rt;
	}

	public static Image Image(string name, Transform parent, Sprite sprite = null, float x = 0, float y = 0)
	{
		Image image = Node(name, parent, x, y).gameObject.AddComponent<Image>();
		image.sprite = sprite ?? GameAssets.BlankSprite;
		return image;
	}

	// A label; a localized one shows its text as a key of the localisation table.
	public static TextMeshProUGUI Text(string name, Transform parent, string text, bool localized = false, float x = 0, float y = 0)
	{
		RectTransform rt = Node(name, parent, x, y, 300, 60);
		TextMeshProUGUI label = rt.gameObject.AddComponent<TextMeshProUGUI>();
		label.text = text;
		label.font = GameAssets.LocalizationTable.enFontAsset;
		if (localized)
		{
			rt.gameObject.AddComponent<LocalizedText>();
		}
		return label;
	}

	// Slides the given transforms in and out (AnimateInOutUI on holder).
	public static AnimateInOutUI Slide(GameObject holder, params RectTransform[] transforms)
	{
		AnimateInOutUI slide = holder.AddComponent<AnimateInOutUI>();
		slide.animatedTransforms = transforms;
		return slide;
	}

	// The pointer on a node (CallOnHover): hovering, a click and leaving call the given actions; a null one does nothing.
	public static void Pointer(Component node, UnityAction hover, UnityAction click, UnityAction exit = null)
	{
		CallOnHover pointer = node.gameObject.AddComponent<CallOnHover>();
		pointer.onHover = Event(hover);
		pointer.onClick = Event(click);
		pointer.onExitHover = Event(exit);
	}

	static UnityEvent Event(UnityAction action)
	{
		UnityEvent e = new UnityEvent();
		if (action != null)
		{
			e.AddListener(action);
		}
		return e;
	}

	// A short bump from 1 up and back, for hover and pick animations.
	public static AnimationCurve Bump()
	{
		return new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.1f, 1.15f), new Keyframe(0.2f, 1));
	}
}
