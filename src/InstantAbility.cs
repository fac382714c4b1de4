/// <summary>
/// Defines the abstract ability contract and an instant implementation. AbilityMonoBehaviour
/// declares what a caster needs: enter and exit, cooldown, castability and the cooldown flags.
/// InstantAbility does all its work inside EnterAbility. It stores the caster's info, briefly
/// activates its object, moves it to the caster, invokes the enter event, spawns the effect and
/// plays the cast sound, then deactivates again. Exiting only hides the object, and the cooldown is
/// a serialized value that SetCoolDown can replace.
/// </summary>
public abstract class AbilityMonoBehaviour : MonoUpdatable {
    public bool OnlyCastableOnGround;

    public abstract void EnterAbility(PlayerInfo playerInfo, System.Action<AbilityExitInfo> onExitAbility);

    public abstract void ExitAbility(AbilityExitInfo info);

    public abstract BoplFixedMath.Fix GetCooldown();

    public abstract bool IsInstant();
    public abstract bool IsCastable(Player player);

    public abstract bool IsRope { get; }
    public abstract bool CooldownStoppedDuringTimeStop { get; }
    public abstract bool IgnoreNextCooldown { get; }

    public abstract void UpdateCooldowns(PlayerBody playerBody);

    public abstract PlayerCollision GetPlayerCollision();

    public abstract SlimeController GetSlimeController();
}

/// <summary>
/// GetPlayerId reads playerInfo, which EnterAbility fills, so the id reflects the most recent
/// caster.
/// </summary>
public class InstantAbility : AbilityMonoBehaviour, IPlayerIdHolder {
    [UnityEngine.SerializeField]
    private BoplFixedMath.Fix cooldown = 1;

    public override bool IsRope => this.isHookshot;

    public override bool CooldownStoppedDuringTimeStop => cooldownStoppedDuringTimeStop;

    public override bool IgnoreNextCooldown => ignoreNextCooldown;

    public override PlayerCollision GetPlayerCollision() {
        // No player collision for instant ability
        return null;
    }

    public override SlimeController GetSlimeController() {
        return slimeController;
    }

    /// <summary>
    /// Only hookshot abilities forward cooldown updates, to the HookshotInstant found in Awake; the
    /// null-conditional call covers a missing component.
    /// </summary>
    public override void UpdateCooldowns(PlayerBody playerBody) {
        if(IsRope)
            hookshotInstant?.UpdateCooldowns(playerBody);
    }

    public UnityEngine.GameObject EffectOnEnter;

    public UnityEngine.Events.UnityEvent funcOnEnter;
    public string AudioOnCast;
    
    [System.NonSerialized]
    public PlayerInfo playerInfo; //material and id of the player using this ability
    
    private FixTransform fixTrans;
    public bool isHookshot;
    public bool cooldownStoppedDuringTimeStop;
    [System.NonSerialized]
    public bool ignoreNextCooldown;

    private SlimeController slimeController;
    private HookshotInstant hookshotInstant;
    public bool isInvisibilty = false;

    private void Awake() {
        Updater.RegisterUpdatable(this);
        // The field is NonSerialized, so Awake sets it explicitly.
        this.ignoreNextCooldown = false;

        if (isHookshot) {
            // The component is looked up only when isHookshot is set; otherwise hookshotInstant
            // stays null.
            this.hookshotInstant = base.GetComponent<HookshotInstant>();
        }
        
        this.fixTrans = base.GetComponent<FixTransform>();
    }

    public override void EnterAbility(PlayerInfo playerInfo, System.Action<AbilityExitInfo> onExitAbility) {
        this.playerInfo = playerInfo;
        // The object stays active only for the length of this call; the last SetActive(false)
        // hides it again before returning.
        base.gameObject.SetActive(true);
        slimeController = playerInfo.slimeController;
        // The ability object and the optional effect are both placed at the caster's position.
        this.fixTrans.position = playerInfo.position;
       
        funcOnEnter?.Invoke();

        if (this.EffectOnEnter != null) {
            FixTransform.InstantiateFixed(this.EffectOnEnter, playerInfo.position);
        }

        // A null or empty sound name skips audio.
        if (!string.IsNullOrEmpty(AudioOnCast)) {
            AudioManager.Get().Play(AudioOnCast);
        }
        
        base.gameObject.SetActive(false);
    }

    public override void ExitAbility(AbilityExitInfo info) {
        base.gameObject.SetActive(false);
    }
    
    public override BoplFixedMath.Fix GetCooldown() {
        return cooldown;
    }
    
    public void SetCoolDown(BoplFixedMath.Fix newCooldown) {
        this.cooldown = newCooldown;
    }

    public UnityEngine.Material GetPlayerMaterial() {
        return this.playerInfo.playerMaterial;
    }

    public int GetPlayerId() {
        return this.playerInfo.playerId;
    }

    public override bool IsInstant() {
        return true;
    }

    public void SetPlayerId(int id) {
        this.playerInfo.playerId = id;
    }

    public override bool IsCastable(Player player) {
        // An invisibility ability cannot be cast by a player who is already invisible; a null
        // player is always allowed.
        if (isInvisibilty && player !=null && player.isInvisible)
            return false;
        
        return true;
    }

     public override void Init() {
    }

    public override void UpdateSim(BoplFixedMath.Fix SimDeltaTime) {
    }
}
