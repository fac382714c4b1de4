/// <summary>
/// Movement and action states, from idle and running to punching and blocking.
/// </summary>
public enum MachoState
{
	idle,
	transforming,
	run,
	runLand,
	turn,
	air,
	landIdle,
	punch,
	blocking
}
