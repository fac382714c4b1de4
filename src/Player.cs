/*
 * Holds one player's match state, such as kills, deaths, wins, lives, abilities and invisibility,
 * and answers input queries through whichever of three InputProfile instances is active. Inputs
 * points at the local profile, at a profile filled from a network InputPacket, or at a profile
 * that is never written. Several slime controllers may try to move the player in one frame.
 * SetPosition keeps the one with the most abilities, and UpdatePlayer must run once per frame to
 * move that winner into last frame's slot and to tick the invisibility timer.
 */
using System;
using System.Collections.Generic;
using BoplFixedMath;
using Steamworks;
using UnityEngine;
using UnityEngine.InputSystem;

public class Player
{
	/// <summary>
	/// Winner of the position for the current frame. UpdatePlayer moves it into
	/// positionSetterLastFrame so that it wins ties next frame.
	/// </summary>
	private SlimeController positionSetterThisFrame;
	private SlimeController positionSetterLastFrame;

	public InputControl[] CustomKeyBinding;

	/// <summary>
	/// Active profile read by every non-RAW query; it is always localInputs, NetworkInput or
	/// NullInputs.
	/// </summary>
	private InputProfile Inputs;

	private InputProfile NetworkInput;

	/// <summary>
	/// Never written after construction, so every button reads false and joystick byte 0 maps to
	/// the zero vector.
	/// </summary>
	private InputProfile NullInputs;

	public Vec2 Position { get; set; }

	/// <summary>
	/// Accepts the position only from the frame's highest-priority live controller. The first call
	/// of a frame always wins, because comparing against a null holder gives 1. On a tie, the
	/// caller wins only if it also set the position last frame. For example, a 3-ability controller
	/// beats a 2-ability one in any call order, while between two 2-ability controllers the
	/// previous frame's setter keeps control.
	/// </summary>
	public void SetPosition(Vec2 pos, SlimeController controller)
	{
		if (controller == null || controller.IsDestroyed)
		{
			return;
		}
		int priorityDiff = comparePriority(controller, positionSetterThisFrame);
		if (priorityDiff <= 0 && priorityDiff != 0)
		{
			return;
		}
		bool wasSetterLastFrame = positionSetterLastFrame == controller;
		if (priorityDiff > 0 || wasSetterLastFrame)
		{
			positionSetterThisFrame = controller;
			Position = pos;
		}
	}

	/// <summary>
	/// Positive when a outranks b. An invalid a gives -1, and an invalid b with a valid a gives 1.
	/// Otherwise the result is the difference in ability counts, so 3 and 1 abilities give 2.
	/// </summary>
	private int comparePriority(SlimeController a, SlimeController b)
	{
		bool aIsValid = a != null && !a.IsDestroyed;
		bool bIsValid = b != null && !b.IsDestroyed;
		if (!aIsValid)
		{
			return -1;
		}
		if (!bIsValid && aIsValid)
		{
			return 1;
		}
		int aCount = a.abilities.Count;
		int bCount = b.abilities.Count;
		return aCount - bCount;
	}

	private Fix scale = Fix.One;

	public Fix Scale
	{
		get
		{
			return scale;
		}
		set
		{
			// A value of 5 is stored as 3, and 0.1 is stored as 0.3.
			scale = Fix.Clamp(value, 0.3, 3L);
		}
	}

	public int Id { get; set; }

	public Material Color { get; set; }

	public List<GameObject> Abilities { get; set; }

	public List<Sprite> AbilityIcons { get; set; }

	public int Team { get; set; }

	public List<GameObject> CurrentAbilities { get; set; }

	public int KillsAtStartOfRound { get; set; }

	public int Kills { get; set; }

	public int Deaths { get; set; }

	public int GamesWon { get; private set; }

	public bool IsMostRecentWinner { get; set; }

	public bool IsAlive
	{
		get
		{
			// Stays true while the player or any clone is alive; each Kill call removes one from
			// the count.
			return playersAndClonesStillAlive > 0;
		}
	}

	public int playersAndClonesStillAlive { get; set; }

	public bool WonThisRound { get; set; }

	public long TimestampWhenKilled { get; private set; }

	public CauseOfDeath CauseOfDeath { get; set; }

	public bool isProtectedFromTimeStop { get; set; }

	public ReviveStatus ExtraLife { get; set; }

	public Vec2 SpawnPosition { get; set; }

	public Revive ReviveInstance { get; set; }

	public int timesHitByBlinkgunThisRound { get; set; }

	public Vec2 CustomAimAbilityPosition { get; set; }

	public bool InSparkShot { get; set; }

	public bool InPlatformTransform { get; set; }

	public bool InMachoThrow { get; set; }

	public bool CanUseAbilities { get; set; } = true;

	public Vector2 mouseWorldPos { get; set; }

	public bool HasAbilitySelectOpenend { get; set; }

	public uint AbilitesThatShouldBeResetMask { get; set; }

	public SteamId steamId { get; set; }

	public Rumble RumbleState { get; set; }

	public bool isInvisible { get; set; }

	public Fix timeSpentInvisible { get; set; }

	public Fix timeSinceEnteredAbility { get; set; }

	/// <summary>
	/// While the player is invisible, both timers grow by the scaled frame time, and invisibility
	/// ends once more than 5 has accumulated. While visible, both timers are held at zero.
	/// </summary>
	public void UpdatePlayer(Fix deltaTime)
	{
		if (isInvisible)
		{
			timeSpentInvisible += GameTime.FixedDeltaTime(Id, deltaTime);
			timeSinceEnteredAbility += GameTime.FixedDeltaTime(Id, deltaTime);
			if (timeSpentInvisible > 5L)
			{
				isInvisible = false;
				timeSpentInvisible = Fix.Zero;
				timeSinceEnteredAbility = Fix.Zero;
			}
		}
		else
		{
			timeSpentInvisible = Fix.Zero;
			timeSinceEnteredAbility = Fix.Zero;
		}
		// Must run after all of the frame's SetPosition calls. It keeps the winner for
		// tie-breaking and clears the slot so that next frame's first caller wins.
		positionSetterLastFrame = positionSetterThisFrame;
		positionSetterThisFrame = null;
	}

	public List<RevivePositionIndicator> RespawnPositions { get; set; } = new List<RevivePositionIndicator>();

	public bool UsesKeyboardAndMouse { get; set; }

	public InputDevice inputDevice { get; set; }

	public bool ignoreAllInputs { get; set; }

	public event Action<int, CauseOfDeath> playerDied;

	public event Action<int> playerWon;

	public int playersEatenCountThisRound { get; set; }

	public void Rumble(Rumble rumble)
	{
		RumbleState = rumble;
	}

	public InputProfile GetLocalInputs()
	{
		return localInputs;
	}

	public bool IsLocalPlayer { get; set; } = true;


	public bool stillAliveThisRound { get; set; } = true;


	public Player(int id, int team)
	{
		Id = id;
		IsLocalPlayer = true;
		Abilities = new List<GameObject>();
		AbilityIcons = new List<Sprite>();
		// Starts at zero, so IsAlive is false until something sets the count.
		playersAndClonesStillAlive = 0;
		// Holds the largest long until Kill stores a real timestamp.
		TimestampWhenKilled = long.MaxValue;
		localInputs = new InputProfile();
		NetworkInput = new InputProfile();
		NullInputs = new InputProfile();
		Inputs = localInputs;
		Team = team;
		CanUseAbilities = true;
		WonThisRound = false;
		KillsAtStartOfRound = Kills;
		CauseOfDeath = CauseOfDeath.NotDeadYet;
		CurrentAbilities = new List<GameObject>();
	}

	public Player()
	{
		Id = 0;
		IsLocalPlayer = true;
		Abilities = new List<GameObject>();
		AbilityIcons = new List<Sprite>();
		playersAndClonesStillAlive = 0;
		TimestampWhenKilled = long.MaxValue;
		localInputs = new InputProfile();
		NetworkInput = new InputProfile();
		NullInputs = new InputProfile();
		Inputs = localInputs;
		Team = 0;
		CanUseAbilities = true;
		WonThisRound = false;
		KillsAtStartOfRound = Kills;
		CauseOfDeath = CauseOfDeath.NotDeadYet;
		CurrentAbilities = new List<GameObject>();
	}

	public InputProfile GetRawInputProfile()
	{
		return localInputs;
	}

	/// <summary>
	/// A keyboard-and-mouse player always passes. Otherwise this is true only if a connected
	/// gamepad has the same deviceId as inputDevice.
	/// </summary>
	public bool PlayerHasValidGamepad()
	{
		if (UsesKeyboardAndMouse)
		{
			return true;
		}
		foreach (Gamepad gamepad in Gamepad.all)
		{
			if (gamepad.deviceId == inputDevice.deviceId)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Removes one of the player's bodies or clones. Each call adds a death and, when PlayerHandler
	/// finds a killer, gives that player a kill and a small rumble. Only the call that takes the
	/// alive count from 1 to 0 ends the player's round. That call registers an achievement kill
	/// unless it was self-inflicted, records the timestamp and cause, and raises playerDied. Once
	/// the player has won the round, kills are ignored.
	/// </summary>
	public void Kill(int idOfKiller, long timestamp, CauseOfDeath causeOfDeath)
	{
		if (WonThisRound)
		{
			return;
		}
		this.Rumble(global::Rumble.Big);
		Player player = PlayerHandler.Get().GetPlayer(idOfKiller);
		if (playersAndClonesStillAlive == 1)
		{
			Deaths++;
			playersAndClonesStillAlive--;
			if (player != null)
			{
				player.Kills++;
				player.Rumble(global::Rumble.Small);
			}
			if (idOfKiller != Id)
			{
				AchievementHandler.RegisterKill(idOfKiller);
			}
			stillAliveThisRound = false;
			TimestampWhenKilled = timestamp;
			CauseOfDeath = causeOfDeath;
			this.playerDied?.Invoke(Id, causeOfDeath);
		}
		else
		{
			Deaths++;
			playersAndClonesStillAlive--;
			if (player != null)
			{
				player.Kills++;
				player.Rumble(global::Rumble.Small);
			}
		}
	}

	/// <summary>
	/// Marking WonThisRound makes later Kill calls return early.
	/// </summary>
	public void WinAGame()
	{
		GamesWon++;
		IsMostRecentWinner = true;
		WonThisRound = true;
		this.playerWon?.Invoke(Id);
	}

	public Fix HorizontalAxis()
	{
		return Inputs.InputVector.x;
	}

	public Fix VerticalAxis()
	{
		return Inputs.InputVector.y;
	}

	public Vec2 InputVector()
	{
		return Inputs.InputVector;
	}

	public Vec2 AimVector()
	{
		return Inputs.AimVector;
	}

	public bool HasMouse()
	{
		return Inputs.UsesMouse;
	}

	public bool StartButton_isDown()
	{
		return Inputs.startButton_IS_DOWN;
	}

	public bool SelectButton_isDown()
	{
		return Inputs.selectButton_IS_DOWN;
	}

	public bool JumpButton_isDown()
	{
		return Inputs.jumpButton_IS_DOWN;
	}

	public bool AbilityButton_1_IsDown()
	{
		return Inputs.firstAbilityButton_IS_DOWN;
	}

	public bool AbilityButton_2_IsDown()
	{
		return Inputs.secondAbilityButton_IS_DOWN;
	}

	public bool AbilityButton_3_IsDown()
	{
		return Inputs.thirdAbilityButton_IS_DOWN;
	}

	public bool StartButton_isDown_RAW()
	{
		return localInputs.startButton_IS_DOWN;
	}

	public bool SelectButton_isDown_RAW()
	{
		return localInputs.selectButton_IS_DOWN;
	}

	public bool JumpButton_isDown_RAW()
	{
		return localInputs.jumpButton_IS_DOWN;
	}

	public bool AbilityButton_1_IsDown_RAW()
	{
		return localInputs.firstAbilityButton_IS_DOWN;
	}

	public bool AbilityButton_2_IsDown_RAW()
	{
		return localInputs.secondAbilityButton_IS_DOWN;
	}

	public bool AbilityButton_3_IsDown_RAW()
	{
		return localInputs.thirdAbilityButton_IS_DOWN;
	}

	/// <summary>
	/// Maps 0, 1 and 2 to the three ability buttons of the active profile; any other index gives
	/// false.
	/// </summary>
	public bool AbilityButtonIsDown(int index012)
	{
		switch (index012)
		{
		default:
			if (index012 == 2)
			{
				return AbilityButton_3_IsDown();
			}
			break;
		case 0:
			return AbilityButton_1_IsDown();
		case 1:
			return AbilityButton_2_IsDown();
		}
		return false;
	}

	/// <summary>
	/// Call once per frame, because the jump edge depends on the state left by the previous call.
	/// </summary>
	public void UpdateFRAMEDependentInputs()
	{
		Inputs.UpdateFrameDependentInputs();
	}

	public void GetCurrentInputAsPacket()
	{
	}

	public bool jumpButton_PressedThisFrame()
	{
		return Inputs.jumpButton_DOWN_THIS_FRAME;
	}

	/// <summary>
	/// Writes a full local input sample and makes the local profile active again, which ends any
	/// network or null override. The call is ignored while player time scale is at or below zero
	/// and the game is not paused, unless the player is protected from time stop. The jump-pressed
	/// flag is copied straight from jumpDown instead of being edge-detected.
	/// </summary>
	public void ForceSetInputProfile(bool startDown, bool selectDown, bool jumpDown, bool firstDown, bool secondDown, bool thirdDown, byte joystickAngle, bool w, bool a, bool s, bool d)
	{
		if (!GameSessionHandler.GameIsPaused && GameTime.PlayerTimeScale <= 0L && !isProtectedFromTimeStop)
		{
			return;
		}
		localInputs.startButton_IS_DOWN = startDown;
		localInputs.selectButton_IS_DOWN = selectDown;
		localInputs.jumpButton_IS_DOWN = jumpDown;
		localInputs.jumpButton_DOWN_THIS_FRAME = jumpDown;
		localInputs.firstAbilityButton_IS_DOWN = firstDown;
		localInputs.secondAbilityButton_IS_DOWN = secondDown;
		localInputs.thirdAbilityButton_IS_DOWN = thirdDown;
		localInputs.joystickAngleByte = joystickAngle;
		localInputs.w_IS_DOWN = w;
		localInputs.a_IS_DOWN = a;
		localInputs.s_IS_DOWN = s;
		localInputs.d_IS_DOWN = d;
		localInputs.UsesMouse = UsesKeyboardAndMouse;
		Inputs = localInputs;
	}

	/// <summary>
	/// Copies a packet into the network profile and makes that profile active, except during a time
	/// stop for unprotected players. The jump edge is not copied, so UpdateFRAMEDependentInputs
	/// must derive it.
	/// </summary>
	public void OverrideInputWithNetworkInput(InputPacket current)
	{
		if (GameTime.IsTimeStopped() && !isProtectedFromTimeStop)
		{
			return;
		}
		NetworkInput.startButton_IS_DOWN = current.start;
		NetworkInput.selectButton_IS_DOWN = current.select;
		NetworkInput.jumpButton_IS_DOWN = current.jump;
		NetworkInput.firstAbilityButton_IS_DOWN = current.ab1;
		NetworkInput.secondAbilityButton_IS_DOWN = current.ab2;
		NetworkInput.thirdAbilityButton_IS_DOWN = current.ab3;
		NetworkInput.joystickAngleByte = current.joystickAngle;
		NetworkInput.w_IS_DOWN = current.w;
		NetworkInput.a_IS_DOWN = current.a;
		NetworkInput.s_IS_DOWN = current.s;
		NetworkInput.d_IS_DOWN = current.d;
		NetworkInput.UsesMouse = UsesKeyboardAndMouse;
		Inputs = NetworkInput;
	}

	/// <summary>
	/// Makes the all-false profile active until one of the two methods above switches back.
	/// </summary>
	public void OverrideInputWithNull()
	{
		Inputs = NullInputs;
	}

	private InputProfile localInputs;

	/// <summary>
	/// One input sample: button states, WASD keys, and a one-byte joystick direction that indexes a
	/// table of vectors shared by all profiles.
	/// </summary>
	public class InputProfile
	{
		public bool startButton_IS_DOWN;

		public bool selectButton_IS_DOWN;

		public bool jumpButton_IS_DOWN;

		public bool firstAbilityButton_IS_DOWN;

		public bool secondAbilityButton_IS_DOWN;

		public bool thirdAbilityButton_IS_DOWN;

		public bool jumpButton_DOWN_THIS_FRAME;

		public bool jumpButton_DOWN_LAST_FRAME;

		public bool w_IS_DOWN;

		public bool a_IS_DOWN;

		public bool s_IS_DOWN;

		public bool d_IS_DOWN;

		public byte joystickAngleByte;

		public bool UsesMouse;

		private static Vec2[] inputVectors;

		public InputProfile()
		{
			if (inputVectors == null)
			{
				GenerateInputVectorTable();
			}
		}

		/// <summary>
		/// Compares the buttons and jump edges. When this profile uses the mouse it also compares
		/// WASD; otherwise it compares the joystick byte instead. UsesMouse itself is not compared,
		/// and only this instance's flag picks the branch.
		/// </summary>
		public bool Equals_ignoringMousePos(InputProfile that)
		{
			if (that == null)
			{
				return false;
			}
			if (UsesMouse)
			{
				return startButton_IS_DOWN == that.startButton_IS_DOWN && selectButton_IS_DOWN == that.selectButton_IS_DOWN && jumpButton_IS_DOWN == that.jumpButton_IS_DOWN && firstAbilityButton_IS_DOWN == that.firstAbilityButton_IS_DOWN && secondAbilityButton_IS_DOWN == that.secondAbilityButton_IS_DOWN && thirdAbilityButton_IS_DOWN == that.thirdAbilityButton_IS_DOWN && jumpButton_DOWN_THIS_FRAME == that.jumpButton_DOWN_THIS_FRAME && jumpButton_DOWN_LAST_FRAME == that.jumpButton_DOWN_LAST_FRAME && w_IS_DOWN == that.w_IS_DOWN && a_IS_DOWN == that.a_IS_DOWN && s_IS_DOWN == that.s_IS_DOWN && d_IS_DOWN == that.d_IS_DOWN;
			}
			return startButton_IS_DOWN == that.startButton_IS_DOWN && selectButton_IS_DOWN == that.selectButton_IS_DOWN && jumpButton_IS_DOWN == that.jumpButton_IS_DOWN && firstAbilityButton_IS_DOWN == that.firstAbilityButton_IS_DOWN && secondAbilityButton_IS_DOWN == that.secondAbilityButton_IS_DOWN && thirdAbilityButton_IS_DOWN == that.thirdAbilityButton_IS_DOWN && jumpButton_DOWN_THIS_FRAME == that.jumpButton_DOWN_THIS_FRAME && jumpButton_DOWN_LAST_FRAME == that.jumpButton_DOWN_LAST_FRAME && joystickAngleByte == that.joystickAngleByte;
		}

		public void Clone(InputProfile buffer)
		{
			buffer.startButton_IS_DOWN = startButton_IS_DOWN;
			buffer.selectButton_IS_DOWN = selectButton_IS_DOWN;
			buffer.jumpButton_IS_DOWN = jumpButton_IS_DOWN;
			buffer.firstAbilityButton_IS_DOWN = firstAbilityButton_IS_DOWN;
			buffer.secondAbilityButton_IS_DOWN = secondAbilityButton_IS_DOWN;
			buffer.thirdAbilityButton_IS_DOWN = thirdAbilityButton_IS_DOWN;
			buffer.jumpButton_DOWN_THIS_FRAME = jumpButton_DOWN_THIS_FRAME;
			buffer.jumpButton_DOWN_LAST_FRAME = jumpButton_DOWN_LAST_FRAME;
			buffer.w_IS_DOWN = w_IS_DOWN;
			buffer.a_IS_DOWN = a_IS_DOWN;
			buffer.s_IS_DOWN = s_IS_DOWN;
			buffer.d_IS_DOWN = d_IS_DOWN;
			buffer.joystickAngleByte = joystickAngleByte;
			buffer.UsesMouse = UsesMouse;
		}

		/// <summary>
		/// With the mouse, each held WASD key adds a unit step, so opposite keys cancel and W+D
		/// gives (1,1) with a length of about 1.41. Without the mouse, the joystick byte is looked
		/// up in the table.
		/// </summary>
		public Vec2 InputVector
		{
			get
			{
				if (UsesMouse)
				{
					Vec2 wasdVector = Vec2.zero;
					if (w_IS_DOWN)
					{
						wasdVector.y += Fix.One;
					}
					if (s_IS_DOWN)
					{
						wasdVector.y -= Fix.One;
					}
					if (d_IS_DOWN)
					{
						wasdVector.x += Fix.One;
					}
					if (a_IS_DOWN)
					{
						wasdVector.x -= Fix.One;
					}
					if (wasdVector.x == 0L && wasdVector.y == 0L)
					{
						return Vec2.zero;
					}
					return wasdVector;
				}
				return inputVectors[(int)joystickAngleByte];
			}
		}

		/// <summary>
		/// Always read from the joystick byte, even for mouse users.
		/// </summary>
		public Vec2 AimVector
		{
			get
			{
				return inputVectors[(int)joystickAngleByte];
			}
		}

		public static Vec2 inputVectorFromByte(byte angle)
		{
			return inputVectors[angle];
		}

		/// <summary>
		/// Entry 0 is the zero vector, and entry i from 1 to 255 is the unit vector at angle
		/// 2π(i-1)/255. For example, entry 1 points along +x and entry 65 sits at about 1.58
		/// radians.
		/// </summary>
		private static void GenerateInputVectorTable()
		{
			inputVectors = new Vec2[256];
			inputVectors[0] = Vec2.zero;
			for (int i = 1; i < inputVectors.Length; i++)
			{
				int step = i - 1;
				Fix angle = Fix.PiTimes2 * ((Fix)step / 255f);
				inputVectors[i] = new Vec2(Fix.Cos(angle), Fix.Sin(angle));
			}
		}

		/// <summary>
		/// Inside the dead zone the result is 0. Otherwise the angle is scaled to 0 to 255,
		/// truncated, wrapped by %255 and raised by 1 into 1 to 255. For example, π/2 gives 63.75,
		/// which becomes 63 and is stored as 64, and entry 64 maps back to 2π·63/255.
		/// </summary>
		public static byte JoyStickAngleByteFromVector(Vec2 v)
		{
			if (Vec2.SqrMagnitude(v) < Constants.DEADZONE * Constants.DEADZONE)
			{
				return 0;
			}
			return (byte)((int)(Vec2.NormalizedVectorAngle(v) / Fix.PiTimes2 * 255L) % 255 + 1);
		}

		/// <summary>
		/// Clears every field except jumpButton_DOWN_LAST_FRAME, so the next edge check still sees
		/// the previous jump state.
		/// </summary>
		public void Reset()
		{
			joystickAngleByte = 0;
			startButton_IS_DOWN = false;
			selectButton_IS_DOWN = false;
			jumpButton_IS_DOWN = false;
			firstAbilityButton_IS_DOWN = false;
			secondAbilityButton_IS_DOWN = false;
			thirdAbilityButton_IS_DOWN = false;
			jumpButton_DOWN_THIS_FRAME = false;
			UsesMouse = false;
			w_IS_DOWN = false;
			a_IS_DOWN = false;
			s_IS_DOWN = false;
			d_IS_DOWN = false;
		}

		public bool GetButtonDown(Constants.Button button)
		{
			switch (button)
			{
			case Constants.Button.start:
				return startButton_IS_DOWN;
			case Constants.Button.select:
				return selectButton_IS_DOWN;
			case Constants.Button.jump:
				return jumpButton_IS_DOWN;
			case Constants.Button.ab1:
				return firstAbilityButton_IS_DOWN;
			case Constants.Button.ab2:
				return secondAbilityButton_IS_DOWN;
			case Constants.Button.ab3:
				return thirdAbilityButton_IS_DOWN;
			default:
				return false;
			}
		}

		/// <summary>
		/// Rising-edge detection. If jump is held across two calls, the first call gives true and
		/// the second gives false.
		/// </summary>
		internal void UpdateFrameDependentInputs()
		{
			jumpButton_DOWN_THIS_FRAME = !jumpButton_DOWN_LAST_FRAME && jumpButton_IS_DOWN;
			jumpButton_DOWN_LAST_FRAME = jumpButton_IS_DOWN;
		}
	}
}
