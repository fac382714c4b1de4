using UnityEngine;

/// <summary>
/// Builds "Replay": the Host that plays back the replay file named on the command line, and the replay checks that
/// run beside it (the compressed codec's round trip, the command-line check).
/// </summary>
public static class ReplayScene
{
	public static void Build()
	{
		MainMenuScene.NewHost().PlayReplayInEditor = true;
		new GameObject("TEST_CompressedReplay").AddComponent<TEST_CompressedReplay>();
		new GameObject("LoadReplayOnCommandLine").AddComponent<LoadReplayOnCommandLine>();
	}
}
