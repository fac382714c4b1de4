/*
 * Changes a spell's scale by adding a difference to it.
 */
using BoplFixedMath;

public interface ISpell
{
	void AddScale(Fix scaleDiff);
}
