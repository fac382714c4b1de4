/*
 * Runs a smoke cloud whose collision circle grows with its entry animation. An explosion that hits
 * it with igniteFlammables set ignites it. After a random delay it spawns its own explosion at its
 * position, with the same scale and owner, then destroys itself. Init starts the cloud: it plays
 * the "enter" animation, then Loop switches to "loop". UpdateSim sets the radius on every tick and
 * counts down the detonation.
 */
using UnityEngine;
using BoplFixedMath;


public class FlammableSmoke : MonoUpdatable, ICollisionCallback {
    public Explosion ExplosionPrefab;
    public AnimationData animData;

    /// <summary>
    /// One radius per entry-animation frame. The last entry is the radius kept while looping.
    /// </summary>
    public Fix[] SmokeRadius;

    public Fix maxDetonationDelay = (Fix)0.5f;
    public Fix minDetonationDelay = (Fix)0.5f;
    private Fix detonationDelay;

    private Item item;


    /// <summary>
    /// A negative value means not ignited. Ignite sets it to zero, which starts the countdown in
    /// UpdateSim.
    /// </summary>
    private Fix timeSinceDetonated = -1;

    private SpriteAnimator spriteAnimator;
    private SpriteRenderer childSpriteRen;
    private DPhysicsCircle circleCollider;
    private FixTransform fixTrans;

    private bool enter = false;

    public void SetPlayerOwnerId(int id) {
        item.OwnerId = id;
    }

    void Awake() {
        Updater.RegisterUpdatable(this);
        item = GetComponent<Item>();
        spriteAnimator = GetComponent<SpriteAnimator>();
        circleCollider = GetComponent<DPhysicsCircle>();
        circleCollider.RegisterCollisionCallback(this);
        fixTrans = GetComponent<FixTransform>();
        // Starts at the first frame's radius, scaled like the collider.
        circleCollider.radius = SmokeRadius[0] * circleCollider.Scale;

        childSpriteRen = transform.GetChild(0).GetComponent<SpriteRenderer>();
        childSpriteRen.sprite = animData.GetAnimation("enter")[0].sprite;
        GetComponent<SpriteRenderer>().sprite = childSpriteRen.sprite;
    }

    public override void Init() {
        enter = true;
        spriteAnimator.beginAnimThenDoAction(animData.GetAnimation("enter"), Loop);
        childSpriteRen.sprite = spriteAnimator.getCurrentSprite();

        // The delay is drawn again on each Init, so each cloud detonates after its own delay.
        detonationDelay = Updater.RandomFix(minDetonationDelay, maxDetonationDelay);
        timeSinceDetonated = -1;
    }

    void Loop() {
        enter = false;
        spriteAnimator.beginAnimation(animData.GetAnimation("loop"));
    }

    public override void UpdateSim(Fix simDeltaTime) {
        // While entering, the radius follows the frames shown so far: after three frames it uses
        // SmokeRadius[2]. Once looping, it uses the last entry.
        var i = enter ? spriteAnimator.getNumberOfPassedSprites() - 1 : SmokeRadius.Length - 1;
        circleCollider.radius = SmokeRadius[i] * circleCollider.Scale;
        childSpriteRen.sprite = spriteAnimator.getCurrentSprite();
        if (timeSinceDetonated >= 0) {
            // Scaled by the player time scale, so slowed time also delays the detonation.
            timeSinceDetonated += simDeltaTime * GameTime.PlayerTimeScale;
            if (timeSinceDetonated > detonationDelay) {
                Explosion explosion = FixTransform.InstantiateFixed(ExplosionPrefab, fixTrans.position);
                explosion.GetComponent<IPhysicsCollider>().Scale = circleCollider.Scale;
                AchievementHandler.RegisterSmokeExplosion(item.OwnerId);
                explosion.PlayerOwnerId = item.OwnerId;
                Updater.DestroyFix(gameObject);
            }
        }
    }

    public void Ignite() {
        timeSinceDetonated = Fix.Zero;
        // Disabling the collider stops later explosions from calling Ignite again and resetting
        // the countdown.
        circleCollider.enabled = false;
    }


    public void OnCollide(CollisionInformation collision) {
        var explosion = collision.colliderPP.fixTrans.GetComponent<Explosion>();

        if (explosion != null && !explosion.IsDestroyed && explosion.igniteFlammables) {
            Ignite();
        }
    }
}
