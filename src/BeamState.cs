public enum BeamState
{
	enter,
	loop,
	exit
}
