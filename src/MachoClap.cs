/*
 * Runs a clap ability as a small state machine. Entry syncs physics to the player and plays an
 * enter animation whose end sets loadingClap and readyToClap. A later release of the ability
 * button plays the clap, then returns to idle through the clapExit and idle animations. Each tick
 * moves the body with zero input and bouncing on. ExitAbility copies the body's state into the
 * given info and passes it to ability.
 */
using BoplFixedMath;
using UnityEngine;

public class MachoClap : MonoUpdatable, IAbilityComponent
{
    public AnimationData animData;

    private PlayerInfo playerInfo;

    private Player player;

    private DPhysicsBox hurtbox;

    private PlayerCollision playerCol;

    private SpriteAnimator animator;

    private SpriteRenderer spriteRen;

    private PlayerBody body;

    private Ability ability;

    private PlayerPhysics physics;

    private MachoAttack state;

    private ShakableCamera shakeyCam;

    /// <summary>
    /// Cached at entry from playerInfo, so UpdateSim polls the same button that started the
    /// ability.
    /// </summary>
    private int abilityButtonIndex;

    private bool facingRight;

    /// <summary>
    /// Set only by the enter animation's end callback and cleared on each entry together with
    /// state.
    /// </summary>
    private bool readyToClap;

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
        animator = GetComponent<SpriteAnimator>();
        spriteRen = GetComponent<SpriteRenderer>();
        body = GetComponent<PlayerBody>();
        ability = GetComponent<Ability>();
        physics = GetComponent<PlayerPhysics>();
        hurtbox = GetComponent<DPhysicsBox>();
        shakeyCam = Camera.main.transform.parent.gameObject.GetComponent<ShakableCamera>();
        playerCol = GetComponent<PlayerCollision>();
    }

    public override void Init()
    {
    }

    public override void UpdateSim(BoplFixedMath.Fix SimDeltaTime)
    {
        // Clapping needs the wind-up animation to be done and the button released. The end of the
        // wind-up animation sets state to loadingClap, which satisfies this check.
        if (state == MachoAttack.loadingClap && readyToClap && !player.AbilityButtonIsDown(abilityButtonIndex))
        {
            state = MachoAttack.clapping;
            animator.beginAnimThenDoAction(animData.GetAnimation("clap"), delegate
            {
                // Idle no longer passes the UpdateSim check, so only one clap happens per wind-up.
                state = MachoAttack.idle;
                animator.beginAnimThenPlayAnim(animData.GetAnimation("clapExit"), animData.GetAnimation("idle"));
            });
        }
        // Zero input each tick with bouncing enabled, and no gravity factor is added here.
        physics.Move(Vec2.zero, SimDeltaTime, shouldBounce: true);
    }

    public void OnEnterAbility()
    {
        state = MachoAttack.entering;
        playerInfo = ability.GetPlayerInfo();
        player = PlayerHandler.Get().GetPlayer(playerInfo.playerId);
        abilityButtonIndex = playerInfo.AbilityButtonUsedIndex012;
        readyToClap = false;
        spriteRen.material = playerInfo.playerMaterial;
        // Captured before SyncPhysicsTo and written back after it, so the body keeps the entry
        // velocity whatever the sync assigns.
        Vec2 selfImposedVelocity = playerInfo.selfImposedVelocity;
        physics.SyncPhysicsTo(playerInfo);
        hurtbox.UpdatePhysicsPositions();
        body.selfImposedVelocity = selfImposedVelocity;
        animator.beginAnimThenDoAction(animData.GetAnimation("enterClap"), delegate
        {
            state = MachoAttack.loadingClap;
            readyToClap = true;
        });
        facingRight = playerInfo.isFacingRight;
        // Facing is stored as the sign of the x scale, and its size is kept.
        float facingSign = (facingRight ? 1 : (-1));
        base.transform.localScale = new Vector3(Mathf.Abs(base.transform.localScale.x) * facingSign, base.transform.localScale.y, base.transform.localScale.z);
        // Rotation is cleared here and again on exit, so the clap starts upright.
        body.rotation = BoplFixedMath.Fix.Zero;
    }

    public void ExitAbility(AbilityExitInfo exitInfo)
    {
        body.rotation = BoplFixedMath.Fix.Zero;
        exitInfo.groundedSpeed = physics.groundedSpeed;
        exitInfo.isGrounded = physics.IsGrounded();
        exitInfo.position = body.position;
        exitInfo.selfImposedVelocity = body.selfImposedVelocity;
        exitInfo.currentlyAttachedGround = physics.getAttachedGround();
        exitInfo.lastSprite = spriteRen.sprite;
        exitInfo.groundedLocalPosition = physics.LocalPlatformPos;
        exitInfo.radius = physics.radius;
        ability.ExitAbility(exitInfo);
    }

    public void OnScaleChanged(BoplFixedMath.Fix scaleMultiplier)
    {
    }
}
