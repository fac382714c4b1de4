/// <summary>
/// The phases of MeteorSmash.
/// </summary>
public enum State
{
	Anticipation,
	Jump,
	Vibrate,
	Dash
}
