/*
 * Drives one player's slime each simulation tick. It reads input from the Player record, advances
 * ability cooldowns and their indicators, and runs a small state machine (idle, run, stop, turn,
 * land, fall, ragdoll, biting) whose transitions are mostly chained through animation-end actions.
 * UpdateSim is the per-tick entry point, registered with Updater in Awake: it times ragdolls,
 * drops a destroyed ground, runs OldUpdate for input, abilities and states, then grows scale while
 * swallowing and calls PlayerPhysics.Move. A non-instant ability receives a PlayerInfo snapshot
 * and this object is deactivated; the ability later calls onExitAbility, which restores position,
 * facing and state. Ground contact arrives through PlayerPhysics events, and collisions with other
 * players either push them apart or start the bite, chew and swallow chain.
 */
using UnityEngine;
using System.Collections.Generic;
using Unity.Mathematics;

using System;
using BoplFixedMath;

//The main movement and animation script for a player
//This does not do physics simulations or collision checks, refer to PlayerPhysics for that.

[RequireComponent(typeof(PlayerBody))]
[RequireComponent(typeof(PlayerPhysics))]
public class SlimeController : MonoUpdatable, IPlayerIdHolder, ICollisionCallback
{
    /// <summary>
    /// Starts true and is set true again in Awake, BeforeSpawnInit and PrepareToRevive; only Spawn
    /// clears it. While it is true, OldUpdate zeroes every input and no ability can be entered.
    /// </summary>
    public bool suppressInput = true;
    public int playerNumber;

    /// <summary>
    /// Alpha given to indicator sprites of abilities that cannot be cast right now. It is converted
    /// to float before use in OldUpdate and LateUpdate.
    /// </summary>
    public Fix uncastableAbilityIndicatorAlpha = (Fix)0.4f;

    /// <summary>
    /// Simulation tick on which a held reel-in was last recorded, or -1 when there is none. Update
    /// starts the loop sound only when SimulationTicks is exactly one past this value.
    /// </summary>
    private int playReelInSoundOnFrame = -1;

    public Fix asympRotationSpeed = (Fix)0;

    public AnimationData animData;

    public int minimumFramesBetweenAnimationSwap = 3;

    public Fix airAnimationAcc = 80;

    private Vec2 inputVector;
    private bool isInAbility;
    /// <summary>
    /// State.nothing makes OldUpdate return right after the position sync, and it stops
    /// BeforeSpawnInit from starting the spawn animation. Biting and ragdoll skip input handling
    /// and movement.
    /// </summary>
    private State currentState = State.fall;
    public enum State
    {
        idle,
        run,
        fall,
        walk,
        land,
        ability,
        turn,
        stop,
        nothing,
        biting,
        ragdoll
    }

    [NonSerialized]
    public PlayerBody body;
    [NonSerialized]
    public PlayerPhysics playerPhysics;
    private PlayerCollision playerCollision;
    private SpriteRenderer spriteRen;
    private SpriteAnimator bodyAnimator;
    private FlippingTransform flipTrans;

    private static Fix minTurnAroundSpeed = (Fix)0.002f;
    
    private Fix[] airAnimationSpeedInterval;
    private VelocityFrame[] fallLeftAnim;
    /// <summary>
    /// Collider on the same object. Its Scale is copied from Player.Scale every tick and on ability
    /// exit, and it is switched off and on around spawning and reviving.
    /// </summary>
    private IPhysicsCollider hurtBox;

    /// <summary>
    /// Refreshed from the body before each y-speed-based fall animation starts, and after each
    /// movement tick.
    /// </summary>
    private SpeedContainer animationSpeedContainer;

    public List<AbilityMonoBehaviour> abilities;
    /// <summary>
    /// Seconds since each slot was last cast, compared against that ability's cooldown. Init
    /// creates it with exactly three entries, whatever abilities.Count is.
    /// </summary>
    Fix[] abilityCooldownTimers;

    /// <summary>
    /// Parallel to abilities by index. AddAdditionalAbility may replace it with a longer array.
    /// </summary>
    public AbilityReadyIndicator[] AbilityReadyIndicators;

    private PlayerInfo playerAbilityInfoPackage;

    public GameObject AbilityResetEffect;


    /// <summary>
    /// Records whether the player was invisible when a non-instant ability began, so onExitAbility
    /// can tell that invisibility ran out during it.
    /// </summary>
    private bool wasInvisibileWhenEnteredAbility = false;

    public NamedSpriteList abilityIconsFull;
    public NamedSpriteList abilityIconsDemo;

    [SerializeField]
    private DynamicAbilityPickup abilityPickupPrefab;

    /// <summary>
    /// Slot that AddAbility overwrites next. It wraps modulo abilities.Count, so pickups replace
    /// slots in round-robin order.
    /// </summary>
    int nextAbiltityToChangeOnPickup = 0;

    /// <summary>
    /// Clones with this set skip BeforeSpawnInit in Init, so they never play the spawn sequence.
    /// </summary>
    [HideInInspector] public bool isAbilitylessClone = false;
    public State getCurrentState() { return currentState; }
    private bool hasSpawned;

    public int GetPlayerId() { return playerNumber; }
    public Material GetPlayerMaterial() { return spriteRen.material; }
    public SpriteRenderer GetPlayerSprite() { return spriteRen; }


    public Fix RopeCircleCastRadius;

    public Sprite CloseToPlayerRopeIcon;
    public Sprite ReelinRopeIcon;

    /// <summary>
    /// Filled by CircleCastClosestPlayers in OldUpdate and passed to the entered ability as the
    /// player to use a rope on.
    /// </summary>
    private PhysicsParent ropeCastBuffer;

    /// <summary>
    /// Set by Jump when the ground left behind had a downward normal. AlignTransformAir flips
    /// facing once and clears it.
    /// </summary>
    private bool wasUpsideDown = false;

    Vec2 ragDollSpeed;
    Fix ragdollDuration;//in seconds

    private MagnetGun magnetHolder;

    public AnimationCurveFixed ragDollSpeedFallOff01;

    /// <summary>
    /// Accumulates raw simulation time spent running with groundedSpeed opposite to the facing
    /// direction, and resets whenever the two agree.
    /// </summary>
    Fix timeSpentMoonwalking = (Fix)0;
    /// <summary>
    /// Previous tick's isInvisible, used by UpdateSim to catch the tick on which invisibility ends.
    /// </summary>
    bool wasInvisible = false;

    [NonSerialized]
    public MagnetGun magnetGunHolder;

    public Fix extraSwingForce;

    SlimeController playerToEat = null;
    bool swallowing = false;

    /// <summary>
    /// Minimum amount by which this body's scale must exceed the other's before OnCollide bites.
    /// For example, scales 1.5 and 1.0 with a threshold of 0.4 give a difference of 0.5, which is
    /// at least 0.4, so a bite is allowed.
    /// </summary>
    public Fix scaleDiffBeforeNomNom;
    public Fix scaleIncreaseOnNom;

    /// <summary>
    /// Marks the ability as running, restarts the Player's time-in-ability counter and remembers
    /// invisibility. It then deactivates this GameObject, so the ability instance stands in for the
    /// slime until onExitAbility.
    /// </summary>
    void onEnterAbility()
    {
        isInAbility = true;

        PlayerHandler.Get().GetPlayer(playerNumber).timeSinceEnteredAbility = Fix.Zero;
        wasInvisibileWhenEnteredAbility = PlayerHandler.Get().GetPlayer(playerNumber).isInvisible;

        gameObject.SetActive(false);
    }
    void onExitAbility(AbilityExitInfo exitInfo)
    {
        // Unity's overloaded null check is true once the object has been destroyed, so an exit
        // callback that arrives after destruction does nothing.
        if (this.gameObject == null)
        {
            return;
        }

        gameObject.SetActive(true);
        
        PlayerHandler.Get().GetPlayer(playerNumber).timeSinceEnteredAbility = Fix.Zero;

        // Invisibility ran out while the ability had control, so the cooldown reset that UpdateSim
        // normally does on that edge is done here instead.
        if (wasInvisibileWhenEnteredAbility && !PlayerHandler.Get().GetPlayer(playerNumber).isInvisible)
        {
            invisibiltyEnded();
        }

        Player p = PlayerHandler.Get().GetPlayer(playerNumber);

        // The ability may have changed the player's scale, so the collider is resynced before
        // physics resumes.
        hurtBox.Scale = p.Scale;
        p.InSparkShot = false;
        p.InMachoThrow = false;
        p.InPlatformTransform = false;

        // A rope the ability ended on is carried back onto the body, together with its top
        // attachment.
        if (exitInfo.ropeAttachment != null)
        {
            body.ropeBody = exitInfo.ropeAttachment;
            body.topAttachment = exitInfo.topAttachment;
        }

        // A death during the ability moves both the fixed-point body and the Unity transform to
        // the death point before killPlayer runs. The rest of the state restore is skipped.
        if (exitInfo.isDead)
        {
            body.position = exitInfo.position;
            transform.position = exitInfo.position;
            playerCollision.killPlayer(exitInfo.killerId, false, false, exitInfo.causeOfDeath);
            isInAbility = false;
            return;
        }


        // Facing is matched to the ability's final facing before SyncPhysicsTo copies its motion
        // back.
        if (exitInfo.isFacingRight != flipTrans.facingRight())
        {
            flipTrans.flipFacing();
        }
        playerPhysics.SyncPhysicsTo(exitInfo);

        // On the ground, EnterStop or EnterIdle sets a base state first. attachToGround, when the
        // ability just landed, then overrides it with land, and a pending jump runs last so it
        // starts from the restored ground.
        if (playerPhysics.IsGrounded())
        {
            if (exitInfo.enterTurn)
            {
                EnterStop();
            }
            else
            {
                EnterIdle();
            }
            if (exitInfo.justlanded)
            {
                attachToGround(exitInfo.currentlyAttachedGround);
            }
            if (exitInfo.enterJump)
            {
                Jump();
            }
        }
        else
        {
            // In the air, the fall animation continues from the ability's last sprite rather than
            // restarting.
            EnterFall(exitInfo.lastSprite);
        }

        // Moves the collider to the restored position so collisions this tick use the new
        // location.
        hurtBox.UpdatePhysicsPositions();

        // Shows each live slot's indicator again and snaps it to the player. Empty and destroyed
        // slots are skipped.
        for (int i = 0; i < abilities.Count; ++i)
        {
            if(abilities[i] == null) continue;
            if(abilities[i].IsDestroyed) continue;

            AbilityReadyIndicators[i].gameObject.SetActive(true);
            AbilityReadyIndicators[i].InstantlySyncTransform();
        }

        isInAbility = false;
    }
    /// <summary>
    /// Stands the body upright, sets the fall state and starts the y-speed-driven fall animation
    /// from lastSprite. It then runs PlayerPhysics' velocity-based raycasts once with the standard
    /// fixed delta.
    /// </summary>
    private void EnterFall(Sprite lastSprite)
    {
        AlignTransformAir();
        body.rotation = Fix.Zero;
        transform.rotation = Quaternion.identity;
        currentState = State.fall;
        animationSpeedContainer.UpdateWithBody(body);
        bodyAnimator.beginYSpeedBasedAnimation(animData.GetVelocityMap("fallLeft"), animData.GetAnimation("fallLeftLoop"), lastSprite, animationSpeedContainer);
        playerPhysics.VelocityBasedRaycasts(true, Updater.standardFixedDeltaTime);
        
    }

    /// <summary>
    /// Uses the full icon list unless its entry at index 3 has no associated GameObject; in that
    /// case it falls back to the demo list.
    /// </summary>
    public NamedSpriteList abilityIcons
    {
        get
        {
            if(abilityIconsFull.sprites[3].associatedGameObject == null) return abilityIconsDemo;
            return abilityIconsFull;
        }
    }

    /// <summary>
    /// Spawns a single pickup for one held ability. Nothing happens when no session is initialized,
    /// the game has ended, or there are no abilities.
    /// </summary>
    public void DropAbilities()
    {
        if(!GameSession.IsInitialized()) return;
        if(GameSessionHandler.HasGameEnded()) return;

        if(abilities.Count == 0) return;

        Player p = PlayerHandler.Get().GetPlayer(playerNumber);

        for(int j = 0; j < AbilityReadyIndicators.Length; ++j)
        {
            if(AbilityReadyIndicators[j] != null)
            {
                AbilityReadyIndicators[j].InstantlySyncTransform();
            }
        }

        // Walks down from the last configured slot to the highest one that has an indicator.
        // Example: NumberOfAbilities 3 and two indicators start the search at 2, which is past the
        // array, so slot 1 is used.
        int i_index = Settings.Get().NumberOfAbilities - 1;

        while(i_index > -1 && (i_index >= AbilityReadyIndicators.Length || AbilityReadyIndicators[i_index] == null))
        {
            --i_index;
        }
        if(i_index < 0) return;

        int i = i_index;

        // Launch direction is straight up with a random horizontal jitter of up to 0.3 either way,
        // normalised to unit length.
        Vec2 randomOffset = Vec2.NormalizedSafe(Vec2.up + new Vec2(Updater.RandomFix(-(Fix)0.3f, (Fix)0.3f), (Fix)0));
        DynamicAbilityPickup dap = FixTransform.InstantiateFixed<DynamicAbilityPickup>(abilityPickupPrefab, body.position);

        // The indicator's sprite is the lookup key into the icon lists. It resolves to the prefab
        // of the ability being dropped.
        Sprite s = AbilityReadyIndicators[i].GetPrimarySprite();
        
        NamedSprite ns = abilityIconsFull.sprites[abilityIconsFull.IndexOf(s)];

        if(ns.associatedGameObject == null) // if the ability isn't free
        {
            // maybe not clean, but getting the sprite works as a key
            ns = abilityIconsDemo.sprites[abilityIconsDemo.IndexOf(s)];
        }

        dap.InitPickup(ns.associatedGameObject, s, randomOffset);
    }

    public Vec2 GetPos()
    {
        return body.position;
    }

    public int NextAbiltityToChangeOnPickup
    {
        get {return nextAbiltityToChangeOnPickup;}
    }

    /// <summary>
    /// Overwrites the slot at nextAbiltityToChangeOnPickup. Its timer is set to 100000, so it is
    /// ready at once for any cooldown below that.
    /// </summary>
    public void AddAbility(AbilityMonoBehaviour ability, Sprite indicatorSprite, GameObject abilityPrefab = null)
    {
        abilities[nextAbiltityToChangeOnPickup] = ability;

        AbilityReadyIndicators[nextAbiltityToChangeOnPickup].SetSprite(indicatorSprite, true);
        AbilityReadyIndicators[nextAbiltityToChangeOnPickup].ResetAnimation();
        abilityCooldownTimers[nextAbiltityToChangeOnPickup] = (Fix)100000;

        // Unity's bool conversion also rejects a destroyed object. The Player's ability and icon
        // records change only when a live prefab is passed.
        if(abilityPrefab != null && abilityPrefab)
        {
            PlayerHandler.Get().GetPlayer(playerNumber).Abilities[nextAbiltityToChangeOnPickup] = abilityPrefab;
            PlayerHandler.Get().GetPlayer(playerNumber).AbilityIcons[nextAbiltityToChangeOnPickup] = indicatorSprite;
        }

        // Advances the round-robin slot. With three abilities the sequence is 0, 1, 2, 0.
        nextAbiltityToChangeOnPickup = (nextAbiltityToChangeOnPickup + 1) % abilities.Count;

        AudioManager.Get().Play("abilityPickup");
    }

    /// <summary>
    /// Handles three cases. With exactly three abilities it replaces slot 2. With at least one
    /// ability and indicator 0 present, it appends a slot. Otherwise it builds a one-ability list
    /// from the prefab.
    /// </summary>
    public void AddAdditionalAbility(AbilityMonoBehaviour ability, Sprite indicatorSprite, GameObject abilityPrefab)
    {
        if (abilities.Count == 3)
        {
            abilities[2] = ability;
            PlayerHandler.Get().GetPlayer(playerNumber).CurrentAbilities[2] = abilityPrefab;

            AbilityReadyIndicators[2].SetSprite(indicatorSprite, true);
            AbilityReadyIndicators[2].ResetAnimation();
            abilityCooldownTimers[2] = (Fix)100000;
        }
        else if(abilities.Count > 0 && AbilityReadyIndicators[0] != null)
        {
            abilities.Add(ability);
            PlayerHandler.Get().GetPlayer(playerNumber).CurrentAbilities.Add(abilityPrefab);

            int last = abilities.Count - 1;

            // No indicator exists for the new slot. A template is cloned from the revive effect's
            // indicator list at the same index, the existing indicators are copied into a longer
            // array, and the clone is coloured for the team and set to follow this transform.
            if(last >= AbilityReadyIndicators.Length || AbilityReadyIndicators[last] == null)
            {   
                GameObject go = playerCollision.reviveEffectPrefab.AbilityReadyIndicators[last];
                Player p = PlayerHandler.Get().GetPlayer(playerNumber);

                AbilityReadyIndicator[] newArr = new AbilityReadyIndicator[abilities.Count];

                for(int i = 0; i < last; ++i)
                {
                    newArr[i] = AbilityReadyIndicators[i];
                }
                AbilityReadyIndicators = newArr;

                AbilityReadyIndicators[last] = GameObject.Instantiate<GameObject>(go).GetComponent<AbilityReadyIndicator>();
                AbilityReadyIndicators[last].SetSprite(indicatorSprite, true);
                AbilityReadyIndicators[last].Init();
                AbilityReadyIndicators[last].SetColor(playerCollision.reviveEffectPrefab.teamColors.teamColors[p.Team].fill);
                AbilityReadyIndicators[last].GetComponent<FollowTransform>().Leader = this.transform;
            }

            AbilityReadyIndicators[last].SetSprite(indicatorSprite, true);
            AbilityReadyIndicators[last].ResetAnimation();
            abilityCooldownTimers[last] = (Fix)100000;

            // The first empty or destroyed slot ends the method here, which also skips the pickup
            // sound at the end.
            for(int i = 0; i < abilities.Count; ++i)
            {
                if(abilities[i] == null || abilities[i].IsDestroyed)
                {
                    return;
                }

                AbilityReadyIndicators[i].gameObject.SetActive(true);
                AbilityReadyIndicators[i].InstantlySyncTransform();
            }
        }
        else
        {
            // The ability is instantiated at the origin and left inactive. The timer of 100 makes
            // it ready at once if its cooldown is below that.
            GameObject go = FixTransform.InstantiateFixed(abilityPrefab, Vec2.zero);
            go.gameObject.SetActive(false);

            abilities = new List<AbilityMonoBehaviour>();
            abilities.Add(go.GetComponent<AbilityMonoBehaviour>());
            
            AbilityReadyIndicator[] arr = new AbilityReadyIndicator[1];

            GameObject go2 = playerCollision.reviveEffectPrefab.AbilityReadyIndicators[0];
            Player p = PlayerHandler.Get().GetPlayer(playerNumber);
            arr[0] = GameObject.Instantiate<GameObject>(go2).GetComponent<AbilityReadyIndicator>();
            arr[0].SetSprite(indicatorSprite, true);
            arr[0].Init();
            arr[0].SetColor(playerCollision.reviveEffectPrefab.teamColors.teamColors[p.Team].fill);
            arr[0].GetComponent<FollowTransform>().Leader = this.transform;
            arr[0].gameObject.SetActive(true);
            arr[0].InstantlySyncTransform();

            abilityCooldownTimers[0] = (Fix)100;
            AbilityReadyIndicators = arr;
        }

        AudioManager.Get().Play("abilityPickup");
    }

    public PlayerCollision GetPlayerCollision() { return playerCollision; }
    /// <summary>
    /// Returns this object's collision while it is alive and active. Otherwise it returns the
    /// collision of the first active ability standing in for the slime, or null when none
    /// qualifies.
    /// </summary>
    public PlayerCollision GetActivePlayerCollision()
    {
        if(!IsDestroyed && gameObject.activeInHierarchy)
        {
            return playerCollision;
        }

        for(int i = 0; i < abilities.Count; ++i)
        {
            if(abilities[i] != null && !abilities[i].IsDestroyed && abilities[i].gameObject.activeInHierarchy)
            {
                PlayerCollision pc = abilities[i].GetPlayerCollision();
                if(pc != null && !pc.IsDestroyed) return pc;
            }
        }

        return null;
    }
    private void StartFallLoop()
    {
        bodyAnimator.beginAnimation(animData.GetAnimation("fallLeftLoop"));
    }

    /// <summary>
    /// Runs after each rendered frame. It reapplies the invisibility alpha to the body and to each
    /// indicator, then caps an indicator's alpha at the uncastable value when its ability cannot be
    /// cast. It only lowers alpha, never raises it.
    /// </summary>
    private void LateUpdate()
    {
        Player p = PlayerHandler.Get().GetPlayer(playerNumber);
        if(p == null) return;

        Invisibility.SetAlphaBasedOnPlayerInvisibiltyTime(p, spriteRen);

        for(int i = 0; i < AbilityReadyIndicators.Length && i < abilities.Count; ++i)
        {
            Invisibility.SetAlphaBasedOnPlayerInvisibiltyTime(p, AbilityReadyIndicators[i].GetSpriteRen());

            Color col = AbilityReadyIndicators[i].GetSpriteRen().color;
            float f = (float)uncastableAbilityIndicatorAlpha;

            if(col.a > f && !isAbilityCastable(i))
            {
                col.a = f;
            }

            AbilityReadyIndicators[i].GetSpriteRen().color = col;
        }
    }

    /// <summary>
    /// Registers with Updater, caches sibling and child components and subscribes to PlayerPhysics'
    /// ground events. The body stays unsimulated until Spawn.
    /// </summary>
    private void Awake()
    {
        Updater.RegisterUpdatable(this);

        body = GetComponent<PlayerBody>();

        animationSpeedContainer = new SpeedContainer();
        animationSpeedContainer.UpdateWithBody(body);
        playerPhysics = GetComponent<PlayerPhysics>();


        hurtBox = GetComponent<IPhysicsCollider>();

        hurtBox.RegisterCollisionCallback(this);

        playerPhysics.OnAttachedToGround += attachToGround;
        playerPhysics.OnNoLongerGrounded += OnNoLongerGrounded;

        // The player sprite is the first child SpriteRenderer tagged PlayerSprite. If none carries
        // the tag, spriteRen stays unset.
        SpriteRenderer[] spriteRens = GetComponentsInChildren<SpriteRenderer>();
        foreach(SpriteRenderer sr in spriteRens)
        {
            if(sr.CompareTag("PlayerSprite"))
            {
                spriteRen = sr;
                break;
            }
        }

        bodyAnimator = GetComponentInChildren<SpriteAnimator>();

        playerCollision = GetComponent<PlayerCollision>();
        flipTrans = GetComponentInChildren<FlippingTransform>();
        currentState = State.fall;
        suppressInput = true;

        if(abilities == null)
        {
            abilities = new List<AbilityMonoBehaviour>();
        }

        // Indicators whose sprite renderer is not set up yet are initialised here, because later
        // code reads GetSpriteRen every frame.
        for(int i = 0; i < AbilityReadyIndicators.Length; ++i)
        {
            if(AbilityReadyIndicators[i].GetSpriteRen() == null)
            {
                AbilityReadyIndicators[i].Init();
            }
        }

        body.simulated = false;
    }

    /// <summary>
    /// Resets the pickup slot and creates three timers at -1.5. A slot then needs its cooldown plus
    /// 1.5 seconds before it is ready; for example, a cooldown of 2 needs 3.5 seconds.
    /// </summary>
    public override void Init()
    {
        nextAbiltityToChangeOnPickup = 0;
        abilityCooldownTimers = new Fix[3];
        for(int i = 0; i < abilityCooldownTimers.Length; ++i)
        {
            abilityCooldownTimers[i] = (Fix)(-1.5f);
        }

        if(!isAbilitylessClone)
        {
            BeforeSpawnInit();
        }
    }

    /// <summary>
    /// Freezes physics and input and zeroes both velocities. Unless a revive is pending, it enables
    /// the hurt box and plays the spawn animation, which calls Spawn when it ends.
    /// </summary>
    private void BeforeSpawnInit()
    {
        playerPhysics.enabled = false;
        suppressInput = true;
        body.simulated = false;
        body.selfImposedVelocity = Vec2.zero;
        body.externalVelocity = Vec2.zero;
        Fix vel = playerPhysics.Speed;
        if (currentState != State.nothing)
        {
            hurtBox.enabled = true;
            bodyAnimator.beginAnimThenDoAction(animData.GetAnimation("spawn"), Spawn);
        }

        // Inside the tutorial, this overrides the enable above, so the hurt box stays off.
        if (TutorialGameHandler.isInTutorial)
        {
            hurtBox.enabled = false;
        }
    }

    public bool HasSpawned { get => hasSpawned; private set => hasSpawned = value; }

    /// <summary>
    /// Replaces the self-imposed velocity with 1.3 times the jump strength along dir. Any existing
    /// self-imposed velocity is discarded.
    /// </summary>
    public void PopIntoAir(Vec2 dir)
    {
        body.selfImposedVelocity = dir * (Fix)1.3 * playerPhysics.jumpStrength;
    }

    public Vec2 CurrentNormal()
    {
        if (playerPhysics.IsGrounded())
        {
            return playerPhysics.getAttachedGround().currentNormal(body);
        }
        else
        {
            return Vec2.up;
        }
    }
    /// <summary>
    /// Called at the end of the spawn animation. It turns physics on, ungrounds the body and gives
    /// it a hop of a quarter of the jump strength. It also accepts input, clears the spawn
    /// invulnerability and per-ability flags, and shows one indicator per ability.
    /// </summary>
    public void Spawn()
    {

        playerPhysics.enabled = true;
        body.simulated = true;
        hurtBox.enabled = true;
        playerPhysics.UnGround();
        body.selfImposedVelocity = Vec2.up * playerPhysics.jumpStrength * (Fix)0.25f;
        suppressInput = false;
        HasSpawned = true;
        playerCollision.SetInvulnerable(false, PlayerCollision.Mask_OnSpawnBuff);
        Player p = PlayerHandler.Get().GetPlayer(playerNumber);
        p.ExtraLife = ReviveStatus.NoRevive;
        p.InSparkShot = false;
        p.InMachoThrow = false;
        p.InPlatformTransform = false;

        for (int i = 0; i < abilities.Count; i++)
        {
            AbilityReadyIndicators[i].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Places the body at the location in the fall state, so BeforeSpawnInit plays the spawn
    /// animation. The hurt box stays off until Spawn re-enables it.
    /// </summary>
    public void ReSpawn(Vec2 respawnLocation)
    {
        hurtBox.enabled = false;
        body.simulated = true;
        spriteRen.enabled = true;
        body.externalVelocity = Vec2.zero;
        body.selfImposedVelocity = Vec2.zero;
        body.position = respawnLocation;
        currentState = State.fall;
        PlayerHandler.Get().GetPlayer(playerNumber).ExtraLife = ReviveStatus.NoRevive;
        playerCollision.SetInvulnerable(false, PlayerCollision.Mask_OnSpawnBuff);
        BeforeSpawnInit();
    }
    /// <summary>
    /// Parks the player for a revive. State nothing halts OldUpdate and keeps BeforeSpawnInit from
    /// animating, and the body is hidden, unsimulated and invulnerable at the revive location.
    /// </summary>
    public void PrepareToRevive(Vec2 respawnLocation)
    {
        Player p = PlayerHandler.Get().GetPlayer(playerNumber);
        p.ExtraLife = ReviveStatus.isbeingRevived;
        hurtBox.enabled = false;
        playerCollision.SetInvulnerable(true, PlayerCollision.Mask_OnSpawnBuff);

        playerPhysics.UnGround();
        currentState = State.nothing;

        body.rotation = Fix.Zero;
        body.externalVelocity = Vec2.zero;
        body.selfImposedVelocity = Vec2.zero;
        body.position = respawnLocation;

        hasSpawned = false;
        playerPhysics.enabled = false;
        body.simulated = false;
        suppressInput = true;
        spriteRen.enabled = false;

        // Restarts the cooldown of the slot whose Revive component is the Player's ReviveInstance.
        // Components are compared by Unity instance ID, and only the first match is reset.
        for (int i = 0; i < abilities.Count; ++i)
        {
            Revive revAbilityInstance = abilities[i].GetComponent<Revive>();
            bool isRevAbilityInstance = revAbilityInstance != null;
            bool isReviveInstance = p.ReviveInstance != null;

            if ( isRevAbilityInstance && isReviveInstance && revAbilityInstance.GetInstanceID() == p.ReviveInstance.GetInstanceID())
            {
                abilityCooldownTimers[i] = Fix.Zero;
                break;
            }
        }

        for(int i = 0; i < abilities.Count; ++i)
        {
            AbilityReadyIndicators[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Snapshots position, velocities, facing, ground and rope into a PlayerInfo and hands it to
    /// the ability in the given slot. The cast then restarts that slot's cooldown.
    /// </summary>
    void EnterAbility(int abilityIndex, bool useRopeOnOtherPlayer)
    {
        playerAbilityInfoPackage = new PlayerInfo();

        playerAbilityInfoPackage.playerToUseRopeOn = ropeCastBuffer;
        playerAbilityInfoPackage.useRopeOnOtherPlayer = useRopeOnOtherPlayer;
        playerAbilityInfoPackage.AbilityButtonUsedIndex012 = abilityIndex;

        playerAbilityInfoPackage.groundedSpeed = playerPhysics.groundedSpeed;
        playerAbilityInfoPackage.isGrounded = playerPhysics.IsGrounded();
        playerAbilityInfoPackage.playerId = playerNumber;
        playerAbilityInfoPackage.playerMaterial = GetPlayerMaterial();
        playerAbilityInfoPackage.position = body.position;
        playerAbilityInfoPackage.EntrySprite = spriteRen.sprite;
        playerAbilityInfoPackage.radius = playerPhysics.radius;

        // Grounded, the forwards vector is the ground's forwards direction. In the air it is built
        // from facing.
        playerAbilityInfoPackage.forwardsVector = playerPhysics.IsGrounded() ? playerPhysics.getAttachedGround().forwardsDirection(body) : Vec2.right * (isFacingRight() ? 1 : -1);
        playerAbilityInfoPackage.slimeController = this;
        playerAbilityInfoPackage.externalVelocity = body.externalVelocity;
        // Grounded speed is multiplied by forwardsVector here, before the facing-based negation
        // below is applied.
        playerAbilityInfoPackage.selfImposedVelocity = playerPhysics.IsGrounded() ? (playerPhysics.groundedSpeed * playerAbilityInfoPackage.forwardsVector) : body.selfImposedVelocity;
        playerAbilityInfoPackage.ropeBody = body.ropeBody;

        playerAbilityInfoPackage.topAttachment = body.topAttachment;
        // The rope references are copied into the package first. Only then do non-instant
        // abilities clear the rope from the body.
        if (!abilities[abilityIndex].IsInstant())
        {
            body.EnterAbilityClearRope();
        }

        playerAbilityInfoPackage.upVector = playerPhysics.IsGrounded() ? Vec2.Normalized(playerPhysics.getAttachedGround().currentNormal(body)) : Vec2.up;

        if (!isFacingRight())
        {
            playerAbilityInfoPackage.forwardsVector *= -Fix.One;
        }

        playerAbilityInfoPackage.rotation = body.rotation;
        playerAbilityInfoPackage.isFacingRight = isFacingRight();
        playerAbilityInfoPackage.currentlyAttachedGround = playerPhysics.getAttachedGround();

        if (playerPhysics.IsGrounded())
        {
            playerAbilityInfoPackage.groundedLocalPosition = playerPhysics.LocalPlatformPos;
        }



        // An empty or destroyed slot only gets its cooldown restarted; no ability is entered.
        if (abilities[abilityIndex] == null || abilities[abilityIndex].IsDestroyed)
        {
            abilityCooldownTimers[abilityIndex] = Fix.Zero;
            return;
        }
        Player p = PlayerHandler.Get().GetPlayer(playerNumber);
        p.InSparkShot = false;
        p.InMachoThrow = false;
        p.InPlatformTransform = false;
        // Only non-instant abilities hide the slime through onEnterAbility. Instant ones run while
        // it stays active, and onExitAbility is passed as the exit callback either way.
        if (!abilities[abilityIndex].IsInstant())
        {
            onEnterAbility();
        }
        abilities[abilityIndex].EnterAbility(playerAbilityInfoPackage, onExitAbility);
        abilityCooldownTimers[abilityIndex] = Fix.Zero;
    }

    /// <summary>
    /// Runs per rendered frame. It keeps the reel-in loop playing while a reel-in was recorded on
    /// the previous simulation tick, and only after the first two ticks.
    /// </summary>
    private void Update()
    {
        if(Updater.SimulationTicks > 2 && playReelInSoundOnFrame + 1 == Updater.SimulationTicks)
        {
            AudioManager.Get().PlayOrContinueLoop("reelInLoop");
        }
    }

    /// <summary>
    /// Per-tick order: sync position to Player, stop on nothing, update cooldowns and indicators
    /// when not in an ability, stop on biting or ragdoll, read input, try abilities, run the state
    /// machine, jump, set indicator alpha and align in the air.
    /// </summary>
    void OldUpdate(Fix simDeltaTime)
    {
        bool useRopeOnOtherPlayer = false;

        Player p = PlayerHandler.Get().GetPlayer(playerNumber);

        if(p == null) return;

        p?.SetPosition(body.position, this);

        if (currentState == State.nothing) { return; }

        if (!isInAbility)
        {
            for (int i = 0; i < abilities.Count; i++)
            {
                if (abilities[i] == null) continue;
                if (abilities[i].IsDestroyed) continue;
        
                // Readiness is compared before and after adding time, so ResetAnimation fires only
                // on the tick a cooldown is first satisfied.
                bool wasCooldownSatisfied = abilityCooldownTimers[i] >= abilities[i].GetCooldown();

                // The timer pauses only when time is stopped and the ability asks for its cooldown
                // to stop too.
                if(!GameTime.IsTimeStopped() || !abilities[i].CooldownStoppedDuringTimeStop)
                {
                    abilityCooldownTimers[i] += GameTime.FixedDeltaTime(playerNumber, simDeltaTime);
                }

                bool isCooldownSatisfied = abilityCooldownTimers[i] >= abilities[i].GetCooldown();
                if(!wasCooldownSatisfied && isCooldownSatisfied && i < AbilityReadyIndicators.Length)
                {
                    AbilityReadyIndicators[i].ResetAnimation();
                }

                if (abilities[i].IsRope)
                {
                    // Each rope slot casts for nearby players. Any hit sets useRopeOnOtherPlayer
                    // for the whole tick.
                    if (DetPhysics.Get().CircleCastClosestPlayers(body.position, RopeCircleCastRadius, (Fix)1.5, gameObject.GetInstanceID(), ref ropeCastBuffer))
                    {
                        useRopeOnOtherPlayer = true;
                    }
                    abilities[i].UpdateCooldowns(body);
                }

                if (i < AbilityReadyIndicators.Length)
                {
                    // A zero cooldown marks a reel-in state. Pinning the timer at 0.01 keeps the
                    // strict comparison in isAbilityReady true.
                    bool showReelinIcon = abilities[i].GetCooldown() == Fix.Zero;
                    if (showReelinIcon)
                    {
                        abilityCooldownTimers[i] = (Fix) 0.01;
                    }
                    if (abilities[i].IsRope)
                    {
                        if (showReelinIcon)
                        {
                            AbilityReadyIndicators[i].UpdateOverriden(ReelinRopeIcon, true);
                            // Records the tick only while the reel-in button is held and the
                            // ability can fire, which drives the loop sound in Update.
                            if(p.AbilityButtonIsDown(i) && isAbilityReady(i) && isAbilityCastable(i) && !suppressInput)
                            {
                                playReelInSoundOnFrame = Updater.SimulationTicks;
                            }
                            else
                            {
                                playReelInSoundOnFrame = -1;
                            }
                        }
                        else
                        {
                            AbilityReadyIndicators[i].UpdateOverriden(CloseToPlayerRopeIcon, useRopeOnOtherPlayer);
                        }

                    }
                    else
                    {
                        AbilityReadyIndicators[i].UpdateOverriden(CloseToPlayerRopeIcon, false);
                    }

                }
            }
        
            for (int i = 0; i < abilities.Count && i < AbilityReadyIndicators.Length; ++i)
            {
                if (abilities[i] == null) continue;
                if (abilities[i].IsDestroyed) continue;

                // Progress is the timer divided by the cooldown, so 1 or more means ready.
                AbilityReadyIndicators[i].SetCooldownProgress((float)((float)abilityCooldownTimers[i] / (float)abilities[i].GetCooldown()));
            }
        }

        // Ragdoll and biting keep the cooldown updates above but ignore all input below.
        if (currentState == State.biting || currentState == State.ragdoll) { return; }

        inputVector = p.InputVector();
        Vec2 groundNormal = inputVector;
        // Signed alignment of the normalised input with the ground direction. Its sign picks the
        // facing, and its size is tested against the dead zone.
        Fix relativeInput = playerPhysics.InputGroundAlignment(Vec2.NormalizedSafe(inputVector));
        bool jumpPressed = p.jumpButton_PressedThisFrame();
        // Projection of the input on the ground normal, or on up in the air. It is negative when
        // pushing into the surface.
        Fix dotUp = Vec2.Dot(playerPhysics.IsGrounded() ? playerPhysics.getAttachedGround().currentNormal(body) : Vec2.up, inputVector);
        //hotfix: stopping turning when running against wall (should be fixed by new collision)
        var inputNotZero = Vec2.Magnitude(inputVector) >= Constants.DEADZONE && (Fix.Abs(relativeInput) >= Constants.GROUNDALIGNMENTDEADZONE || dotUp < 0 && Fix.Abs(relativeInput) >= (Fix) 0.01f);

        if(inputNotZero)
        {
            Debug.DrawRay(transform.position, inputVector.ToVector2() * 10, Color.white);
        }
        else
        {
            Debug.DrawRay(transform.position, inputVector.ToVector2() * 10, Color.black);
        }

        if (suppressInput)
        {
            inputNotZero = false;
            jumpPressed = false;
            relativeInput = Fix.Zero;
            relativeInput = Fix.Zero;
            inputVector = Vec2.zero;
            relativeInput = 0;
        }

        // Once the button is released, the timer is set equal to the cooldown. Because readiness
        // needs strictly more, the slot becomes ready on the next tick that adds time.
        for (int i = 0; i < abilities.Count; ++i)
        {
            if(abilities[i].IgnoreNextCooldown && !(p.AbilityButtonIsDown(i)))
            {
                abilityCooldownTimers[i] = abilities[i].GetCooldown();
            }

            // Slots are tried in index order, so the lowest pressed, ready and castable slot wins.
            // Returning skips the state machine, jump and prevInput update for this tick.
            if (p.AbilityButtonIsDown(i) && isAbilityReady(i) && isAbilityCastable(i) && !suppressInput)
            {
                EnterAbility(i, useRopeOnOtherPlayer);

                return;
            }
        }
        switch (currentState)
        {
            // Landing keeps its animation; only facing follows input.
            case State.land:
                //Wait for land to end
                if (Fix.Abs(relativeInput) >= Constants.GROUNDALIGNMENTDEADZONE || dotUp < 0)
                {
                    flipTrans.alignTransform(relativeInput >= 0);
                }
                break;
            case State.stop:
                // Input opposite the current facing starts a turn; otherwise the stop animation
                // runs on to idle.
                if (inputNotZero && flipTrans.facingRight() != relativeInput >= 0)
                {
                    EnterTurn(relativeInput);
                }
                //End handled by lambda function in Enter() state functioon
                break;
            case State.turn:
                if (!inputNotZero)
                {
                    EnterStop();
                }
                //End handled by lambda function in Enter() state functioon
                break;
            case State.idle:
                if (inputNotZero)
                {
                    EnterRun(relativeInput);
                }
                break;
            case State.run:
                // Run ends when input stops or the alignment's sign flips from last tick. Example:
                // prevInput 0.8 and relativeInput -0.5 multiply to a negative, so the slime enters
                // stop.
                if (!inputNotZero || Fix.Sign(relativeInput * prevInput) < 0)
                {
                    EnterStop();
                }
                break;
            default:
                break;
        }
        // Jump is only taken on the ground. Animations are updated at once so the jump pose shows
        // this tick.
        if (playerPhysics.IsGrounded())
        {
            if (jumpPressed)
            {
                Jump();
                bodyAnimator.UpdateAnimations();
            }
        }

        // Sets indicator alpha to full or to the uncastable value. LateUpdate later reapplies
        // invisibility on top.
        for (int i = 0; i < AbilityReadyIndicators.Length && i < abilities.Count; ++i)
        {
            if(AbilityReadyIndicators[i].GetSpriteRen() == null) continue;

            Color col = AbilityReadyIndicators[i].GetSpriteRen().color;
            if(isAbilityCastable(i))
            {
                col.a = 1;
            }
            else
            {
                col.a = (float)uncastableAbilityIndicatorAlpha;
            }
            AbilityReadyIndicators[i].GetSpriteRen().color = col;
        }

        prevInput = relativeInput;

        // In the air, facing follows horizontal input.
        if (!playerPhysics.IsGrounded())
        {
            AlignTransformAir();
        }
    }

    /// <summary>
    /// Records whether the ground being left faces downward, so AlignTransformAir flips facing once
    /// after the jump. It requires an attached ground.
    /// </summary>
    private void Jump()
    {
        bool upsideDown = playerPhysics.getAttachedGround().currentNormal(body).y < 0;
        wasUpsideDown = upsideDown;
        playerPhysics.Jump();
    }
    /// <summary>
    /// Plays the stop animation, then idles.
    /// </summary>
    private void EnterStop()
    {
        currentState = State.stop;
        bodyAnimator.beginAnimThenDoAction(animData.GetAnimation("stop"), () => { EnterIdle(); });
    }
    /// <summary>
    /// Faces the new direction at once. It plays the turn animation, then enters run with the same
    /// relativeInput.
    /// </summary>
    private void EnterTurn(Fix relativeInput)
    {
        currentState = State.turn;
        flipTrans.alignTransform(relativeInput >= 0);
        bodyAnimator.beginAnimThenDoAction(animData.GetAnimation("runTurnAround"), () => { EnterRun(relativeInput); });
    }
    private void EnterRun(Fix relativeInput)
    {
        currentState = State.run;
        flipTrans.alignTransform(relativeInput >= 0);
        bodyAnimator.beginAnimation(animData.GetAnimation("run"));
        // The walk sound name includes the player number.
        AudioManager.Get().Play("slimeWalk" + playerNumber);
    }
    private void EnterIdle()
    {
        currentState = State.idle;
        bodyAnimator.beginAnimation(animData.GetAnimation("idle"));
    }

    /// <summary>
    /// Readiness is strictly greater than the cooldown. A timer exactly at the cooldown is not
    /// ready.
    /// </summary>
    private bool isAbilityReady(int abilityIndex)
    {
        return abilityCooldownTimers[abilityIndex] > abilities[abilityIndex].GetCooldown();
    }

    /// <summary>
    /// Fails when a ground-only ability is used in the air or the player may not use abilities.
    /// Otherwise the ability decides through IsCastable.
    /// </summary>
    private bool isAbilityCastable(int abilityIndex)
    {
        if(!abilities[abilityIndex].OnlyCastableOnGround || (abilities[abilityIndex].OnlyCastableOnGround && playerPhysics.IsGrounded()))
        {
            if(!PlayerHandler.Get().GetPlayer(playerNumber).CanUseAbilities) return false;
            return abilities[abilityIndex].IsCastable(PlayerHandler.Get().GetPlayer(playerNumber));
        }

        return false;
    }
    public bool isFacingRight()
    {
        return flipTrans.facingRight();
    }

    /// <summary>
    /// Handles PlayerPhysics reporting the loss of ground. The fall animation starts only while the
    /// body is simulated, so a frozen body keeps its current animation.
    /// </summary>
    private void OnNoLongerGrounded(Fix prevRotation)
    {
        currentState = State.fall;
        spriteRen.flipX = true;
        animationSpeedContainer.UpdateWithBody(body);
        if(body.simulated)
        {
            bodyAnimator.beginYSpeedBasedAnimation(animData.GetVelocityMap("fallLeft"), animData.GetAnimation("fallLeftLoop"), spriteRen.sprite, animationSpeedContainer);
        }
    }

    /// <summary>
    /// Applies a pending upside-down flip first. Then input beyond MIN_TURNSPEED sets facing; input
    /// inside that band leaves facing unchanged.
    /// </summary>
    private void AlignTransformAir()
    {
        if(wasUpsideDown)
        {
            flipTrans.flipFacing();
            wasUpsideDown = false;
        }
        
        if(inputVector.x < -Constants.MIN_TURNSPEED)
        {
            flipTrans.alignTransform(false);
        }
        else if(inputVector.x > Constants.MIN_TURNSPEED)
        {
            flipTrans.alignTransform(true);
        }
    }

    /// <summary>
    /// Among instant abilities with an Invisibility component, restarts the cooldown of the one
    /// with the lowest timer; strict comparison keeps the first on ties. Any such ability whose
    /// cooldown is exactly 10000 is also told that invisibility ended.
    /// </summary>
    private void invisibiltyEnded()
    {
        Fix min = Fix.MaxValue;
        Invisibility invisibilityScript = null;
        int invisibilityScriptIndex = -1;

        for (int i = 0; i < abilities.Count; ++i)
        {
            if (!abilities[i].IsInstant()) continue;

            Invisibility invs = abilities[i].GetComponent<Invisibility>();
            if (invs != null)
            {
                if (abilityCooldownTimers[i] < min)
                {
                    min = abilityCooldownTimers[i];
                    invisibilityScript = invs;
                    invisibilityScriptIndex = i;
                }
            }
            if(invs != null && abilities[i].GetCooldown() == (Fix)10000)
            {
                invs.OnInvisibiltyEnded();
            }
        }

        if (invisibilityScript != null)
        {
            abilityCooldownTimers[invisibilityScriptIndex] = Fix.Zero;
        }
    }

    /// <summary>
    /// Enters ragdoll for ragdollDuration seconds. The horizontal speed is divided by 1.5, so (6,
    /// 4) becomes (4, 4). The body's right axis is turned toward the undivided speed, and a zero
    /// speed leaves the orientation unchanged.
    /// </summary>
    public void ApplyRagDoll(Fix ragdollDuration, Vec2 speed, bool goFast, bool resetAnimation = true, MagnetGun magnet = null)
    {
        if (resetAnimation)
        {
            if (goFast)
            {
                bodyAnimator.beginAnimation(animData.GetAnimation("ragdollFast"));
            }
            else
            {
                bodyAnimator.beginAnimation(animData.GetAnimation("ragdollSlow"));
            }
        }

        currentState = State.ragdoll;
        ragDollSpeed = speed;
        ragDollSpeed.x /= (Fix) 3 / (Fix)2;
        this.ragdollDuration = ragdollDuration;
        timeInRagdoll = Fix.Zero;

        body.selfImposedVelocity = ragDollSpeed;

        Vec2 relativeRagdollDir = Vec2.NormalizedSafe(speed);

        if (relativeRagdollDir != Vec2.zero)
        {
            body.fixtrans.right = relativeRagdollDir;
        }
    }

    Fix timeInRagdoll = Fix.Zero;

    private Fix prevInput = Fix.Zero;

    /// <summary>
    /// Tells the previous live holder that the item was taken before storing the new holder.
    /// </summary>
    public void MagnetSteal(MagnetGun magnet)
    {
        if (magnetHolder != null && !magnetHolder.IsDestroyed)
        {
            magnetHolder.OnItemWasStolen();
        }
        magnetHolder = magnet;
    }

    /// <summary>
    /// Called once per simulation tick. It finishes ragdolls, drops a destroyed ground, runs
    /// OldUpdate, applies swallow growth and invisibility, then moves the body in normal states.
    /// </summary>
    public override void UpdateSim(Fix simDeltaTime)
    {
        Player p = PlayerHandler.Get().GetPlayer(playerNumber);

        if (currentState == State.ragdoll)
        {
            timeInRagdoll += GameTime.FixedDeltaTime(GetPlayerId(), simDeltaTime);
        }
        // Ragdoll ends once the time strictly exceeds the duration. Its self-imposed velocity is
        // moved into external velocity, so momentum carries into the fall.
        if (currentState == State.ragdoll && timeInRagdoll > ragdollDuration)
        {
            magnetHolder = null;
            body.externalVelocity += body.selfImposedVelocity;
            body.selfImposedVelocity = Vec2.zero;
            EnterFall(spriteRen.sprite);
        }
        if (playerPhysics.IsGrounded())
        {
            // A ground that was removed ungrounds the body and resets its rotation before input
            // runs.
            if (playerPhysics.getAttachedGround() == null || playerPhysics.getAttachedGround().IsDestroyed)
            {
                body.rotation = Fix.Zero;
                playerPhysics.UnGround(false, true);
            }
        }

        OldUpdate(simDeltaTime);

        if(swallowing)
        {
            // Scale grows by scaleIncreaseOnNom every tick between Swallow and FinishEating,
            // except while time is stopped for this player.
            if(!GameTime.IsTimeStoppedFor(playerNumber))
            {
                p.Scale += scaleIncreaseOnNom;
            }
        }


        if (!p.isInvisible && wasInvisible)
        {
            invisibiltyEnded();
        }
        wasInvisible = p.isInvisible;

        hurtBox.Scale = p.Scale;

        // Movement runs only after spawning and outside nothing, biting and ragdoll.
        if (currentState != State.nothing && currentState != State.biting && currentState != State.ragdoll && hasSpawned)
        {
            playerPhysics.Move(inputVector, simDeltaTime, true);
            // While swinging on an enabled rope in the air, horizontal input adds a sideways swing
            // force.
            if(!playerPhysics.IsGrounded() && body.ropeBody != null && body.ropeBody.enabled)
            {
                body.extraSwingForce = new Vec2(inputVector.x * extraSwingForce, Fix.Zero);
            }

            // Uses raw simDeltaTime, so more than 3 seconds of moonwalking awards the achievement
            // to a local player.
            if (!AchievementHandler.IsAchieved(AchievementHandler.AchievementEnum.MoonwalkLikeABoss) && currentState == State.run)
            {
                bool positive = playerPhysics.groundedSpeed > 0;
                bool faceRight = isFacingRight();
                if ((!positive && faceRight) || (positive && !faceRight))
                {
                    timeSpentMoonwalking += simDeltaTime;
                    if (timeSpentMoonwalking > 3 && p.IsLocalPlayer)
                    {
                        AchievementHandler.TryAwardAchievement(AchievementHandler.AchievementEnum.MoonwalkLikeABoss);
                    }
                }
                else
                {
                    timeSpentMoonwalking = Fix.Zero;
                }
            }

            animationSpeedContainer.UpdateWithBody(body);
        }
    }

    private void setStateToIdle()
    {
        currentState = State.idle;
    }
    /// <summary>
    /// Contacts are ignored while the hurt box is disabled or the body is frozen, which happens
    /// during spawning and reviving.
    /// </summary>
    private void attachToGround(RaycastInformation collision)
    {
        if(!hurtBox.enabled || !body.simulated) return;
        StickyRoundedRectangle attachedGround = collision.pp.fixTrans.GetComponent<StickyRoundedRectangle>();
        attachToGround(attachedGround);
    }

    /// <summary>
    /// Plays the land animation, then idle, and returns to idle state. A ground with a downward
    /// normal flips facing.
    /// </summary>
    private void attachToGround(StickyRoundedRectangle attachedGround)
    {
        currentState = State.land;

        bodyAnimator.beginAnimThenPlayAnim(animData.GetAnimation("land"), animData.GetAnimation("idle"), setStateToIdle);
        AudioManager.Get().Play("slimeLand" + playerNumber);

        if(attachedGround.currentNormal(body).y < 0)
        {
            flipTrans.flipFacing();
        }
    }

    /// <summary>
    /// Resolves the victim either directly or through the ability standing in for it. An
    /// invulnerable target cancels the bite, and otherwise the bite animation leads to Chew.
    /// </summary>
    public void Bite(PlayerCollision victim)
    {
        SlimeController sc = victim.GetComponent<SlimeController>();
        AbilityMonoBehaviour abCont = victim.GetComponent<AbilityMonoBehaviour>();

        if(sc != null && !sc.IsDestroyed)
        {
            playerToEat = sc;
        }
        else if(abCont != null && !abCont.IsDestroyed)
        {
            playerToEat = abCont.GetSlimeController();
        }

        if(playerToEat == null || playerToEat.IsDestroyed) return;

        PlayerCollision pcol = playerToEat.GetActivePlayerCollision();

        if(pcol != null && !pcol.IsDestroyed)
        {
            PlayerCollision col = playerToEat.GetActivePlayerCollision();
            if(col != null && !col.IsDestroyed)
            {
                if(col.IsInvulnerable) return;
            }
        }

        AudioManager.Get().Play("bite");

        currentState = State.biting;
        bodyAnimator.beginAnimThenDoAction(animData.GetAnimation("bite"), Chew);
    }

    /// <summary>
    /// Kills the target through its active collision, crediting this player with cause Eaten. It
    /// awards the first-eat achievement and, at exactly three eaten this round, the second one. The
    /// chew animation runs even if the target is gone.
    /// </summary>
    public void Chew()
    {
        PlayerCollision pcol = playerToEat?.GetActivePlayerCollision();

        if(pcol != null && !pcol.IsDestroyed)
        {
            playerToEat.GetActivePlayerCollision()?.killPlayer(playerNumber, false, false, CauseOfDeath.Eaten);
            Player p = PlayerHandler.Get().GetPlayer(playerNumber);
            ++p.playersEatenCountThisRound;

            if(!AchievementHandler.IsAchieved(AchievementHandler.AchievementEnum.EatAPlayer) && p.IsLocalPlayer)
            {
                AchievementHandler.TryAwardAchievement(AchievementHandler.AchievementEnum.EatAPlayer);
            }

            if(!AchievementHandler.IsAchieved(AchievementHandler.AchievementEnum.Eat3Players) && p.IsLocalPlayer && p.playersEatenCountThisRound == 3)
            {
                AchievementHandler.TryAwardAchievement(AchievementHandler.AchievementEnum.Eat3Players);
            }
        }

        bodyAnimator.beginAnimThenDoAction(animData.GetAnimation("chew"), Swallow);
    }

    /// <summary>
    /// Starts the growth that UpdateSim applies each tick, until the swallow animation ends.
    /// </summary>
    public void Swallow()
    {
        AudioManager.Get().Play("swallow");
        bodyAnimator.beginAnimThenDoAction(animData.GetAnimation("swallow"), () => {FinishEating();} );
        swallowing = true;
    }

    /// <summary>
    /// Ends the eating chain, stops growth and returns to idle.
    /// </summary>
    public void FinishEating()
    {
        currentState = State.idle;
        swallowing = false;
        bodyAnimator.beginAnim(animData.GetAnimation("idle"));
    }

    public void SetPlayerId(int id) { playerNumber = id; }

    /// <summary>
    /// Scales every push applied to overlapping players in OnCollide.
    /// </summary>
    public Fix pushOverlappingPlayersStr = Fix.One;

    /// <summary>
    /// Responds only to the Player layer. A bite needs this slime grounded, not already biting,
    /// time running, a large enough scale lead and a target on another team.
    /// </summary>
    public void OnCollide(CollisionInformation collision)
    {
        if (LayerMask.NameToLayer("Player") == collision.layer)
        {
            FixTransform oFix = collision.colliderPP.fixTrans;
            if(currentState != State.biting && playerPhysics.IsGrounded() && oFix != null && !GameTime.IsTimeStoppedFor(playerNumber) && (body.fixtrans.Scale - oFix.Scale) >= scaleDiffBeforeNomNom)
            {
                PlayerCollision otherPlayerCol = oFix.GetComponent<PlayerCollision>();

                if(otherPlayerCol != null) // might be a dead player
                {
                    if(PlayerHandler.Get().GetPlayer(otherPlayerCol.GetPlayerId()).Team != PlayerHandler.Get().GetPlayer(playerNumber).Team)
                    {
                        Bite(otherPlayerCol);
                    }
                }
            }

            Vec2 diff = (body.position - oFix.position);
            // Holds the plain distance, so it is compared with the radius directly. Example: diff
            // (0.3, 0.4) gives 0.5; within a radius of 1, the push direction becomes (0.6, 0.8).
            Fix distsqr = Vec2.Magnitude(diff);

            Debug.DrawLine(body.position.ToVector2(), oFix.position.ToVector2(), Color.red);

            if (distsqr != 0 && distsqr < playerPhysics.radius)
            {
                diff /= distsqr;
                playerPhysics.AddForce(diff * pushOverlappingPlayersStr);
                return;
            }
            else if (distsqr == 0)
            {
                PlayerBody otherBody = collision.colliderPP.fixTrans.GetComponent<PlayerBody>();

                Vec2 push = Vec2.MulByI(body.up) / 10;

                // The sign comes from comparing hierarchy numbers, so the two overlapping bodies
                // are pushed in opposite directions.
                if (collision.pp.hierarchyNumber - collision.colliderPP.hierarchyNumber < 0)
                {
                    playerPhysics.AddForce(push * pushOverlappingPlayersStr);
                }
                else
                {
                    playerPhysics.AddForce(-push * pushOverlappingPlayersStr);
                }
            }
        }
    }

}
