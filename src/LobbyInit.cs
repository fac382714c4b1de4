/// <summary>
/// Two bytes: an ability count and one extra byte.
/// </summary>
public struct LobbyInit
{
	public byte nrOfAbilites;
	public byte extraByte;
}
