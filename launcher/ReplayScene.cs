/// <summary>
/// Builds "Replay": the Host that plays back the replay file named on the command line.
/// </summary>
public static class ReplayScene
{
	public static void Build()
	{
		MainMenuScene.NewHost().PlayReplayInEditor = true;
	}
}
