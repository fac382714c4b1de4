/// <summary>
/// An empty enum: it names no values and defaults to zero.
/// </summary>
public enum GameModeSelection
{
}
