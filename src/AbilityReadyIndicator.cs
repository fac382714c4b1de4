/*
 * Drives a cooldown indicator sprite whose material receives progress, sprite centre and circle
 * colour. A primary sprite can be temporarily replaced by an override and later restored. Each
 * ResetAnimation plays a size and colour pulse from curves for 10 seconds before falling back to a
 * resting scale and white tint. Init must run before InstantlySyncTransform, because only Init
 * caches the FollowTransform.
 */
using UnityEngine;

public class AbilityReadyIndicator : MonoBehaviour
{
	public AnimationCurve ResetColorAnimation;
	public Color ResetColor;
	public AnimationCurve ResetSizeAnimation;

	public float extraScale = 0.2f;

	/// <summary>
	/// Starts high so Update begins in the resting branch; only ResetAnimation sets it back to zero
	/// to start a pulse.
	/// </summary>
	private float SecondsSinceReset = 10000;

	/// <summary>
	/// Holds the primary sprite while an override is showing, so CancelOverridenSprite can put it
	/// back.
	/// </summary>
	private Sprite overiddenSprite;
	private bool overidden = false;
	private SpriteRenderer spriteRen;

	private FollowTransform followTrans;

	public void SetCooldownProgress(float pDone)
	{
		if (spriteRen != null)
		{
			// Progress is clamped, so 1.3 is sent as 1 and -0.2 as 0.
			spriteRen.material.SetFloat("_PercentDone", Mathf.Clamp01(pDone));
		}
	}

	public void SetSprite(Sprite sprite, bool isPrimarySprite = true)
	{
		if (isPrimarySprite)
		{
			overiddenSprite = sprite;
		}

		// A primary sprite is always recorded but only shown when no override is active; a
		// non-primary sprite is shown directly.
		if (isPrimarySprite && !overidden)
		{
			spriteRen.sprite = sprite;
		}
		else if (!isPrimarySprite)
		{
			spriteRen.sprite = sprite;
		}

		// Dividing the rect centre by the texture size gives texture-space coordinates from 0 to
		// 1; a rect centred at (64, 32) in a 128x128 texture gives (0.5, 0.25).
		Vector2 center = sprite.textureRect.center;
		center.x /= sprite.texture.width;
		center.y /= sprite.texture.height;

		spriteRen.material.SetVector("_SpriteCenter", center);
	}

	public void UpdateOverriden(Sprite overrideSprite, bool shouldOverride)
	{
		// additional case
		if (shouldOverride && overidden
		&& spriteRen.sprite != overrideSprite)
		{
			OverrideSprite(overrideSprite);
		}
		else if (shouldOverride && !overidden)
		{
			OverrideSprite(overrideSprite);
		}
		else if (!shouldOverride && overidden)
		{
			CancelOverridenSprite();
		}
	}

	public void OverrideSprite(Sprite sprite)
	{
		// Only the first override restarts the pulse and saves the sprite showing at that moment
		// as the primary one to restore.
		if (!overidden)
		{
			ResetAnimation();
			overidden = true;
			overiddenSprite = spriteRen.sprite;
		}
		SetSprite(sprite, false);
	}

	public void CancelOverridenSprite()
	{
		overidden = false;
		if (overiddenSprite != null)
		{
			SetSprite(overiddenSprite, false);
		}
	}

	public void ResetAnimation()
	{
		SecondsSinceReset = 0f;
	}

	private void Awake()
	{
		if (spriteRen == null)
		{
			spriteRen = GetComponent<SpriteRenderer>();
		}
		// With the default extraScale of 0.2 the resting scale is 0.9.
		transform.localScale = new Vector3(0.7f + extraScale, 0.7f + extraScale, 1);
	}

	public void Init()
	{
		spriteRen = GetComponent<SpriteRenderer>();
		followTrans = GetComponent<FollowTransform>();
		followTrans.Init();

		if (spriteRen != null && spriteRen.sprite != null)
		{
			SetSprite(spriteRen.sprite);
		}
	}


	public void SetColor(Color c)
	{
		spriteRen.material.SetColor("_CircleColor", c);
	}

	public void Update()
	{

		Color c = spriteRen.color;
		// The curves are read only during the first 10 seconds after a reset; the alpha channel of
		// the current colour is kept in both branches.
		if (SecondsSinceReset < 10f)
		{
			float s = ResetSizeAnimation.Evaluate(SecondsSinceReset) + extraScale;
			transform.localScale = new Vector3(s, s, 1);
			Color baseColor = Color.Lerp(Color.white, ResetColor, ResetColorAnimation.Evaluate(SecondsSinceReset));

			c.r = baseColor.r;
			c.g = baseColor.g;
			c.b = baseColor.b;
			spriteRen.color = c;
		}
		else
		{
			transform.localScale = new Vector3(0.7f + extraScale, 0.7f + extraScale, 1);
			c.r = 1;
			c.g = 1;
			c.b = 1;
			spriteRen.color = c;
		}
		SecondsSinceReset += Time.deltaTime;
	}

	public void InstantlySyncTransform()
	{
		followTrans.AlignPositionInstantly();
	}

	public SpriteRenderer GetSpriteRen()
	{
		return spriteRen;
	}

	public Sprite GetPrimarySprite()
	{
		if (overiddenSprite)
		{
			return overiddenSprite;
		}

		return spriteRen.sprite;
	}

	private void OnEnable()
	{
		if (followTrans != null)
		{
			followTrans.AlignPositionInstantly();
		}

		// A pulse that already began is skipped to 11, past the 10-second window, so re-enabling
		// does not replay it; a value of exactly 0 (reset with no Update yet) is left alone so
		// that pulse still plays.
		if (SecondsSinceReset > 0)
		{
			SecondsSinceReset = 11;
		}
	}

}
