using UnityEngine;

/// <summary>
/// Builds "ChSelect_online", the online lobby and select screen (skeleton: the online work fills it).
/// </summary>
public static class OnlineSelectScene
{
	public static void Build()
	{
		Ui.Node("Canvas", null, 0, 0, 1920, 1080);
	}
}
