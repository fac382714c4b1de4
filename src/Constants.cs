/*
 * Shared game constants plus per-player input names. Each input kind has a base name and a
 * four-entry table of that name followed by player numbers 1 to 4. GetButton maps a Button and a
 * 1-based player id to the matching entry.
 */
using BoplFixedMath;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Constants
{
	public static Fix GROUNDALIGNMENTDEADZONE = (Fix)0.2f;
	public static Fix DEADZONE = (Fix)0.4f;
	public static int MAX_PLAYERS = 4;
	public static int ENVIRONMENTAL_PLAYER_ID = 1000;
	public static Fix MIN_TURNSPEED = (Fix)0.02f;
	public static Fix WATER_HEIGHT = (Fix)(-11.22f);
	public static LevelType leveltype;
	/// <summary>
	/// Reads leveltype on every access, so it follows whatever level type was last set.
	/// </summary>
	public static bool isSpaceLevel => leveltype == LevelType.space;
	public static int ColorSelectorSceneIndex(GameModeSelection selection)
	{
		// Returns 5 for every selection; the argument is not read.
		return 5;

	}
	public static Fix timeUntilPlatformsReturnToOriginalSize = (Fix)10;
	public static string version;
	public const int FirstLevelSceneIndex = 6;
	public const int maxBeams = 64;
	public static int MaxClones = 16;

	public static int effectLayer = 12;
	public static int itemLayer = 10;

	private static string horiz = "Horizontal";
	/// <summary>
	/// Built once at static initialization; for example, horiz + 1.ToString() yields "Horizontal1".
	/// </summary>
	private static string[] horizL = { horiz+1.ToString(), horiz+2.ToString(),horiz+3.ToString(), horiz+4.ToString() };

	private static string vert = "Vertical";
	private static string[] vertL = { vert+1.ToString(), vert+2.ToString(), vert+3.ToString(), vert+4.ToString() };

	private static string ab1 = "FirstAbility";
	private static string[] ab1L = { ab1+1.ToString(),ab1+2.ToString(), ab1+3.ToString(), ab1+4.ToString() };

	private static string ab2 = "SecondAbility";
	private static string[] ab2L = { ab2+1.ToString(), ab2+2.ToString(), ab2+3.ToString(), ab2+4.ToString() };

	private static string ab3 = "ThirdAbility";
	private static string[] ab3L = { ab3+1.ToString(), ab3+2.ToString(), ab3+3.ToString(), ab3+4.ToString() };

	private static string jump = "jump";
	private static string[] jumpL = { jump+1.ToString(), jump+2.ToString(), jump+3.ToString(), jump+4.ToString() };

	private static string start = "Start";
	private static string[] startL = { start+1.ToString(), start+2.ToString(), start+3.ToString(), start+4.ToString() };

	private static string select = "Select";
	private static string[] selectL = { select+1.ToString(), select+2.ToString(), select+3.ToString(), select+4.ToString() };

	public enum Button
	{
		jump,
		ab1,
		ab2,
		ab3,
		start,
		select,
	}

	/// <summary>
	/// id must be 1 to 4 because it indexes the table at id-1. GetButton(Button.ab2, 3) returns
	/// "SecondAbility3", while id 0 or 5 throws IndexOutOfRangeException.
	/// </summary>
	public static string GetButton(Button b, int id)
	{
		switch(b)
		{
			case Button.jump:
				return jumpL[id-1];
			case Button.ab1:
				return ab1L[id-1];
			case Button.ab2:
				return ab2L[id-1];
			case Button.ab3:
				return ab3L[id-1];
			case Button.start:
				return startL[id-1];
			case Button.select:
				return selectL[id-1];
			default:
				// Reached only for values outside the six named buttons, such as a cast integer.
				return null;
		}
	}
}
