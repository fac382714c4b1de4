/*
 * Fades a lingering beam sprite from orange to red over the length of anim. It drives the shader
 * noise from the same curve and destroys the object at the end. SetColors runs Update once so the
 * new colours show at once.
 */
using System;
using UnityEngine;

public class beamAfterEffect : MonoBehaviour
{
	private void Awake()
	{
		this.spriteRen = base.GetComponent<SpriteRenderer>();
	}

	public void SetColors(Color orange, Color red)
	{
		this.red = red;
		this.orange = orange;
		this.Update();
	}

	private void Update()
	{
		float value = this.anim.Evaluate(this.timePassed);
		this.spriteRen.material.SetFloat("_NoiseFreq", value);
		// Time advances by the player time scale, so the fade slows or stops with it.
		this.timePassed += (float)GameTime.PlayerTimeScale * Time.deltaTime;
		// Fraction of the curve's length: 0.3 s of 0.6 s gives 0.5, halfway between orange and
		// red.
		float t = this.timePassed / Tools.Duration(this.anim);
		this.spriteRen.color = Color.Lerp(this.orange, this.red, t);
		if (t >= 1f)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public AnimationCurve anim;

	[NonSerialized]
	public SpriteRenderer spriteRen;

	private float timePassed;

	private Color red;

	private Color orange;
}
