/*
 * Turns the player into a platform that they rotate, resize with a cursor, and then leave by being
 * pushed out of its top. OnEnterAbility starts the Anticipation state. Its animation callback
 * CreatePlatform spawns the platform and sets Rotation, and the Enter animation's callback
 * EnterSize sets Size. UpdateSim's Size branch moves to Exit on release or timeout, and the Exit
 * branch calls ExitAbility once ejection completes. Sizing keeps the platform's area within
 * maxArea times its scale, using GetNewSize and a quadratic solve. Spawned platforms go into
 * srrBuffer, which removes the oldest once it is full.
 */
using System;
using BoplFixedMath;
using UnityEngine;

[RequireComponent(typeof(Ability))]
public class PlatformTransform : MonoUpdatable, IAbilityComponent
{
	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		this.spriteRen = base.GetComponent<SpriteRenderer>();
		this.body = base.GetComponent<PlayerBody>();
		this.ability = base.GetComponent<Ability>();
		this.spriteAnim = base.GetComponent<SpriteAnimator>();
		this.hurtBox = base.GetComponent<DPhysicsCircle>();
		this.playerCol = base.GetComponent<PlayerCollision>();
		this.fixTrans = base.GetComponent<FixTransform>();
	}

	public override void Init()
	{
	}

	public void OnScaleChanged(Fix scaleMultiplier)
	{
	}

	public void OnEnterAbility()
	{
		this.playerInfo = this.ability.GetPlayerInfo();
		this.player = PlayerHandler.Get().GetPlayer(this.playerInfo.playerId);
		this.spriteRen.material = this.playerInfo.playerMaterial;
		this.body.rotation = Fix.Zero;
		this.ButtonWasDown = true;
		this.fixTrans.position = this.playerInfo.position;
		this.hurtBox.UpdatePhysicsPositions();
		this.state = PlatformTransform.State.Anticipation;
		this.timePassed = Fix.Zero;
		// A release seen during Anticipation stays recorded, so the Size branch switches to Exit
		// on its first update.
		this.hasReleased = false;
		this.expandingWidth = true;
		this.hurtBox.enabled = true;
		// Starting at (1,1), the local top-right corner is the one that follows the cursor.
		this.activeCorner01 = new Vec2(Fix.One, Fix.One);
		// Until this animation finishes and calls CreatePlatform, UpdateSim only tracks the
		// ability button.
		this.spriteAnim.beginAnimThenDoAction(this.animData.GetAnimation("Anticipation"), new Action(this.CreatePlatform));
		AudioManager.Get().Play("transform1");
		this.player.InPlatformTransform = true;
		this.player.CustomAimAbilityPosition = this.fixTrans.position;
	}

	private void CreatePlatform()
	{
		AudioManager.Get().Play("transform2");
		this.hurtBox.enabled = false;
		this.state = PlatformTransform.State.Rotation;
		this.playerCol.isSquishable = false;
		if (this.cursorRenderer == null)
		{
			this.cursorTransform = FixTransform.InstantiateFixed<FixTransform>(this.CursorPrefab, this.fixTrans.position);
			this.cursorRenderer = this.cursorTransform.GetComponent<SpriteRenderer>();
		}
		else
		{
			this.cursorRenderer.enabled = true;
		}
		this.cursorRenderer.enabled = false;
		this.cursorRenderer.material = this.playerInfo.playerMaterial;
		this.StickyRect = FixTransform.InstantiateFixed<StickyRoundedRectangle>(this.platformPrefab, this.fixTrans.position);
		this.StickyRect.rr.Scale = this.fixTrans.Scale;
		this.platform = this.StickyRect.GetComponent<ResizablePlatform>();
		this.AddPlatformToBuffer(this.platform);
		this.platform.GetComponent<DPhysicsRoundedRect>().ManualInit();
		this.StickyRect.GetComponent<SpriteRenderer>().color = this.playerInfo.playerMaterial.GetColor("_ShadowColor");
		this.animVel = this.StickyRect.GetComponent<AnimateVelocity>();
		this.spriteAnim.beginAnimThenDoAction(this.animData.GetAnimation("Enter"), new Action(this.EnterSize));
		// The player snaps to the platform's ground body, which UpdateSim also uses as the
		// platform centre.
		this.fixTrans.position = this.StickyRect.GetGroundBody().position;
		Vec2 extents = this.StickyRect.rr.CalcExtents();
		this.ResizePlatform(extents.x, extents.y, this.StickyRect.rr.radius);
		if (GameSessionHandler.SuddenDeathInProgress)
		{
			this.animVel.ActivateSuddenDeath(true, GameSessionHandler.SuddenDeathTimeStamp);
		}
		// The cursor starts one radius above the centre.
		this.cursorTransform.position = this.fixTrans.position + Vec2.up * this.StickyRect.rr.radius;
		if (this.body.ropeBody != null && this.body.ropeBody.enabled)
		{
			// The target point lies 10 units below the ground body along its up axis, so the
			// closest point on the platform is on its underside.
			Vec2 attachPoint = this.StickyRect.GetClosestPoint(this.StickyRect.GetGroundBody().position - this.StickyRect.GetGroundBody().up * 10L);
			RopeAttachment ropeAttachment = FixTransform.InstantiateFixed<RopeAttachment>(this.ropeAttachmentPrefab, attachPoint);
			if (Constants.leveltype == 0)
			{
				ropeAttachment.GetComponent<SpriteRenderer>().color = Color.black;
			}
			else
			{
				ropeAttachment.GetComponent<SpriteRenderer>().color = Color.white;
			}
			ropeAttachment.AttachToPlatform(attachPoint, this.StickyRect, this.body.ropeBody, this.body.topAttachment);
			this.body.EnterAbilityClearRope();
		}
	}

	private void ResizePlatform(Fix newWidth, Fix newHeight, Fix newRadius)
	{
		this.platform.ResizePlatform(newHeight, newWidth, newRadius, true);
	}

	/// <summary>
	/// Fills the first empty slot. When every slot holds a platform, it removes the platform at
	/// index 0, shifts the rest down one slot and puts the new one last. With the default length of
	/// 1, each platform after the first removes the previous one.
	/// </summary>
	private void AddPlatformToBuffer(ResizablePlatform platform)
	{
		for (int i = 0; i < this.srrBuffer.Length; i++)
		{
			if (this.srrBuffer[i] == null)
			{
				this.srrBuffer[i] = platform;
				return;
			}
		}
		this.srrBuffer[0].RemovePlatform();
		for (int j = 0; j < this.srrBuffer.Length - 1; j++)
		{
			this.srrBuffer[j] = this.srrBuffer[j + 1];
		}
		this.srrBuffer[this.srrBuffer.Length - 1] = platform;
	}

	private void EnterSize()
	{
		this.cursorRenderer.enabled = true;
		this.state = PlatformTransform.State.Size;
		this.spriteAnim.beginAnimation(this.animData.GetAnimation("WidthLoop"));
	}

	/// <summary>
	/// Applies the same step as the Size branch's cursor move, but over one fixed time step. For
	/// example, aim (1,0) moves the position 25 times the time step to the right.
	/// </summary>
	public static Vec2 EstimateCursorPosition(Vec2 currentPos, Vec2 aimVector)
	{
		return currentPos + aimVector * PlatformTransform.cursorSensitivity * GameTime.FixedTimeStep;
	}

	public override void UpdateSim(Fix simDeltaTime)
	{
		Fix deltaTime = GameTime.FixedDeltaTime(this.player.Id, simDeltaTime);
		this.inputVector = this.player.AimVector();
		// Abilities aiming from this player use the cursor once it exists, and the player's own
		// position before that.
		if (this.cursorTransform != null)
		{
			this.player.CustomAimAbilityPosition = this.cursorTransform.position;
		}
		else
		{
			this.player.CustomAimAbilityPosition = this.fixTrans.position;
		}
		if (this.state == PlatformTransform.State.Anticipation)
		{
			this.inputVector = this.player.AimVector();
			bool buttonDown = this.player.AbilityButtonIsDown(this.playerInfo.AbilityButtonUsedIndex012);
			this.ButtonWasDown = buttonDown;
			if (!buttonDown && !this.hasReleased)
			{
				this.hasReleased = true;
			}
			return;
		}
		// If the platform has been destroyed, the player dies as an environmental accident.
		if (this.StickyRect == null)
		{
			this.playerCol.killPlayer(Constants.ENVIRONMENTAL_PLAYER_ID, true, true, CauseOfDeath.Accident);
			return;
		}
		if (!this.StickyRect.isActiveAndEnabled)
		{
			this.spriteRen.enabled = false;
			return;
		}
		if (!this.spriteRen.enabled)
		{
			this.spriteRen.enabled = true;
		}
		this.timePassed += GameTime.FixedDeltaTime(this.player.Id, simDeltaTime);
		bool abilityButtonDown = this.player.AbilityButtonIsDown(this.playerInfo.AbilityButtonUsedIndex012);
		if (!abilityButtonDown && !this.hasReleased)
		{
			this.hasReleased = true;
		}
		PlatformTransform.State state = this.state;
		Vec2 extents = this.StickyRect.rr.CalcExtents();
		Fix width = extents.x;
		Fix height = extents.y;
		Fix radius = this.StickyRect.rr.radius;
		// The area cap grows with the platform's scale: maxArea 20 at scale 1.5 allows 30.
		Fix maxPlatformArea = this.maxArea * this.StickyRect.rr.Scale;
		if (state == PlatformTransform.State.Rotation)
		{
			Vec2 aimVector = this.player.AimVector();
			Fix scaleFactor = this.EnterScaleAnimation.Evaluate(this.timePassed);
			this.ResizePlatform(extents.x, extents.y, this.StickyRect.rr.Scale * scaleFactor);
			// The platform turns only while the aim is outside the deadzone. Each update slerps
			// its up vector toward the aim by simDeltaTime times rotationSpeed.
			if (Vec2.Magnitude(aimVector) >= Constants.DEADZONE)
			{
				Vec2 up = Vec2.Slerp(this.StickyRect.rr.up, aimVector, simDeltaTime * this.rotationSpeed);
				this.body.up = up;
				// Storing the new rotation as the home rotation keeps AnimateVelocity from pulling
				// it back.
				this.animVel.homeRotation = this.body.rotation;
				if (this.StickyRect != null)
				{
					this.StickyRect.GetGroundBody().up = up;
				}
			}
			this.body.position = this.StickyRect.rr.position;
		}
		else if (state != PlatformTransform.State.Exit)
		{
			this.cursorTransform.position += this.inputVector * PlatformTransform.cursorSensitivity * simDeltaTime;
			Vec2 localCursor = Vec2.ComplexMul(new Vec2(-this.body.rotation), this.cursorTransform.position - this.fixTrans.position);
			Fix cursorX = localCursor.x;
			Fix cursorY = localCursor.y;
			// Clamps the cursor to the rounded rectangle's outer bounds: with half-width 2 and
			// radius 0.5, x stays in [-2.5, 2.5].
			cursorX = Fix.Min(Fix.Max(cursorX, -width - radius), width + radius);
			cursorY = Fix.Min(Fix.Max(cursorY, -height - radius), height + radius);
			localCursor = new Vec2(cursorX, cursorY);
			this.cursorTransform.position = this.fixTrans.position + Vec2.ComplexMul(this.body.right, localCursor);
			// Caps each component of the corner-to-cursor distance.
			Fix maxGrowth = this.MinSize + radius * 2L;
			Vec2 corner = new Vec2(width, height);
			// The growing side can flip only while that axis is at or below MinSize, that is, when
			// the platform has shrunk to its minimum along that axis.
			if (localCursor.x >= width && width <= this.MinSize)
			{
				this.activeCorner01.x = 1;
			}
			else if (localCursor.x < -width && width <= this.MinSize)
			{
				this.activeCorner01.x = -1;
			}
			if (localCursor.y >= height && height <= this.MinSize)
			{
				this.activeCorner01.y = 1;
			}
			else if (localCursor.y < -height && height <= this.MinSize)
			{
				this.activeCorner01.y = -1;
			}
			corner = new Vec2(this.activeCorner01.x * corner.x, this.activeCorner01.y * corner.y);
			Vec2 cornerToCursor = localCursor - corner;
			Vec2 clampedDelta = new Vec2(Fix.Min(cornerToCursor.x, maxGrowth), Fix.Min(cornerToCursor.y, maxGrowth));
			Fix deltaMagnitude = Vec2.Magnitude(clampedDelta);
			// Longer distances are normalised and shorter ones kept, so growth slows as the cursor
			// nears the corner: (3,4) becomes (0.6,0.8), while (0.3,0.4) stays as is.
			Vec2 growth = (deltaMagnitude == 0) ? Vec2.zero : clampedDelta * (Fix.One / deltaMagnitude);
			if (deltaMagnitude < 1)
			{
				growth = clampedDelta;
			}
			// Flips signs so that a cursor beyond the active corner always means positive growth.
			// With corner (-2,1) and cursor x = -3, the delta -1 becomes +1.
			growth = new Vec2(growth.x * (Fix)Fix.Sign(corner.x), growth.y * (Fix)Fix.Sign(corner.y));
			Fix newWidth = width + growth.x * deltaTime * this.SizeChangeSpeed;
			Fix newHeight = height + growth.y * deltaTime * this.SizeChangeSpeed;
			newWidth = Fix.Max(newWidth, this.MinSize);
			newHeight = Fix.Max(newHeight, this.MinSize);
			// When both axes grow, the smaller scaled growth is applied to both axes and the
			// excess goes to the dominant axis through GetNewSize. If adding the uniform part
			// would exceed the cap, an equal increment that reaches the cap exactly is solved for
			// instead.
			if (growth.x >= 0 && growth.y >= 0)
			{
				Vec2 scaledGrowth = growth;
				scaledGrowth.x *= deltaTime * this.SizeChangeSpeed;
				scaledGrowth.y *= deltaTime * this.SizeChangeSpeed;
				Fix uniformGrowth = Fix.Min(scaledGrowth.x, scaledGrowth.y);
				Fix growthDifference = scaledGrowth.x - scaledGrowth.y;
				if (growthDifference > 0)
				{
					Vec2 newSize = this.GetNewSize(width + growthDifference, height);
					newWidth = newSize.x;
					newHeight = newSize.y;
				}
				else if (growthDifference < 0)
				{
					growthDifference *= Fix.NegativeOne;
					Vec2 newSize2 = this.GetNewSize(height + growthDifference, width);
					newHeight = newSize2.x;
					newWidth = newSize2.y;
				}
				else
				{
					newHeight = height;
					newWidth = width;
				}
				if (this.StickyRect.rr.PlatformArea(newWidth + uniformGrowth, newHeight + uniformGrowth, radius) > maxPlatformArea)
				{
					// With area 4hw + 4r(h+w) + πr², adding d to both axes gives 4d² + (8r+4h+4w)d
					// + (area - cap) = 0. Dividing by 4 gives d² + bd + c = 0, and the code takes
					// the positive root -b/2 + sqrt((b/2)² - c).
					Fix constantTerm = 4L * newHeight * radius + 4L * newWidth * radius + 4L * newHeight * newWidth + Fix.Pi * radius * radius - maxPlatformArea;
					Fix linearTerm = 8L * radius + 4L * newHeight + 4L * newWidth;
					constantTerm *= 0.25f;
					Fix quarterLinear = linearTerm * 0.25f;
					Fix root = Fix.Sqrt(quarterLinear * quarterLinear * 0.25f - constantTerm);
					Fix increment = -quarterLinear * 0.5f + root;
					newHeight += increment;
					newWidth += increment;
				}
				else
				{
					newHeight += uniformGrowth;
					newWidth += uniformGrowth;
				}
			}
			else if (growth.x > 0)
			{
				// Width alone grows: GetNewSize keeps the width and trims the height to fit the
				// cap.
				Vec2 newSize3 = this.GetNewSize(newWidth, newHeight);
				newWidth = newSize3.x;
				newHeight = newSize3.y;
			}
			else if (growth.y > 0)
			{
				// Arguments are swapped so the height is kept and the width trimmed.
				Vec2 newSize4 = this.GetNewSize(newHeight, newWidth);
				newHeight = newSize4.x;
				newWidth = newSize4.y;
			}
			// The centre moves toward the active corner by the size change, so the opposite edge
			// stays put. Half-width 2 → 2.5 with corner x = 1 moves the centre +0.5, and the left
			// edge stays at -2.
			Vec2 offset = new Vec2(newWidth - width, newHeight - height);
			offset = new Vec2(offset.x * this.activeCorner01.x, offset.y * this.activeCorner01.y);
			offset = Vec2.ComplexMul(this.body.right, offset);
			StickyRoundedRectangle stickyRect = this.StickyRect;
			stickyRect.GetGroundBody().position = stickyRect.GetGroundBody().position + offset;
			AnimateVelocity animVel = this.animVel;
			animVel.HomePosition += offset;
			this.fixTrans.position += offset;
			this.ResizePlatform(newWidth, newHeight, radius);
			// Switches between the width and height loops based on the dominant growth axis. The
			// expandingWidth flag stops the current loop from restarting every update.
			if (Vec2.Magnitude(growth) > Constants.DEADZONE)
			{
				if (!this.expandingWidth && Fix.Abs(growth.x) > Fix.Abs(growth.y))
				{
					this.spriteAnim.beginAnimation(this.animData.GetAnimation("WidthLoop"));
					this.expandingWidth = true;
				}
				else if (this.expandingWidth && Fix.Abs(growth.x) <= Fix.Abs(growth.y))
				{
					this.spriteAnim.beginAnimation(this.animData.GetAnimation("HeightLoop"));
					this.expandingWidth = false;
				}
			}
			if (this.hasReleased || this.timePassed > this.maxSizeTime)
			{
				this.cursorRenderer.enabled = false;
				this.state = PlatformTransform.State.Exit;
				AudioManager.Get().Play("transform3");
				this.spriteAnim.beginAnimThenDoAction(this.animData.GetAnimation("ToExit"), new Action(this.beginEjection));
				// exitTime is the zero point of the ejection curve.
				this.exitTime = this.timePassed;
			}
			this.body.position = this.StickyRect.GetGroundBody().position;
		}
		else
		{
			// The distance from the centre to the top surface along up.
			Fix ejectionDistance = radius + height;
			// The curve is sampled at the time since exit divided by TimeInExit.
			Fix ejection = this.EjectionCurve01.Evaluate((this.timePassed - this.exitTime) / this.TimeInExit) * ejectionDistance;
			this.body.position = this.StickyRect.GetGroundBody().position + this.StickyRect.GetGroundBody().up * ejection;
			// Once the face reaches the top surface, the player is moved a further EjectionOffset
			// up and the ability ends.
			if (ejection + this.faceHeight >= radius + height)
			{
				this.body.position += this.StickyRect.GetGroundBody().up * this.EjectionOffset;
				this.ExitAbility();
			}
		}
		this.ButtonWasDown = abilityButtonDown;
	}

	private void beginEjection()
	{
		this.spriteAnim.beginAnimation(this.animData.GetAnimation("Exit"));
	}

	/// <summary>
	/// Keeps the first argument and solves for the second so that the area equals the cap. If that
	/// result falls below MinSize, it fixes the second at MinSize and solves for the first. Example
	/// with r 0.5, cap 20, first 4: second ≈ (20 - 8 - 0.785)/18 ≈ 0.62. That is below 1, so the
	/// second becomes 1 and the first becomes (20 - 2 - 0.785)/6 ≈ 2.87.
	/// </summary>
	private Vec2 GetNewSize(Fix newWidth, Fix newHeight)
	{
		Fix radius = this.StickyRect.rr.radius;
		Fix area = this.StickyRect.rr.PlatformArea(newWidth, newHeight, radius);
		Fix maxPlatformArea = this.maxArea * this.StickyRect.rr.Scale;
		if (area > maxPlatformArea)
		{
			newHeight = (maxPlatformArea - 4L * radius * newWidth - Fix.Pi * radius * radius) / (4L * radius + 4L * newWidth);
			if (newHeight < this.MinSize)
			{
				newHeight = this.MinSize;
				newWidth = (maxPlatformArea - 4L * newHeight * radius - Fix.Pi * radius * radius) / (4L * newHeight + 4L * radius);
			}
		}
		return new Vec2(newWidth, newHeight);
	}

	public void ExitAbility(AbilityExitInfo exitInfo)
	{
		if (this.cursorRenderer != null)
		{
			this.cursorRenderer.enabled = false;
		}
		this.body.rotation = Fix.Zero;
		exitInfo.groundedSpeed = Fix.Zero;
		exitInfo.isGrounded = false;
		// Facing comes from the last aim input; an x of zero counts as facing right.
		exitInfo.isFacingRight = (this.inputVector.x >= 0);
		exitInfo.position = this.body.position;
		exitInfo.selfImposedVelocity = this.body.selfImposedVelocity;
		exitInfo.externalVelocity = this.body.externalVelocity;
		exitInfo.currentlyAttachedGround = null;
		exitInfo.lastSprite = this.spriteRen.sprite;
		this.player.InPlatformTransform = false;
		this.ability.ExitAbility(exitInfo);
	}

	private void ExitAbility()
	{
		// Used when ejection completes; the public overload fills in every field it sets.
		this.ExitAbility(default(AbilityExitInfo));
	}

	private StickyRoundedRectangle StickyRect;

	private ResizablePlatform platform;

	private AnimateVelocity animVel;

	private SpriteRenderer spriteRen;

	private PlayerBody body;

	private Ability ability;

	private SpriteAnimator spriteAnim;

	private PlatformTransform.State state;

	private PlayerInfo playerInfo;

	private Player player;

	private Vec2 inputVector = Vec2.up;

	public StickyRoundedRectangle platformPrefab;

	/// <summary>
	/// The number of slots is how many platforms from this ability can exist at once.
	/// </summary>
	private ResizablePlatform[] srrBuffer = new ResizablePlatform[1];

	public Fix TimeInExit = 0.3f;

	public AnimationCurveFixed EjectionCurve01;

	public Fix SizeChangeSpeed = Fix.One;

	public AnimationCurveFixed EnterScaleAnimation;

	public Fix MaxSize = 10L;

	public Fix MinSize = Fix.One;

	public FixTransform CursorPrefab;

	private SpriteRenderer cursorRenderer;

	private FixTransform cursorTransform;

	/// <summary>
	/// Static, so it is shared by every instance and by EstimateCursorPosition.
	/// </summary>
	public static Fix cursorSensitivity = 25L;

	public Fix rotationSpeed = 10f;

	/// <summary>
	/// The area cap at scale 1; GetNewSize and UpdateSim multiply it by the platform's scale.
	/// </summary>
	public Fix maxArea = 20L;

	private FixTransform fixTrans;

	private DPhysicsCircle hurtBox;

	private PlayerCollision playerCol;

	public RopeAttachment ropeAttachmentPrefab;

	private Vec2[] aimVectorBuffer = new Vec2[256];

	public int bufferSize = 8;

	/// <summary>
	/// How far the player's face sits from the body position; it makes ejection end slightly before
	/// the full distance is covered.
	/// </summary>
	public Fix faceHeight = 0.3f;

	public Fix EjectionOffset = 2f;

	private bool ButtonWasDown;

	private Fix timePassed;

	private Fix exitTime;

	public AnimationData animData;

	/// <summary>
	/// How long the ability can last before Size switches to Exit even while the button is held.
	/// </summary>
	public Fix maxSizeTime;

	private bool hasReleased;

	private bool expandingWidth;

	/// <summary>
	/// Each component is 1 or -1 and picks which local corner of the platform follows the cursor.
	/// </summary>
	private Vec2 activeCorner01;

	/// <summary>
	/// States are used in the order Anticipation, Rotation, Size, Exit, not in the order they are
	/// declared.
	/// </summary>
	public enum State
	{
		Rotation,
		Size,
		Exit,
		Anticipation
	}
}
