/// <summary>
/// Four byte fields in order: three ability bytes, then meaninglesByte.
/// </summary>
public struct SimpleLobbyReady
{
	public byte ability1;
	public byte ability2;
	public byte ability3;
	public byte meaninglesByte;
}
