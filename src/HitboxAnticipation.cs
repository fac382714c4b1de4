/// <summary>
/// Delays an explosion's hitbox. The collider is disabled in Awake and enabled again once the
/// accumulated time, scaled by PlayerTimeScale, strictly exceeds timeBeforeActivatedHitbox, which
/// is 0.5 by default.
/// </summary>
public class HitboxAnticipation : MonoUpdatable {
    [UnityEngine.SerializeField]
    private BoplFixedMath.Fix timeBeforeActivatedHitbox = (BoplFixedMath.Fix)0.5f;
    private BoplFixedMath.Fix timePassed = 0;
    [UnityEngine.SerializeField]
    private UnityEngine.AnimationCurve ScaleAnimation;
    private int OwnerId;
    private IPhysicsCollider physCollider;
    private UnityEngine.SpriteRenderer spriteRen;

    public override void Init() {
    }

    private void Awake() {
        Updater.RegisterUpdatable(this);
        this.OwnerId = base.GetComponent<Explosion>().PlayerOwnerId;
        this.physCollider = base.GetComponent<IPhysicsCollider>();
        this.physCollider.enabled = false;
        this.spriteRen = base.GetComponent<UnityEngine.SpriteRenderer>();
    }

    public override void UpdateSim(BoplFixedMath.Fix simDeltaTime) {
        // During a time stop the scale is near zero, which stalls this delay and keeps the hitbox
        // inactive.
        timePassed += simDeltaTime*GameTime.PlayerTimeScale;
        if (timePassed > timeBeforeActivatedHitbox) {
            physCollider.enabled = true;
        }
    }
}
