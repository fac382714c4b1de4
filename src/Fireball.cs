/*
 * Moves a circle hitbox at a fixed velocity, scaled by player time scale, on each simulation step.
 * A collision with the wall layer marks it underground for the next step, and during that step it
 * turns blue and grows. OnCollide sets the flag between steps and UpdateSim clears it, so contact
 * must be reported every step to keep it growing.
 */
using UnityEngine;
using BoplFixedMath;

public class Fireball : MonoUpdatable, ICollisionCallback
{
	private int wallLayer;

	private SpriteRenderer spriteRen;

	private DPhysicsCircle hitbox;

	public Fix speed;

	public Fix angularTurnSpeed;

	public Fix undergroundSpeedIncrease;

	private Vec2 turnRotation;

	private Vec2 direction = Vec2.right;

	private Vec2 velocity = Vec2.right;

	public Fix sizeIncrease;

	public Fix undergroundSpeed;

	private Fix timeSpentUnderground;

	private bool wasUnderground;

	private bool underground;

	private Vec2 groundPos;

	private Vec2 groundUp;

	public override void Init()
	{
	}

	public void Initialize(Vec2 direction)
	{
		this.direction = direction;
		// The velocity is worked out once here, so changing speed later has no effect on a
		// fireball already fired.
		velocity = speed * direction;
	}

	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		hitbox = GetComponent<DPhysicsCircle>();
		spriteRen = GetComponent<SpriteRenderer>();
		hitbox.RegisterCollisionCallback(this);
		underground = false;
		turnRotation = new Vec2(angularTurnSpeed);
		wallLayer = LayerMask.NameToLayer("wall");
	}

	public override void UpdateSim(Fix SimDeltaTime)
	{
		if (underground)
		{
			spriteRen.color = Color.blue;
			Vec2.NormalizedSafe(groundPos - hitbox.position);
			// Growth is per second and scaled by player time scale: sizeIncrease 1 over 0.5
			// seconds adds 0.5 to the scale.
			hitbox.Scale += sizeIncrease * GameTime.PlayerTimeScale * SimDeltaTime;
			wasUnderground = true;
		}
		else
		{
			timeSpentUnderground = Fix.Zero;
			wasUnderground = false;
		}
		hitbox.position += velocity * GameTime.PlayerTimeScale * SimDeltaTime;
		// Cleared after each move, so the fireball counts as underground only on steps right after
		// a wall collision.
		underground = false;
	}

	public void OnCollide(CollisionInformation collision)
	{
		if (collision.layer == wallLayer)
		{
			underground = true;
			groundPos = collision.colliderPP.fixTrans.position;
			groundUp = collision.colliderPP.fixTrans.up;
		}
	}
}
