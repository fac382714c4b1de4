/*
 * Something placed along a platform with a surface offset, which it can re-place on its parent.
 */
using BoplFixedMath;

public interface IPlatformAttachable
{
	Fix LocalPlatformPosition { get; }
	Fix SurfaceOffset { get; }
	void RepositionOnParent();
}
