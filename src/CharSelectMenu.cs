/// <summary>
/// Stages of one character select box, from joining through final readiness.
/// </summary>
public enum CharSelectMenu
{
	join,
	select,
	abilityGrid,
	ready,
	trueReady
}
