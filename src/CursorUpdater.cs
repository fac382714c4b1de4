/*
 * Recolours the mouse cursor to match the player who uses keyboard and mouse, or hides it
 * entirely. At Start it searches the scene's PlayerInput objects for the first one on the
 * "KeyboardAndMouse" scheme. It then looks up the player that claimed that input and tints the
 * cursor with that player's material shadow colour. Other code can reach the instance through the
 * static selfRef to call SetCursor directly.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;


public class CursorUpdater : MonoBehaviour
{
    public Texture2D originalTexture;
    public Texture2D CursorBufferTexture;

    public bool alwaysHideCursorInstead;

    public Color defaultCursorColor;

    /// <summary>
    /// Set in Awake, so it points at the most recently awoken instance.
    /// </summary>
    public static CursorUpdater selfRef;

    void Awake()
    {
        selfRef = this;
    }

    void Start()
    {
        initialize();
    }

    private void initialize()
    {

        if (alwaysHideCursorInstead)
        {
            Cursor.SetCursor(null, Vector2.one/2, CursorMode.Auto);
            Cursor.visible = false;
            return;
        }

        //Default Cursor
        if (!Cursor.visible)
        {
            Cursor.visible = true;
        }

        //Update colors, if Keyboard based
        //Get All Player Inputs:
        PlayerInput[] playerInputs = FindObjectsOfType<PlayerInput>();

        // With no PlayerInput in the scene, the cursor uses defaultCursorColor.
        if (playerInputs.Length == 0) 
        {
            SetCursor(defaultCursorColor);
            return; 
        }

        //Find first keyboard or mouse based:
        for (int i = 0; i < playerInputs.Length; i++)
        {
            // Only the first keyboard-and-mouse input is used. If none match, or the claimed
            // player isn't found, the cursor texture is left unchanged.
            if (string.Equals(playerInputs[i].currentControlScheme, "KeyboardAndMouse"))
            {
                //Set Cursor that player object color
                int playerId = playerInputs[i].GetComponent<InputUpdater>().GetClaimerId();
                Player player = PlayerHandler.Get().GetPlayer(playerId);
                if (player != null)
                {
                    Color shadowColor = player.Color.GetColor("_ShadowColor");
                    SetCursor(shadowColor);
                }               
                return;
            }
        }
    }

    private Texture2D tempTexture;
    private Texture texNative;


    public void SetCursor(Color CursorColor)
    {
        // Reverts to the system cursor before the buffer texture is rewritten.
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        Color[] values = originalTexture.GetPixels(0, 0, originalTexture.width, originalTexture.height);
        float alphaValue;
        for (int i = 0; i < values.Length; i++)
        {
            alphaValue = values[i].a;
            // The source pixel's green channel blends from black to the target colour, and its
            // alpha is kept. For example, green 0.5 with a pure red target gives (0.5, 0, 0).
            values[i] = Color.Lerp(Color.black, CursorColor, values[i].g);
            values[i].a = alphaValue;
        }

        //Set Cursor
        CursorBufferTexture.SetPixels(0, 0, originalTexture.width, originalTexture.height, values);
        // Apply uploads the edited pixels to the GPU; without it the cursor would show stale data.
        // The buffer must be at least as large as the original texture.
        CursorBufferTexture.Apply(false, false);
        Cursor.SetCursor(CursorBufferTexture, Vector2.zero, CursorMode.Auto);
    }
}
