/// <summary>
/// Makes a grenade explode on contact. It registers as the collision callback of its own collider
/// and chooses by the other collider's layer whether to detonate. Detonating spawns the Explosion
/// prefab at the grenade's fixed position, copies the collider scale and the item's owner id onto
/// it, then destroys the grenade. A gusted grenade that touches a player can also award the gust
/// achievement. UpdateSim is empty and IsEnabled returns false, so the work happens in OnCollide
/// and Detonate.
/// </summary>
public class GrenadeExplode : MonoUpdatable, IGrenadeDetonation, ICollisionCallback {
    public Explosion explosion;
    private Item item;
    private Grenade grenade;
    private IPhysicsCollider hitbox;
    private FixTransform fixTrans;
    [UnityEngine.HideInInspector]
    public int hasBeenGustedBy = -1;

    private void Awake() {
        Updater.RegisterUpdatable(this);
        this.fixTrans = base.GetComponent<FixTransform>();
        this.item = base.GetComponent<Item>();
        this.grenade = base.GetComponent<Grenade>();
        this.hitbox = base.GetComponent<IPhysicsCollider>();
        this.hitbox.RegisterCollisionCallback(this);
    }

    public void Detonate() {
        Explosion explosion = FixTransform.InstantiateFixed<Explosion>(this.explosion, this.fixTrans.position);
        // A resized grenade yields an explosion collider of the same scale.
        explosion.GetComponent<IPhysicsCollider>().Scale = this.hitbox.Scale;
        explosion.PlayerOwnerId = this.item.OwnerId;
        Updater.DestroyFix(base.gameObject);
    }

    public void SetThrower(ThrowItem2 thrower) {
    }

    public void OnCollide(CollisionInformation collision) {
        if (collision.layer == UnityEngine.LayerMask.NameToLayer("Player")) {
            IPlayerIdHolder playerIdHolder = collision.colliderPP.fixTrans.GetComponent<IPlayerIdHolder>();
            if (playerIdHolder != null) {
                // The achievement needs a gusted grenade to touch someone other than its owner;
                // online, only the local gusting player earns it, while offline it is attempted
                // every time.
                if (this.hasBeenGustedBy != -1 && this.item.OwnerId != playerIdHolder.GetPlayerId()) {
                    if (GameLobby.isOnlineGame) {
                        Player player = PlayerHandler.Get().GetPlayer(this.hasBeenGustedBy);
                        if (player != null && player.IsLocalPlayer) {
                            AchievementHandler.TryAwardAchievement(AchievementHandler.AchievementEnum.GustAGrenadeIntoAPlayer);
                        }
                    } else {
                        AchievementHandler.TryAwardAchievement(AchievementHandler.AchievementEnum.GustAGrenadeIntoAPlayer);
                    }
                }

                // The grenade explodes on a non-owner, or on the owner once DetonatesOnOwner is
                // set, except while it is held and the touched hurtbox matches the holder's
                // hurtbox by hierarchy number.
                if ((this.item.OwnerId != playerIdHolder.GetPlayerId() || this.grenade.DetonatesOnOwner) && (!this.grenade.body.IsBeingHeld() || this.grenade.body.magnetGunHolder.hurtbox.HierarchyNumber != collision.colliderPP.hierarchyNumber)) {
                    this.Detonate();
                    return;
                }
            }
        } else if (collision.layer == UnityEngine.LayerMask.NameToLayer("Projectile")) {
            Projectile projectile = collision.colliderPP.fixTrans.GetComponent<Projectile>();
            // Only projectiles with IgnitesExplosives set it off; other projectiles pass without
            // effect.
            if (projectile != null) {
                if (projectile.IgnitesExplosives) {
                    this.Detonate();
                    return;
                }
            }
        } else if (collision.layer == UnityEngine.LayerMask.NameToLayer("Explosion")) {
            // Touching any explosion detonates the grenade, so blasts can chain.
            this.Detonate();
        }
    }

    public override void Init() {
    }

    public override bool IsEnabled() {
        return false;
    }

    public override void UpdateSim(BoplFixedMath.Fix SimDeltaTime) {
    }
}
