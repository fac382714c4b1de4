/// <summary>
/// A menu entry with an Init step and a switchable input flag.
/// </summary>
public interface IMenuItem
{
	bool InputActive { get; set; }

	void Init();
}
