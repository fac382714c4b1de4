/*
 * Holds the image and button of one lobby panel square.
 */
using UnityEngine;
using UnityEngine.UI;

public class SteamFrameButton : MonoBehaviour
{
	public Image image;
	public Button button;

	[SerializeField] AnimationCurve AnimateIn;
}
