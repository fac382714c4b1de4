/*
 * Keeps four sprite animators for a beam impact on the same frame index and tints them from one
 * beam colour set.
 */
using UnityEngine;

public class BeamHitAnim : MonoBehaviour
{
	public void SetFrame(int age)
	{
		this.white.currentFrame = age;
		this.yellow.currentFrame = age;
		this.orange.currentFrame = age;
		this.red.currentFrame = age;
	}

	public void SetColors(DetPhysics.BeamColors colors)
	{
		this.white.spriteRen.color = colors.white;
		this.yellow.spriteRen.color = colors.yellow;
		this.orange.spriteRen.color = colors.orange;
		this.red.spriteRen.color = colors.red;
		// A dark white colour (r, g and b each below 0.5) is drawn in front with sorting order 10.
		// Any other white gets order 4.
		if ((double)colors.white.r < 0.5 && (double)colors.white.g < 0.5 && (double)colors.white.b < 0.5)
		{
			this.white.spriteRen.sortingOrder = 10;
			return;
		}
		this.white.spriteRen.sortingOrder = 4;
	}

	public SimpleSpriteAnimator white;

	public SimpleSpriteAnimator yellow;

	public SimpleSpriteAnimator orange;

	public SimpleSpriteAnimator red;
}
