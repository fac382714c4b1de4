/// <summary>
/// Phases of an attack: idle, entering, loading a clap, clapping.
/// </summary>
public enum MachoAttack
{
	idle,
	entering,
	loadingClap,
	clapping
}
