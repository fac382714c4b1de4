/*
 * Shows a disconnect notice when the scene starts if Host recorded one, then clears that record so
 * it is shown only once. It also shows any message queued through the static SetMainMenuLogMessage
 * on the next Update, then clears the queue.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ErrorHandlingTextDisconnect : MonoBehaviour
{
	private TextMeshProUGUI text;

	private bool setText;

	/// <summary>
	/// Static, so a message can be queued before any instance exists. The first instance to run
	/// Update takes it.
	/// </summary>
	private static string message;

	private void Awake()
	{
		text = GetComponent<TextMeshProUGUI>();
		setText = true;
	}

	private void Start()
	{
		if (!setText)
		{
			return;
		}
		// A value of -1 means no disconnect was recorded.
		if (Host.disconnectedPlayerId != -1)
		{
			text.enabled = true;
			text.UpdateFontAsset();
			// When Hide is zero the player's name is shown; otherwise only the player id is shown.
			if (Settings.Get().Hide == 0)
			{
				text.SetText("game stopped: " + Host.disconnectedPlayerName + " was disconnected");
			}
			else
			{
				text.SetText("game stopped: player " + Host.disconnectedPlayerId + " was disconnected");
			}
		}
		else
		{
			text.enabled = false;
		}
		Host.disconnectedPlayerId = -1;
		Host.disconnectedPlayerName = null;
	}

	public static void SetMainMenuLogMessage(string msg)
	{
		message = msg;
	}

	private void Update()
	{
		if (message != null)
		{
			text.enabled = true;
			text.UpdateFontAsset();
			text.SetText(message);
			message = null;
		}
	}
}
