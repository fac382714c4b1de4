/*
 * Runs a dash ability. On entry the body is snapped upright, shows the anticipation sprite and has
 * its velocities cleared, so it hangs in place. While `pauseLength` runs, UpdateSim keeps
 * refreshing the aim. After that it calls performDash once: this casts a ray along the aim,
 * reports each hit and stretches the smear sprite. A few fixed updates later the body is moved to
 * the end point and exit data goes back through Ability. OnEnterAbility must run before UpdateSim,
 * because it sets `player`.
 */
using System.Collections.Generic;
using UnityEngine;
using BoplFixedMath;

[RequireComponent(typeof(Ability))]
public class Dash : MonoUpdatable, IAbilityComponent
{
	/// <summary>
	/// Time since entry, scaled per player, and compared against `pauseLength` to end the aiming
	/// pause.
	/// </summary>
	private Fix timePassed = Fix.Zero;
	public Fix pauseLength;
	public Fix dashLength;
	public Sprite dashSprite;

	public Sprite anticipationSprite;
	Vec2 inputVector;
	PlayerInfo playerInfo;
	Player player;
	Ability ability;
	/// <summary>
	/// The exit happens once `updatesPassedInDash` exceeds this. With 2, the counter passes 0, 1
	/// and 2, so the body moves on the fourth update after the one that called performDash.
	/// </summary>
	public int FixedUpdatesInDash = 2;
	SpriteRenderer spriteRen;
	PlayerBody body;
	PlayerPhysics physics;
	Animator animator;
	PlayerCollision playerCol;
	public float smearScaling = 0.2f;
	/// <summary>
	/// The smear's y scale is distance divided by this times body scale. For example, a distance of
	/// 8.2 at scale 1 gives a y scale of 2.
	/// </summary>
	public Fix smearBaseLength = (Fix)4.1f;
	DPhysicsBox hitbox;
	[SerializeField] SpriteRenderer SmearFrame;
	[SerializeField] SpriteRenderer SmearFrameEffectPrefab;
	/// <summary>
	/// Reused buffer that RaycastAll fills. It is cleared on each entry.
	/// </summary>
	List<RaycastInformation> collisions = new List<RaycastInformation>();
	InterruptableAudio dashSound;
	int updatesPassedInDash;
	public LayerMask colliders;
	/// <summary>
	/// The wall surface found by the last performDash. Null means the dash ends in open space.
	/// </summary>
	StickyRoundedRectangle hitGround;
	Fix HitGroundLocalPosition;
	public Fix leaveSpeed = (Fix)100f;


	bool inDash;

    public override void Init()
    {

    }
    public void OnScaleChanged(Fix scaleMultiplier)
	{

    }


	private void Awake()
	{
		// Registration is what makes UpdateSim get called.
		Updater.RegisterUpdatable(this);
		body = GetComponent<PlayerBody>();
		ability = GetComponent<Ability>();
		animator = GetComponent<Animator>();
		spriteRen = GetComponent<SpriteRenderer>();
		physics = GetComponent<PlayerPhysics>();
		playerCol = GetComponent<PlayerCollision>();
		hitbox = GetComponent<DPhysicsBox>();

	}


	public void OnEnterAbility()
	{
		
		collisions.Clear();

		spriteRen.enabled = true;
		SmearFrame.enabled = false;

		updatesPassedInDash = 0;

		playerInfo = ability.GetPlayerInfo();
		player = PlayerHandler.Get().GetPlayer(playerInfo.playerId);

		// Physics is synced to the incoming player state before the hitbox positions are refreshed
		// from it.
		physics.SyncPhysicsTo(playerInfo);
		hitbox.UpdatePhysicsPositions();

		spriteRen.material = playerInfo.playerMaterial;

		body.rotation = Fix.Zero;
		transform.rotation = Quaternion.identity;

		spriteRen.sprite = anticipationSprite;

		inDash = false;
		timePassed = Fix.Zero;

		// The rope link is carried over so ExitAbility can push the rope and realign it.
		body.ropeBody = playerInfo.ropeBody;
		body.topAttachment = playerInfo.topAttachment;

        readyDash();
	}

	void readyDash()
	{
        // Velocities are zeroed so the player freezes during the anticipation pause.
        physics.UnGround(true, false);
		inputVector = player.AimVector();
		body.selfImposedVelocity = Vec2.zero;
		body.externalVelocity = Vec2.zero;

		dashSound = AudioManager.Get().PlayInterruptable("dash");
    }

    void performDash()
	{

		// An aim inside the deadzone falls back to straight up.
		if (Vec2.Magnitude(inputVector) < Constants.DEADZONE)
		{
			inputVector = Vec2.up;
		}
		inputVector = Vec2.Normalized(inputVector);

		Fix angle = Tools.GetRotationFromDirection(inputVector, Vec2.up);

		body.rotation = angle;
		transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, (float)angle * Mathf.Rad2Deg));

		updatesPassedInDash = 0;

		body.selfImposedVelocity = Vec2.zero;
		body.externalVelocity = Vec2.zero;

		SmearFrame.enabled = true;
		spriteRen.enabled = false;
		SmearFrame.material.SetColor("_ShadowColor", spriteRen.material.GetColor("_ShadowColor"));
		SmearFrame.material.SetColor("_MainColor", spriteRen.material.GetColor("_MainColor"));
		SmearFrame.material.SetColor("_ReflectionColour", spriteRen.material.GetColor("_ReflectionColour"));

		// Casts the full dash length, leaving out the player's own physics parent by instance id.
		DetPhysics.Get().RaycastAll(body.position, inputVector, dashLength, colliders, collisions, hitbox.GetPhysicsParent().instanceId);

		Debug.DrawLine((Vector3)body.position, (Vector3)(body.position + inputVector * dashLength), Color.blue, 10.0f);


		Fix compare = smearBaseLength * body.fixtrans.Scale;

		// Hits are handled in list order. The first wall ends the search.
		for(int i = 0; i < collisions.Count; i++)
		{
			RaycastInformation info = collisions[i];
			if(info.layer == LayerMask.NameToLayer("wall"))
			{
				Vec2 dest = info.nearPos;
            	// The smear stretches only to the wall. The surface and the player's local
            	// position on it are stored so UpdateSim can place the body there later.
            	SmearFrame.transform.localScale = new UnityEngine.Vector3(1, (float)(info.nearDist / compare), 1);
				SmearFrame.material.SetVector("_Scale", new UnityEngine.Vector4(1, SmearFrame.transform.localScale.y * smearScaling, 1));
				hitGround = info.pp.fixTrans.GetComponent<StickyRoundedRectangle>();
				Vec2 ClosestPoint = hitGround.GetClosestPoint(dest);
				HitGroundLocalPosition = hitGround.LocalPlayerPosFromPos(ClosestPoint, physics.radius);
				return;
			}


			// For a non-wall hit, the hit object gets an OnCollide call with this body as the
			// collider. The body is then moved to the contact point for the kill test and moved
			// back afterwards.
			Vec2 pos1 = body.position;
			Vec2 pos2 = info.nearPos;
			Vec2 collisionVelocity = pos2 - pos1;
			Vec2 collisionNormal = Vec2.NormalizedSafe(collisionVelocity);

			Debug.DrawLine((Vector3)body.position, (Vector3)pos2, Color.yellow, 10.0f);


			CollisionInformation inf1 = new CollisionInformation()
			{
				layer = gameObject.layer,
			    	collider = hitbox.physicsBox as IShape,
			    	colliderPP = hitbox.pp,
			    	contactPoint = info.nearPos,
			    	normal = collisionNormal,
			    	pp = info.pp,
			    	penetration = Fix.One,
			    	colliderImpactVelocity = collisionVelocity
			};

			info.pp.collisionCallback.OnCollide(inf1);


			CollisionInformation inf2 = new CollisionInformation()
			{
				layer = info.layer,
				contactPoint = info.nearPos,
				normal = collisionNormal,
			    	colliderPP = info.pp
			};

			Vec2 oldpos = body.position;
			body.position = info.nearPos;

			if(playerCol.KillPlayerOnCollision(inf2))
			{
				// On a kill the method returns and the body stays at the contact point.
				return;
			}
			SmearFrame.transform.localScale = new UnityEngine.Vector3(1, (float)(info.nearDist / compare), 1);
			SmearFrame.material.SetVector("_Scale", new UnityEngine.Vector4(1, SmearFrame.transform.localScale.y * smearScaling, 1));
			body.position = oldpos;
		}
		// Reached only when no wall was hit. The smear then covers the whole dash, clipped at
		// water height: from y 10 aiming down 15 with water at 0, the end y becomes 0.
		hitGround = null;
		Vec2 origin1 = body.position;
		Vec2 dest1 = origin1 + inputVector * dashLength;
		if(dest1.y <= SceneBounds.WaterHeight)
		{
			dest1.y = SceneBounds.WaterHeight;
		}
		float overallLength = ((Vector2)(dest1 - origin1)).magnitude;
		SmearFrame.transform.localScale = new UnityEngine.Vector3(1, overallLength / (float)compare, 1);
		SmearFrame.material.SetVector("_Scale", new UnityEngine.Vector4(1, SmearFrame.transform.localScale.y * smearScaling, 1));
	}

	public void ExitAbility(AbilityExitInfo exitInfo)
	{
		if(body.ropeBody != null)
		{
			RopeBody rb = body.ropeBody;
			// Pushes the attached rope along the aim at ten times the exit speed.
			rb.SetForce(inputVector * leaveSpeed * (Fix)10L, body.topAttachment);
			if(body.topAttachment)
			{
				rb.segment[0] = body.position;
			}
			else
			{
				// Spaces the rope evenly from its first segment to the body. With 4 segments,
				// segments 1–3 sit at ¼, ½ and ¾ of the way.
				Vec2 delta = (body.position - rb.segment[0]) / (Fix)(long)rb.segmentCount;
				for(int i = 1; i < rb.segmentCount; i++)
				{
					rb.segment[i] = rb.segment[0] + delta * (Fix)(long)i;
				}
				// Previous positions are copied from the new ones so the rope keeps no motion from
				// the jump.
				for(int i = 0; i < rb.segmentCount; i++)
				{
					rb.segmentPrev[i] = rb.segment[i];
				}
			}
		}
		SmearFrame.enabled = false;
		spriteRen.enabled = true;
		exitInfo.groundedSpeed = Fix.Zero;
		// This is true when the aim has a rightward part.
		exitInfo.isFacingRight = Vec2.Dot(inputVector, Vec2.right) > Fix.Zero;
		// The player leaves along the aim at `leaveSpeed`, halved on space levels.
		exitInfo.selfImposedVelocity = inputVector * leaveSpeed;
        if(Constants.isSpaceLevel)
        {
            exitInfo.selfImposedVelocity *= (Fix)0.5f;
        }
        exitInfo.externalVelocity = Vec2.zero;
		exitInfo.isGrounded = false;
		exitInfo.currentlyAttachedGround = physics.getAttachedGround();
		exitInfo.position = body.position;
		exitInfo.radius = physics.radius;
		exitInfo.groundedLocalPosition = physics.LocalPlatformPos;
		exitInfo.topAttachment = body.topAttachment;
		exitInfo.ropeAttachment = body.ropeBody;
		ability.ExitAbility(exitInfo);
	}



	public override void UpdateSim(Fix simDeltaTime)
	{
		timePassed += GameTime.FixedDeltaTime(player.Id, simDeltaTime);

		if(timePassed < pauseLength)
		{
			// During the pause, aims inside the deadzone are ignored, so letting go of the stick
			// keeps the last direction.
			Vec2 input = player.AimVector();
			if(Vec2.Magnitude(input) > Constants.DEADZONE)
			{
				inputVector = input;
			}
		}
		else
		{
			// The first update after the pause performs the dash. Later updates count toward the
			// exit.
			if(!inDash)
			{
				inDash = true;
				performDash();
			}
			else if(inDash)
			{

				if(updatesPassedInDash > FixedUpdatesInDash)
				{
					SmearFrame.enabled = false;
					spriteRen.enabled = true;
					
					if(hitGround != null)
					{
						// The position is rebuilt from the stored local position on the surface,
						// then the player is attached to that ground.
						body.position = hitGround.PositionFromLocalPlayerPos(HitGroundLocalPosition, physics.radius);
						physics.AttachToGround(hitGround, body.position);
						ExitAbility(new AbilityExitInfo());
					}
					else
					{
						Vec2 origin = body.position;
						Vec2 dest = body.position + inputVector * dashLength;
						if(dest.y < SceneBounds.WaterHeight)
						{
							// Projects the path along the aim to water height. From (0,10) with
							// aim (0.6,−0.8) and water at 0, the multiplier is 12.5 and the end
							// point is (7.5,0).
							Fix multiplier = (SceneBounds.WaterHeight - origin.y) / inputVector.y;
							dest.y = SceneBounds.WaterHeight;
							dest.x = origin.x + inputVector.x*multiplier;
						}
						body.position = dest;
						ExitAbility(new AbilityExitInfo());
					}
				}
				updatesPassedInDash++;
			}
		}
	}
}
