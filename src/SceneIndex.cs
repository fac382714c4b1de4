/// <summary>
/// Build indices of scenes; the levels start at Game.
/// </summary>
public enum SceneIndex
{
	Game = 6
}
