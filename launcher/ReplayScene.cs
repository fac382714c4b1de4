using TMPro;
using UnityEngine;

/// <summary>
/// Builds "Replay": the Host that plays back the replay file named on the command line.
/// </summary>
public static class ReplayScene
{
	public static void Build()
	{
		Host host = new GameObject("Host").AddComponent<Host>();
		host.PlayReplayInEditor = true;
		Serialized.Set(host, "playerColors", GameAssets.PlayerColors);
		host.DebugTextRenderer = new GameObject("HostDebugText").AddComponent<TextMeshPro>();
	}
}
