using UnityEngine;

/// <summary>
/// Builds "Tutorial", the practice level with dummy players (skeleton: the tutorial work fills it).
/// </summary>
public static class TutorialScene
{
	public static void Build()
	{
		Ui.Node("Canvas", null, 0, 0, 1920, 1080);
	}
}
