// Stand-in for the Input System's PlayerInputManager: a button pressed on a device no player holds joins a copy of playerPrefab paired with it; OnPlayerJoined / OnPlayerLeft are sent by name to the manager's GameObject.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
	public class PlayerInputManager : MonoBehaviour
	{
		public static PlayerInputManager instance { get; private set; }

		public GameObject playerPrefab;

		public PlayerInput JoinPlayer(int playerIndex = -1, int splitScreenIndex = -1, string controlScheme = null, InputDevice pairWithDevice = null)
		{
			bool keyboardAndMouse = pairWithDevice is Keyboard || pairWithDevice is Mouse;
			PlayerInput.s_PendingScheme = controlScheme ?? (keyboardAndMouse ? "KeyboardAndMouse" : "GamePad");
			PlayerInput.s_PendingDevices = keyboardAndMouse ? new InputDevice[] { Keyboard.current, Mouse.current } : new[] { pairWithDevice };
			GameObject player;
			try
			{
				player = Instantiate(playerPrefab);
			}
			finally
			{
				PlayerInput.s_PendingScheme = null;
				PlayerInput.s_PendingDevices = null;
			}
			PlayerInput playerInput = player.GetComponent<PlayerInput>();
			playerInput.m_JoinedThrough = this;
			PlayerInput.Send(gameObject, "OnPlayerJoined", playerInput);
			return playerInput;
		}

		internal void OnPlayerLeft(PlayerInput playerInput)
		{
			if (this != null)
				PlayerInput.Send(gameObject, "OnPlayerLeft", playerInput);
		}

		void OnEnable()
		{
			instance = this;
		}

		void OnDisable()
		{
			if (instance == this)
				instance = null;
		}

		internal static void JoinFromInput()
		{
			if (instance == null || instance.playerPrefab == null)
				return;
			foreach (InputDevice device in InputSystem.s_Devices.ToArray())
			{
				if (PlayerInput.IsPaired(device))
					continue;
				foreach (InputControl control in device.allControls)
				{
					if (control is ButtonControl button && !button.synthetic && button.wasPressedThisFrame)
					{
						instance.JoinPlayer(pairWithDevice: device);
						break;
					}
				}
			}
		}
	}
}
