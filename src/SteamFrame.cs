/*
 * Drives a persistent lobby panel: a square for the local user, squares for connected Steam
 * players that have an avatar, and spinning placeholder circles while matchmaking. Awake keeps
 * only the first instance, storing it in a static reference that the static hide, show and
 * visibility helpers use. Every frame Update counts players with an avatar, tints squares with
 * each ready player's colour, turns kick buttons on for the lobby owner in menus, and rebuilds
 * square textures when that count changes. Avatars are Steam images converted to Unity textures,
 * and a Hide setting of 2 shows them black and hides the squares during play.
 */
using Steamworks;
using Steamworks.Ugc;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SteamFrame : MonoBehaviour
{
	public static bool IsInitialized = false;
	static SteamFrame selfRef;
	public Texture2D MyAvatar;
	Cache cache;
	public PlayerColors playerColors;
	public SteamManager steamState;
	public SteamFrameButton SelfSquare;
	RectTransform overlayRectTrans = null;
	RectTransform selfSquareRectTrans = null;
	bool leavingLobby = false;

	public List<SteamFrameButton> squares = new List<SteamFrameButton>();
    public Image[] lookingForPlayersCircles = new Image[3];
    int nrOfSquares = 0;
	bool isLobbyOwner;
	int[] currentSquareColors = new int[3] { -1, -1, -1 };
	int localSquareColor = -1;
	public int buttonSeparation = 73;
	public static Texture2D Convert(Steamworks.Data.Image image)
	{
		if (image.Width == 0 || image.Width == 0)
		{
			Debug.LogError("tried creating a texture of size 0x0 in SteamFrame");
			return Texture2D.blackTexture;
        }

		// RGBA32 without mipmaps, one texel per Steam pixel.
		var tex = new Texture2D((int)image.Width, (int)image.Height, TextureFormat.RGBA32, false);
		tex.filterMode = FilterMode.Bilinear;

		for (int x = 0; x < image.Width; x++)
			for (int y = 0; y < image.Height; y++)
			{
				var p = image.GetPixel(x, y);
				// Row y is written to Height-1-y because Unity texture rows count from the bottom,
				// and the 0–255 channels are scaled into 0–1.
				tex.SetPixel(x, (int)image.Height-1-y, new UnityEngine.Color(p.r, p.g, p.b, p.a) / 255.0f);
			}

		// Apply uploads the SetPixel changes to the GPU; without it the texture shows nothing new.
		tex.Apply();

		return tex;
	}

    public static void SetHidden(bool hide)
    {
        if (!IsInitialized)
        {
            return;
        }
        selfRef.gameObject.SetActive(!hide);
    }


	private void Awake()
	{
        // A second panel created by a later scene destroys itself, so the first stays the single
        // instance behind selfRef.
        if (IsInitialized)
        {
            Destroy(gameObject);
            return;
        }
		for (int i = 0; i < squares.Count; i++)
		{
			// Every square starts with a white tint until a ready player's colour is applied.
			squares[i].image.materialForRendering.SetColor("_Blue", Color.white);
		}
		SelfSquare.image.materialForRendering.SetColor("_Blue",Color.white);
		// -1 means no colour applied yet, so the first ready colour always differs and is set.
		localSquareColor = -1;
		for (int i = 0; i < currentSquareColors.Length; i++)
		{
			currentSquareColors[i] = -1;
		}
		IsInitialized = true;
        selfRef = this;
        DontDestroyOnLoad(this);
		selfSquareRectTrans = SelfSquare.GetComponent<RectTransform>();
    }

	async public void LoadOwnAvatar()
	{
		if (!SteamClient.IsValid)
		{
			return;
		}
		// The method returns at this await; the texture is assigned once Steam answers, and
		// nothing changes if no avatar comes back.
		var img = await SteamFriends.GetMediumAvatarAsync(SteamClient.SteamId);
		if (img.HasValue)
		{
			MyAvatar = SteamFrame.Convert(img.Value);
			SelfSquare.image.material.SetTexture("_ProfileTexture", MyAvatar);
			// With Hide at 2 the avatar is still kept in MyAvatar but the square shows black.
			if(Settings.Get().Hide != 2)
			{
				SelfSquare.image.material.SetTexture("_ProfileTexture", MyAvatar);
			}
			else
			{
				SelfSquare.image.material.SetTexture("_ProfileTexture", Texture2D.blackTexture);

            }

        }
	}

	void Start()
	{
		LoadOwnAvatar();
	}

	public void ClickKickPlayer(int index)
	{
        // The button is disabled before the kick is requested, so the same square cannot be
        // clicked again meanwhile.
        squares[index].button.enabled = false;
		steamState.KickPlayer(index);
    }

	public void ClickLeave()
	{
		// leavingLobby blocks repeated leave calls; Update clears it when the player count
		// changes.
		if (!leavingLobby)
		{
			GameSessionHandler.LeaveGame(false, true);
			leavingLobby = true;
        }
	}

	public void ClickOpenOverlay()
	{
		SteamFriends.OpenOverlay("friends");
	}

    /// <summary>
    /// playerCount is the number of players with avatars, and squares are matched to
    /// connectedPlayers by position.
    /// </summary>
    public void UpdateSquareColors(int playerCount)
	{
		for (int i = 0; i < squares.Count; i++)
		{
			if (i < playerCount)
			{
				int color = steamState.connectedPlayers[i].lobby_color;
				// Recolours only when the stored colour differs, so each change sets the material
				// once, and only for a ready player with an avatar.
				if (steamState.connectedPlayers[i].hasAvatar == true && currentSquareColors[i] != color
					&& steamState.connectedPlayers[i].lobby_isReady)
				{
					squares[i].image.materialForRendering.SetColor("_Blue", playerColors[steamState.connectedPlayers[i].lobby_color].playerMaterial.GetColor("_ShadowColor"));
					currentSquareColors[i] = color;
				}
			}
		}
		// The local square takes the character-select colour once the local player is ready.
		if (localSquareColor != CharacterSelectHandler_online.localPlayerInit.color &&
			CharacterSelectHandler_online.IsLocalPlayerReady())
		{
			localSquareColor = CharacterSelectHandler_online.localPlayerInit.color;
			Color col = playerColors[localSquareColor].playerMaterial.GetColor("_ShadowColor");
			SelfSquare.image.materialForRendering.SetColor("_Blue", col);
		}
	}

	/// <summary>
	/// Does nothing before Awake has set selfRef; squares are indexed by connectedPlayers, so there
	/// must be no more players than squares.
	/// </summary>
	public static void HideAllAvatars()
	{
        if (selfRef != null)
        {
			selfRef.SelfSquare.image.material.SetTexture("_ProfileTexture", Texture2D.blackTexture);
            for (int i = 0; i < SteamManager.instance.connectedPlayers.Count; i++)
            {
                selfRef.squares[i].image.material.SetTexture("_ProfileTexture", Texture2D.blackTexture);
            }
        }
    }
	public static void ShowAllAvatars()
	{
		if (selfRef != null)
		{
			selfRef.SelfSquare.image.material.SetTexture("_ProfileTexture", selfRef.MyAvatar);
			for (int i = 0; i < SteamManager.instance.connectedPlayers.Count; i++)
			{
				// Players without an avatar keep whatever texture their square already has.
				if (SteamManager.instance.connectedPlayers[i].hasAvatar)
				{
                    selfRef.squares[i].image.material.SetTexture("_ProfileTexture", SteamManager.instance.connectedPlayers[i].avatar);
                }
			}
		}
	}

	void Update()
	{
		// Without a valid Steam client the panel is not updated at all.
		if (!SteamClient.IsValid)
        {
            return;
        }
		int nrOfValidSquares = 0;

        for (int i = 0; i < steamState.connectedPlayers.Count; i++)
		{
			if (steamState.connectedPlayers[i].hasAvatar)
			{
				nrOfValidSquares++;
			}
		}

		// The self square is clickable only with at least one avatar player and only in menus or
		// while searching.
		SelfSquare.button.enabled = nrOfValidSquares > 0 && (GameSession.inMenus || SteamManager.currentlyLookingForPlayers);

		UpdateSquareColors(nrOfValidSquares);

		isLobbyOwner = steamState.currentLobby.IsOwnedBy(SteamClient.SteamId);
		// Kick buttons are set every frame: all on for the owner in menus, all off otherwise.
		if (isLobbyOwner && GameSession.inMenus)
		{
			for (int i = 0; i < squares.Count; i++)
			{
				squares[i].button.enabled = true;
			}
		}
		else
		{
            for (int i = 0; i < squares.Count; i++)
            {
                squares[i].button.enabled = false;
            }
        }
		// Squares are rebuilt only when the avatar count changes; going from 1 to 2 players
		// activates square 1 with that player's avatar.
		if (nrOfSquares != nrOfValidSquares)
		{
			//prepare for leaving lobby again.
			leavingLobby = false;
			nrOfSquares = nrOfValidSquares;
            for (int i = 0; i < squares.Count; i++)
            {
                if (i < nrOfValidSquares)
                {
					if (steamState.connectedPlayers[i].hasAvatar)
					{
						if (Settings.Get().Hide != 2)
						{
                            squares[i].image.material.SetTexture("_ProfileTexture", steamState.connectedPlayers[i].avatar);

                        }
                        else
						{
                            squares[i].image.material.SetTexture("_ProfileTexture", Texture2D.blackTexture);

                        }
                        squares[i].gameObject.SetActive(true);
						squares[i].button.enabled = isLobbyOwner;

                    }
					else
					{
                        squares[i].gameObject.SetActive(false);

                    }
                }
				else
				{
                    squares[i].gameObject.SetActive(false);

                }
            }
        }
		// During play with Hide at 2 every square image, including the self square, is hidden;
		// otherwise all are shown.
		if(!GameSession.inMenus && Settings.Get().Hide == 2)
		{
            for (int i = 0; i < squares.Count; i++)
            {
				squares[i].image.enabled = false;
            }
            SelfSquare.image.enabled = false;
        }
		else
		{
            for (int i = 0; i < squares.Count; i++)
            {
                squares[i].image.enabled = true;
            }
            SelfSquare.image.enabled = true;

        }

		// showing "looking for players" circles if there are currently no players in the square
		for (int i = 0; i < squares.Count; i++)
		{
            // A circle appears in place of each inactive square while searching and turns at 84
            // degrees per second.
            lookingForPlayersCircles[i].enabled = !squares[i].gameObject.activeSelf && SteamManager.currentlyLookingForPlayers;
            if (lookingForPlayersCircles[i].enabled && SteamManager.currentlyLookingForPlayers)
            {
				RectTransform rT = lookingForPlayersCircles[i].rectTransform;
				rT.localEulerAngles = rT.localEulerAngles + new Vector3(0, 0, 84f * Time.deltaTime);

            }
        }
    }
}
