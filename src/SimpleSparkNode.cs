/*
 * Keeps a node attached to a platform surface and, when it has a child node, joins the two with a
 * lethal lightning line. Initialize scales the offsets, links the child back to this node,
 * registers the circle with the platform in physics and places it through RepositionOnParent. Each
 * UpdateSim rescales the offsets when the transform scale changes, connects once the child is
 * active in the hierarchy, and tears the link down when either end goes inactive. Connecting plays
 * enter animations on both nodes and then moves both onto the lethal terrain layer. Deactivate
 * undoes this for the node and its child, and Update scales the flare orb every rendered frame.
 */
using System;
using BoplFixedMath;
using UnityEngine;

public class SimpleSparkNode : MonoUpdatable, IPlayerIdHolder, IPlatformAttachable
{
	/// <summary>
	/// Distance from the platform surface along the hitbox's up axis. Initialize multiplies it by
	/// startScale, and UpdateSim multiplies it by each scale ratio.
	/// </summary>
	public Fix SurfaceOffset { get; private set; }

	public Fix LocalPlatformPosition { get; private set; }

	/// <summary>
	/// True only when a child is set and its GameObject is active in the hierarchy. UpdateSim uses
	/// this both to start a connection and to end one.
	/// </summary>
	public bool CanConnect()
	{
		return this.childNode != null && this.childNode.gameObject.activeInHierarchy;
	}

	public override void Init()
	{
	}

	/// <summary>
	/// Registers with Updater so UpdateSim runs, caches components and hides both orbs. It needs
	/// LitOrbs to hold at least two entries. origColor is read here so that ConnectToPartner can
	/// restore it after LoopOrb has turned orb 0 white.
	/// </summary>
	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		this.hitbox = base.GetComponent<DPhysicsCircle>();
		this.origColor = this.LitOrbs[0].color;
		this.LitOrbs[0].enabled = false;
		this.LitOrbs[1].enabled = false;
		this.isConnected = false;
		this.originalFlareScale = this.LitOrbs[1].transform.localScale.x;
		this.fixTrans = base.GetComponent<FixTransform>();
	}

	/// <summary>
	/// Needs Awake to have run first, because it uses hitbox and fixTrans. Pass skipInit to skip
	/// hitbox.ManualInit.
	/// </summary>
	public void Initialize(int ownerId, SimpleSparkNode childNode, Fix surfaceOffset, Fix localPlatformPosition, StickyRoundedRectangle attachedGround, Fix startScale, bool skipInit = false)
	{
		this.startScale = Fix.Clamp(startScale, this.hitbox.MinScale, this.hitbox.MaxScale);
		this.id = ownerId;
		this.childNode = childNode;
		if (this.childNode != null)
		{
			// Gives the child a back-reference so that it can deactivate this node when it is
			// destroyed or this node goes inactive.
			this.childNode.parentNode = this;
			this.childNode.InitializedWithAParent = true;
		}
		this.isConnected = false;
		this.LocalPlatformPosition = localPlatformPosition;
		this.SurfaceOffset = surfaceOffset;
		if (!skipInit)
		{
			this.hitbox.ManualInit();
		}
		this.attachedGround = attachedGround;
		// For example, a surfaceOffset of 0.5 with startScale 2 gives a SurfaceOffset of 1.
		this.SurfaceOffset *= startScale;
		this._hitBoxOffsetY = this.hitBoxOffsetY * startScale;
		this.hitbox.Scale = startScale;
		this.prevScale = startScale;
		// Divides by the platform's local scale. For example, startScale 1 on a platform scaled 2
		// in x gives a local x scale of 0.5.
		this.fixTrans.startScale = new Vector3(this.fixTrans.startScale.x / attachedGround.transform.localScale.x, this.fixTrans.startScale.y / attachedGround.transform.localScale.y, 1f);
		base.transform.localScale = new Vector3((float)startScale / attachedGround.transform.localScale.x, (float)startScale / attachedGround.transform.localScale.y, 1f);
		DetPhysics.Get().AddCircleToRR(base.gameObject.GetInstanceID(), attachedGround.gameObject.GetInstanceID());
		this.RepositionOnParent();
	}

	/// <summary>
	/// Runs as the callback when this node's enter animation ends. It shows the line that
	/// ConnectToPartner created inactive, makes this node lethal, and then plays the transition
	/// animation followed by the looping orb.
	/// </summary>
	public void ActivateLightning()
	{
		if (this.lightningLine != null)
		{
			this.lightningLine.gameObject.SetActive(true);
		}
		AudioManager.Get().Play("lightning");
		base.gameObject.layer = LayerMask.NameToLayer("LethalTerrain");
		this.hitbox.UpdateLayer();
		this.OrbAnimation.beginAnimThenDoAction(this.OrbAnimationData.GetAnimation("TransitionOrb"), new Action(this.LoopOrb));
	}

	private void LoopOrb()
	{
		this.LitOrbs[0].color = Color.white;
		this.OrbAnimation.beginAnimation(this.OrbAnimationData.GetAnimation("LoopOrb"));
	}

	/// <summary>
	/// Runs on this node as the callback for the child's enter animation. It makes the child
	/// lethal, but the line itself is shown only by ActivateLightning.
	/// </summary>
	private void ActivatePartnerLightning()
	{
		this.childNode.gameObject.layer = LayerMask.NameToLayer("LethalTerrain");
		this.childNode.hitbox.UpdateLayer();
		this.childNode.OrbAnimation.beginAnimThenDoAction(this.OrbAnimationData.GetAnimation("TransitionOrb"), new Action(this.childNode.LoopOrb));
	}

	/// <summary>
	/// Ends the link on both sides, so that neither this node's child nor its parent keeps a line
	/// pointing at a destroyed node.
	/// </summary>
	public override void OnDestroyUpdatable()
	{
		if (this.isConnected)
		{
			this.Deactivate();
		}
		if (this.parentNode != null && this.parentNode.isConnected)
		{
			this.parentNode.Deactivate();
		}
	}

	/// <summary>
	/// Resets both this node and its child: clears the connected flags, destroys any lines, hides
	/// the orbs and restores the non-lethal layer. The IsDestroyed checks skip renderer and layer
	/// work on objects that are already destroyed.
	/// </summary>
	private void Deactivate()
	{
		this.isConnected = false;
		if (this.lightningLine != null)
		{
			Updater.DestroyFix(this.lightningLine.gameObject);
		}
		if (!this.IsDestroyed)
		{
			for (int i = 0; i < this.LitOrbs.Length; i++)
			{
				this.LitOrbs[i].enabled = false;
			}
			base.gameObject.layer = LayerMask.NameToLayer("NonLethalTerrain");
			this.hitbox.UpdateLayer();
		}
		if (this.childNode != null)
		{
			this.childNode.isConnected = false;
			if (this.childNode.lightningLine != null)
			{
				Updater.DestroyFix(this.childNode.lightningLine.gameObject);
			}
			if (!this.childNode.IsDestroyed)
			{
				for (int j = 0; j < this.childNode.LitOrbs.Length; j++)
				{
					this.childNode.LitOrbs[j].enabled = false;
				}
				this.childNode.gameObject.layer = LayerMask.NameToLayer("NonLethalTerrain");
				this.childNode.hitbox.UpdateLayer();
			}
		}
	}

	/// <summary>
	/// Both ends are flagged connected first, so the next UpdateSim does not connect them again.
	/// Resetting timeSinceActivated restarts the flare curve on both nodes.
	/// </summary>
	private void ConnectToPartner()
	{
		this.isConnected = true;
		this.childNode.isConnected = true;
		this.LitOrbs[0].color = this.origColor;
		this.childNode.LitOrbs[0].color = this.origColor;
		this.timeSinceActivated = 0f;
		this.childNode.timeSinceActivated = 0f;
		this.OrbAnimation.beginAnimThenDoAction(this.OrbAnimationData.GetAnimation("EnterOrb"), new Action(this.ActivateLightning));
		this.childNode.OrbAnimation.beginAnimThenDoAction(this.OrbAnimationData.GetAnimation("EnterOrb"), new Action(this.ActivatePartnerLightning));
		for (int i = 0; i < this.LitOrbs.Length; i++)
		{
			this.LitOrbs[i].enabled = true;
		}
		for (int j = 0; j < this.childNode.LitOrbs.Length; j++)
		{
			this.childNode.LitOrbs[j].enabled = true;
		}
		Vec2.Distance(this.childNode.hitbox.position, this.hitbox.position);
		// NormalizedSafe handles the case where both nodes sit at the same position.
		Vec2 direction = Vec2.NormalizedSafe(this.childNode.hitbox.position - this.hitbox.position);
		GameObject lightningObject = FixTransform.InstantiateFixed(this.lightningPrefab, this.hitbox.position);
		// The line stays inactive until ActivateLightning runs at the end of the enter animation.
		lightningObject.SetActive(false);
		this.lightningLine = lightningObject.GetComponent<DPhysicsBox>();
		this.lightningLineFixTrans = lightningObject.GetComponent<FixTransform>();
		this.lightningLineFixTrans.up = direction;
		this.UpdateLightningLine();
		this.lightningLineFixTrans.SyncTransform();
		AudioManager.Get().Play("loadLightning");
		this.lightningLine.GetComponent<StretchableLightning>().InitLightning(this.id);
	}

	public override bool IsEnabled()
	{
		return true;
	}

	public override void UpdateSim(Fix simDeltaTime)
	{
		// Keeps the offsets proportional to the live scale. For example, going from prevScale 1 to
		// scale 1.5 multiplies both offsets by 1.5.
		if (this.fixTrans.Scale != this.prevScale)
		{
			Fix scaleRatio = this.fixTrans.Scale / this.prevScale;
			this.SurfaceOffset *= scaleRatio;
			this._hitBoxOffsetY *= scaleRatio;
			this.prevScale = this.fixTrans.Scale;
		}
		if (this.childNode != null && this.isConnected && !this.CanConnect())
		{
			this.Deactivate();
		}
		// When the parent is inactive, the parent's Deactivate is called; it also resets this node
		// as the parent's child.
		if (this.isConnected && this.parentNode != null && !this.parentNode.gameObject.activeInHierarchy)
		{
			this.parentNode.Deactivate();
		}
		if (!this.isConnected && this.CanConnect() && base.gameObject.activeInHierarchy)
		{
			this.ConnectToPartner();
		}
		if (this.isConnected && this.lightningLine != null)
		{
			if (this.childNode == null)
			{
				Updater.DestroyFix(this.lightningLine.gameObject);
			}
			else
			{
				this.UpdateLightningLine();
			}
		}
		// Returns the node to non-lethal terrain whenever it is lethal but not connected.
		if (!this.isConnected && base.gameObject.layer == LayerMask.NameToLayer("LethalTerrain"))
		{
			base.gameObject.layer = LayerMask.NameToLayer("NonLethalTerrain");
			this.hitbox.UpdateLayer();
		}
	}

	/// <summary>
	/// Runs per rendered frame rather than per simulation tick, with time scaled by
	/// PlayerTimeScale. The flare size follows ScaleAnim from the moment of connection.
	/// </summary>
	private void Update()
	{
		this.timeSinceActivated += Time.deltaTime * (float)GameTime.PlayerTimeScale;
		float flareScale = this.ScaleAnim.Evaluate(this.timeSinceActivated) * this.originalFlareScale;
		this.LitOrbs[1].transform.localScale = new Vector3(flareScale, flareScale, 1f);
	}

	/// <summary>
	/// Stretches the line box between the two offset hitbox points. For example, with start (0,0)
	/// and end (4,0): length is 4, the centre is (2,0), up is (1,0) and the box's up is (0,1). With
	/// lightningLineLength 2, the x scale becomes 2 and the x half-extent becomes 2.
	/// </summary>
	private void UpdateLightningLine()
	{
		Vec2 start = this.hitbox.position + this.hitbox.up * this._hitBoxOffsetY;
		Vec2 delta = this.childNode.hitbox.position + this.childNode.hitbox.up * this.childNode._hitBoxOffsetY - start;
		Fix length = Vec2.Magnitude(delta);
		// A zero length would divide by zero, so Vec2.up is used instead.
		Vec2 up = length != 0L ? (delta / length) : Vec2.up;
		Vec2 perpendicular = new Vec2(-up.y, up.x);
		this.lightningLineFixTrans.position = start + delta * 0.5f;
		this.lightningLineFixTrans.up = perpendicular;
		// The 0.01 floor keeps the scale from reaching zero when the endpoints coincide.
		Fix lengthScale = Fix.Max(length / this.lightningLineLength, 0.01f);
		Vec2 extents = this.lightningLine.CalcExtents();
		this.lightningLine.SetExtents(new Vec2(length * 0.5f, extents.y));
		this.lightningLine.transform.localScale = new Vector3((float)lengthScale, this.lightningLine.transform.localScale.y, this.lightningLine.transform.localScale.z);
	}

	public void SetPlayerId(int id)
	{
		this.id = id;
	}

	public int GetPlayerId()
	{
		return this.id;
	}

	public Material GetPlayerMaterial()
	{
		return null;
	}

	public void SetLocalPlatformPos(Fix localPlatformPos)
	{
		this.LocalPlatformPosition = localPlatformPos;
		this.RepositionOnParent();
	}

	/// <summary>
	/// Does nothing once the platform is gone. Otherwise it turns the platform-local position into
	/// a world point and pushes it out along the hitbox's up axis. It then rotates the point into
	/// the platform's frame by multiplying with the unit vector of angle 2π minus the platform's
	/// rotation, and hands it to the hitbox as a relative child position.
	/// </summary>
	public void RepositionOnParent()
	{
		if (this.attachedGround == null || this.attachedGround.IsDestroyed)
		{
			return;
		}
		Vec2 worldPosition = this.attachedGround.PositionFromLocalPlayerPos(this.LocalPlatformPosition, Fix.Zero);
		if (this.hitbox != null && !this.hitbox.IsDestroyed)
		{
			worldPosition += this.hitbox.up * this.SurfaceOffset;
			Vec2 inverseRotation = new Vec2(Fix.PiTimes2 - this.attachedGround.rr.rotation);
			Vec2 position = Vec2.ComplexMul(inverseRotation, worldPosition - this.attachedGround.rr.position);
			Vec2 childAdjustedOrientation = Vec2.ComplexMul(this.hitbox.right, inverseRotation);
			this.hitbox.SetRelativePositionOfChildBody(position, childAdjustedOrientation);
		}
	}

	[SerializeField]
	private GameObject lightningPrefab;

	[SerializeField]
	private Fix lightningLineLength;

	[SerializeField]
	private AnimationCurve ScaleAnim;

	private float originalFlareScale = 1f;

	/// <summary>
	/// The scale seen on the last UpdateSim, used to detect scale changes.
	/// </summary>
	private Fix prevScale = Fix.One;

	public Fix hitBoxOffsetY = Fix.One;

	private DPhysicsCircle hitbox;

	public SpriteRenderer[] LitOrbs;

	public SpriteAnimator OrbAnimation;

	public AnimationData OrbAnimationData;

	private int id;

	[NonSerialized]
	public SimpleSparkNode childNode;

	private SimpleSparkNode parentNode;

	private Color origColor;

	private DPhysicsBox lightningLine;

	private FixTransform lightningLineFixTrans;

	private bool isConnected;

	private FixTransform fixTrans;

	public bool InitializedWithAParent;

	[NonSerialized]
	public Fix startScale;

	private StickyRoundedRectangle attachedGround;

	private float timeSinceActivated;

	/// <summary>
	/// Scaled copy of hitBoxOffsetY. Each end of the line is offset by this amount along that
	/// node's hitbox up axis.
	/// </summary>
	private Fix _hitBoxOffsetY;
}
