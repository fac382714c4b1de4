/*
 * Keeps a player in place while its sprite fades out, then hands position, velocity and grounding
 * state back to Ability when the state ends. Awake registers with Updater and caches components,
 * and Init subscribes to the ground-loss event. OnEnterAbility copies the incoming playerInfo into
 * physics and body and resets the timer. It must run before UpdateSim, because each tick reads
 * playerInfo.playerId. UpdateSim advances the timer, updates the fade and calls ExitAbility on a
 * jump, on another ability button, or on movement input after one second.
 */
using BoplFixedMath;
using UnityEngine;

public class PSVInvisible : MonoUpdatable, IAbilityComponent
{
    /// <summary>
    /// The default curve eases alpha from 1 at time 0 to 0 at time 1, so the sprite is fully faded
    /// one second after entry.
    /// </summary>
    public AnimationCurve alphaAnim = AnimationCurve.EaseInOut(0, 1, 1, 0);

    SpriteRenderer spriteRen;
    PlayerBody body;
    PlayerPhysics physics;
    PlayerInfo playerInfo;
    Player player;

    Ability ability;
    private Fix timePassed;
    private bool isVisible;

    public override void Init()
    {
        // The subscription binds the private ExitAbility(Fix) overload, which ignores its
        // argument, so leaving the ground ends the state.
        physics.OnNoLongerGrounded += ExitAbility;
    }
    public void OnScaleChanged(Fix scaleMultiplier)
    {
    }
    void Awake()
    {
        Updater.RegisterUpdatable(this);

        spriteRen = GetComponent<SpriteRenderer>();
        body = GetComponent<PlayerBody>();
        ability = GetComponent<Ability>();
        physics = GetComponent<PlayerPhysics>();
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        // Passing a zero vector means player input never steers the body while this state is
        // active.
        physics.Move(Vec2.zero, simDeltaTime, true);
        physics.AlignToGround();

        Player p = PlayerHandler.Get().GetPlayer(playerInfo.playerId);
        // The elapsed time uses this player's own scaled delta from GameTime, not the raw
        // simulation delta.
        timePassed += GameTime.FixedDeltaTime(p.Id, simDeltaTime);
        InvisibleAnimation(isVisible);

        Vec2 inp = p.InputVector();
        if (p.jumpButton_PressedThisFrame())
        {
            AbilityExitInfo a = default;
            // This is always true here because the same check just passed. The return below keeps
            // a second ExitAbility from running in the same tick.
            a.enterJump = p.jumpButton_PressedThisFrame();
            ExitAbility(a);
            return;
        }

        // If any ability buttons were pressed, we exit ALL ABILITIES
        if (p.AbilityButtonIsDown((playerInfo.AbilityButtonUsedIndex012 + 1) % 3) || p.AbilityButtonIsDown((playerInfo.AbilityButtonUsedIndex012 + 2) % 3))
        {
            ExitAbility(default(AbilityExitInfo));
        }
        else
        {
            // Movement input is ignored during the first second, so stick input at timePassed 0.5
            // keeps the player invisible.
            if (timePassed >= 1)
            {
                if (inp.x != 0 || inp.y != 0)
                    ExitAbility(default(AbilityExitInfo));
            }
        }
    }
    public void InvisibleAnimation(bool visible)
    {
        var t = spriteRen.color;
        t.a = alphaAnim.Evaluate((float)timePassed);
        spriteRen.color = t;
    }
    public void OnEnterAbility()
    {
        AudioManager.Get().Play("invisibility");
        // playerInfo is only assigned here, so UpdateSim and ExitAbility depend on this entry
        // having run first.
        playerInfo = ability.GetPlayerInfo();
        player = PlayerHandler.Get().GetPlayer(playerInfo.playerId);

        spriteRen.material = playerInfo.playerMaterial;
        spriteRen.sprite = playerInfo.EntrySprite;

        physics.SyncPhysicsTo(playerInfo);

        // When the state starts in the air, horizontal self-imposed speed is zeroed and only
        // vertical motion carries over.
        if (!playerInfo.isGrounded)
        {
            var s = body.selfImposedVelocity;
            s.x = Fix.Zero;
            body.selfImposedVelocity = s;
        }

        body.externalVelocity = playerInfo.externalVelocity;
        body.rotation = playerInfo.rotation;

        isVisible = true;
        timePassed = Fix.Zero;

        // A negative x scale mirrors the sprite to match the facing direction.
        var dir = playerInfo.isFacingRight ? 1 : -1;
        transform.localScale = new Vector3(dir, transform.localScale.y, transform.localScale.z);
    }
    private void ExitAbility(Fix prevRot)
    {
        ExitAbility(default(AbilityExitInfo));
    }
    public void ExitAbility(AbilityExitInfo exitInfo)
    {
        // Full opacity is restored at once, whatever point the fade curve had reached.
        var t = spriteRen.color;
        t.a = 1f;
        spriteRen.color = t;
        isVisible = true;
        body.rotation = Fix.Zero;

        exitInfo.groundedSpeed = Vec2.Magnitude(body.selfImposedVelocity);
        exitInfo.isGrounded = physics.IsGrounded();
        exitInfo.isFacingRight = playerInfo.isFacingRight;
        exitInfo.radius = physics.radius;

        // Only a grounded exit records the attached ground and local platform position.
        if (physics.IsGrounded())
        {
            physics.getAttachedGround().currentNormal(body);
            exitInfo.position = body.position;
            exitInfo.currentlyAttachedGround = physics.getAttachedGround();
            exitInfo.groundedLocalPosition = physics.LocalPlatformPos;
        }
        else
        {
            exitInfo.position = body.position;
        }
        exitInfo.selfImposedVelocity = body.selfImposedVelocity;
        exitInfo.externalVelocity = body.externalVelocity;
        exitInfo.lastSprite = spriteRen.sprite;

        ability.ExitAbility(exitInfo);
    }
}
