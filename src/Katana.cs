/*
 * Runs a charge-then-slash ability. Entering copies the player's state onto this body and plays a
 * charge animation, and each simulation tick applies gravity and moves the body. Releasing the
 * ability button spawns one sword-swipe box, and when the attack animation ends the body's state
 * is handed back through ability.ExitAbility. OnEnterAbility must run before UpdateSim, which
 * reads the player and playerInfo it sets.
 */
using BoplFixedMath;
using UnityEngine;

public class Katana : MonoUpdatable, IAbilityComponent
{
    private PlayerInfo playerInfo;

    private Player player;

    private SpriteRenderer spriteRen;

    private PlayerPhysics physics;

    private PlayerBody body;

    private Ability ability;

    private SpriteAnimator animator;

    private DPhysicsBox hurtbox;

    public AnimationData animData;

    /// <summary>
    /// Set when the swipe is spawned and cleared on each entry, so one entry yields at most one
    /// attack.
    /// </summary>
    private bool hasAttacked;

    public Vec2 localAttackOffset;

    [SerializeField]
    private DPhysicsBox swordSwipePrefab;

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
        spriteRen = GetComponent<SpriteRenderer>();
        physics = GetComponent<PlayerPhysics>();
        body = GetComponent<PlayerBody>();
        animator = GetComponent<SpriteAnimator>();
        hurtbox = GetComponent<DPhysicsBox>();
        ability = GetComponent<Ability>();
    }

    public void ExitAbility(AbilityExitInfo info)
    {
        info.selfImposedVelocity = body.selfImposedVelocity;
        info.externalVelocity = body.externalVelocity;
        // A negative x scale means the sprite is mirrored to face left.
        info.isFacingRight = base.transform.localScale.x >= 0f;
        info.position = body.position;
        info.groundedSpeed = physics.groundedSpeed;
        info.isGrounded = physics.IsGrounded();
        info.currentlyAttachedGround = physics.getAttachedGround();
        info.lastSprite = spriteRen.sprite;
        info.groundedLocalPosition = physics.LocalPlatformPos;
        info.radius = physics.radius;
        ability.ExitAbility(info);
    }

    public void OnEnterAbility()
    {
        hasAttacked = false;
        playerInfo = ability.GetPlayerInfo();
        player = PlayerHandler.Get().GetPlayer(playerInfo.playerId);
        spriteRen.material = playerInfo.playerMaterial;
        physics.SyncPhysicsTo(playerInfo);
        hurtbox.UpdatePhysicsPositions();
        body.rotation = playerInfo.rotation;
        // Facing is carried by the sign of the x scale while its magnitude is kept, e.g. x scale
        // 1.2 facing left becomes -1.2.
        float facingSign = (playerInfo.isFacingRight ? 1 : (-1));
        base.transform.localScale = new Vector3(Mathf.Abs(base.transform.localScale.x) * facingSign, base.transform.localScale.y, base.transform.localScale.z);
        // An airborne entry keeps 5% of both velocities, so the body nearly stalls in midair while
        // charging.
        if (!playerInfo.isGrounded)
        {
            body.selfImposedVelocity *= (BoplFixedMath.Fix)0.05f;
            body.externalVelocity *= (BoplFixedMath.Fix)0.05f;
        }
        animator.beginAnimation(animData.GetAnimation("charge"));
    }

    public void OnScaleChanged(BoplFixedMath.Fix scaleMultiplier)
    {
    }

    public override void Init()
    {
    }

    private void attack()
    {
        animator.beginAnimThenDoAction(animData.GetAnimation("attack"), ExitAbility);
        Vec2 swipePosition = getAttackOffset();
        Vec2 newUp;
        // With an aim input, the swipe keeps the offset's distance from the body but is moved onto
        // the aim direction and faces it.
        if (player.AimVector() != Vec2.zero)
        {
            newUp = player.AimVector();
            swipePosition = body.position + newUp * Vec2.Magnitude(swipePosition - body.position);
        }
        else
        {
            newUp = Vec2.NormalizedSafe(swipePosition - body.position);
        }
        // The swipe box matches the player's scale and is tagged with the owner's id on its
        // Explosion component.
        DPhysicsBox dPhysicsBox = FixTransform.InstantiateFixed(swordSwipePrefab, swipePosition);
        dPhysicsBox.Initialize();
        dPhysicsBox.Scale = hurtbox.Scale;
        dPhysicsBox.up = newUp;
        dPhysicsBox.GetComponent<Explosion>().PlayerOwnerId = playerInfo.playerId;
    }

    private Vec2 getAttackOffset()
    {
        // The offset is mirrored for left facing, then rotated by complex multiplication with
        // body.right so it follows the body's rotation.
        Vec2 offset = localAttackOffset;
        offset.x *= ((base.transform.localScale.x < 0f) ? (-BoplFixedMath.Fix.One) : BoplFixedMath.Fix.One);
        offset = Vec2.ComplexMul(body.right, offset);
        // Scale is divided by 3 and clamped to 1..2, so scale 1 gives 1, 4.5 gives 1.5 and 9 gives
        // 2.
        BoplFixedMath.Fix scaleFactor = BoplFixedMath.Fix.Clamp(body.fixtrans.Scale / (BoplFixedMath.Fix)3L, BoplFixedMath.Fix.One, (BoplFixedMath.Fix)2L);
        return body.position + scaleFactor * offset;
    }

    private void OnDrawGizmos()
    {
        Vec2 offset = localAttackOffset;
        Gizmos.DrawWireSphere(base.transform.position + (Vector3)offset, 0.5f);
    }

    private void ExitAbility()
    {
        ExitAbility(default(AbilityExitInfo));
    }

    public override void UpdateSim(BoplFixedMath.Fix SimDeltaTime)
    {
        // Fires on the first tick the button is up, including when it was already released at
        // entry.
        if (!player.AbilityButtonIsDown(playerInfo.AbilityButtonUsedIndex012) && !hasAttacked)
        {
            attack();
            hasAttacked = true;
        }
        physics.AddGravityFactor();
        physics.Move(Vec2.zero, SimDeltaTime, shouldBounce: false);
    }
}
