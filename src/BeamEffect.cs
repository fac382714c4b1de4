/*
 * Drives a beam's look from a length and colour set by other code. Each LateUpdate stretches five
 * sprite layers to beamLength, feeds each material its x scale and an aura value scaled by
 * auraMultiplier, and wobbles the white and yellow heights along the whiteScale curve. Two flare
 * particle systems are sized from the object's vertical scale and run only on long beams.
 * SetColors tints every layer and both flares, and calls Init when the orange colour changes. Init
 * clears the flares and restarts the frame count that holds back flare updates.
 */
using UnityEngine;

public class BeamEffect : MonoBehaviour
{
	private void Awake()
	{
	}

	public Color redCol
	{
		get
		{
			return this.red.color;
		}
	}

	public Color orangeCol
	{
		get
		{
			return this.orange.color;
		}
	}

	public void Init()
	{
		// Resetting the count means the next two LateUpdate calls neither resize nor start the
		// flares.
		this.framesAlive = 0;
		this.particleFlareBOT.Stop();
		this.particleFlareTOP.Stop();
		this.particleFlareBOT.Clear();
		this.particleFlareTOP.Clear();
	}

	public void SetColors(DetPhysics.BeamColors colors)
	{
		// Only a change of orange resets the flares, so setting the same colours every frame
		// leaves running particles alone.
		if (this.orange.color != colors.orange)
		{
			this.Init();
		}
		this.white.color = colors.white;
		this.orange.color = colors.orange;
		this.yellow.color = colors.yellow;
		this.red.color = colors.red;
		this.additiveGlow.color = colors.red;
		ParticleSystem.MainModule topFlareMain = this.particleFlareTOP.main;
		topFlareMain.startColor = colors.orange;
		ParticleSystem.MainModule botFlareMain = this.particleFlareBOT.main;
		botFlareMain.startColor = colors.orange;
	}

	private void LateUpdate()
	{
		float curveValue = this.whiteScale.Evaluate(Time.timeSinceLevelLoad);
		// Adding this frame's curve value and removing last frame's keeps the height at base plus
		// the current value instead of piling up: base 1, previous 0.2, curve 0.5 gives 1.2 + 0.5
		// - 0.2 = 1.5.
		float whiteHeight = this.white.transform.localScale.y + curveValue - this.prevOffset;
		float yellowHeight = this.yellow.transform.localScale.y + curveValue - this.prevOffset;
		this.prevOffset = curveValue;
		this.white.transform.localScale = new Vector3(this.beamLength, whiteHeight);
		this.yellow.transform.localScale = new Vector3(this.beamLength, yellowHeight);
		// The orange layer is drawn 2.8 units longer than the other layers.
		this.orange.transform.localScale = new Vector3(this.beamLength + 2.8f, this.orange.transform.localScale.y);
		this.red.transform.localScale = new Vector3(this.beamLength, this.red.transform.localScale.y);
		// White's x scale was just set to beamLength, so the glow matches that length.
		this.additiveGlow.transform.localScale = new Vector3(this.white.transform.localScale.x, this.additiveGlow.transform.localScale.y, 1f);
		this.white.material.SetFloat("_Scale", this.white.transform.localScale.x);
		this.orange.material.SetFloat("_Scale", this.orange.transform.localScale.x);
		this.yellow.material.SetFloat("_Scale", this.yellow.transform.localScale.x);
		this.red.material.SetFloat("_Scale", this.red.transform.localScale.x);
		this.additiveGlow.material.SetFloat("_Scale", this.additiveGlow.transform.localScale.x);
		// Below 1 the aura of white, orange and yellow is switched off entirely, while red's noise
		// and the glow still follow the multiplier.
		if (this.auraMultiplier >= 1f)
		{
			this.white.material.SetFloat("_Aura", this.whiteAura.Evaluate(Time.timeSinceLevelLoad) * this.auraMultiplier);
			this.orange.material.SetFloat("_Aura", this.orangeBaseAura * this.auraMultiplier);
			this.yellow.material.SetFloat("_Aura", this.yellowBaseAura * this.auraMultiplier);
		}
		else
		{
			this.white.material.SetFloat("_Aura", 0f);
			this.orange.material.SetFloat("_Aura", 0f);
			this.yellow.material.SetFloat("_Aura", 0f);
		}
		this.red.material.SetFloat("_NoiseFreq", this.auraMultiplier);
		this.additiveGlow.material.SetFloat("_Aura", this.additiveBaseAura * this.auraMultiplier);
		// framesAlive > 1 skips the first two frames after Init.
		if (this.framesAlive > 1)
		{
			ParticleSystem.MainModule botFlareMain = this.particleFlareBOT.main;
			// The beam's width is its local y scale, so each flare is four widths across.
			float botBeamWidth = base.transform.localScale.y;
			botFlareMain.startSizeX = 4f * botBeamWidth;
			botFlareMain.startSizeY = 4f * botBeamWidth;
			ParticleSystem.MainModule topFlareMain = this.particleFlareTOP.main;
			float topBeamWidth = base.transform.localScale.y;
			topFlareMain.startSizeX = 4f * topBeamWidth;
			topFlareMain.startSizeY = 4f * topBeamWidth;
			// The isPlaying checks mean Play or Stop is only called when the beam crosses 8 units,
			// not every frame.
			if (this.beamLength < 8f && this.particleFlareTOP.isPlaying)
			{
				this.particleFlareTOP.Stop();
			}
			if (this.beamLength >= 8f && !this.particleFlareTOP.isPlaying)
			{
				this.particleFlareTOP.Play();
			}
			if (this.beamLength < 8f && this.particleFlareBOT.isPlaying)
			{
				this.particleFlareBOT.Stop();
			}
			if (this.beamLength >= 8f && !this.particleFlareBOT.isPlaying)
			{
				this.particleFlareBOT.Play();
			}
		}
		// Beams of 2 units or less show no glow.
		this.additiveGlow.enabled = (this.beamLength > 2f);
		this.framesAlive++;
	}

	public SpriteRenderer white;

	public SpriteRenderer yellow;

	public SpriteRenderer orange;

	public SpriteRenderer red;

	public SpriteRenderer additiveGlow;

	public AnimationCurve whiteScale;

	public AnimationCurve whiteAura;

	public ParticleSystem particleFlareTOP;

	public ParticleSystem particleFlareBOT;

	/// <summary>
	/// Set from outside each time the beam is placed.
	/// </summary>
	public float beamLength;

	/// <summary>
	/// Curve value applied on the previous frame, taken back out on the next.
	/// </summary>
	private float prevOffset;

	public float particleRadiusScaling;

	public float particleRadiusOffset;

	public float whiteBaseAura;

	public float orangeBaseAura;

	public float yellowBaseAura;

	public float redBaseAura;

	public float additiveBaseAura;

	public float auraMultiplier = 1f;

	private int framesAlive;
}
