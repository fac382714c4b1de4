/*
 * Turns a collision into a one-off visual. On any collision not on the RigidBodyAffector layer, it
 * spawns the effect prefab at this object's position and optionally copies this sprite's material
 * onto it. It then plays an optional sound and destroys this object through the Updater. The
 * simulation update does nothing and IsEnabled reports false, so all work happens in the collision
 * callback.
 */
using BoplFixedMath;
using UnityEngine;

public class SpawnEffectOnCol : MonoUpdatable, ICollisionCallback
{
    public GameObject nonDeterministic_collisionEffect;
    public string soundEffectOnCol;
    public bool useSpriteRendererMaterialForEffect = true;

    SpriteRenderer spriteRen;
    IPhysicsCollider physCol;

    private void Awake() {
        Updater.RegisterUpdatable(this); 
        spriteRen = GetComponent<SpriteRenderer>();
        // physCol must be fetched before RegisterCollisionCallback is called on it below.
        physCol = GetComponent<IPhysicsCollider>();
        
        Updater.RegisterUpdatable(this);
        physCol.RegisterCollisionCallback(this);
    }

    public void OnCollide(CollisionInformation collision) {
        if (collision.layer == LayerMask.NameToLayer("RigidBodyAffector"))
            return;
        
        var eff = Instantiate(nonDeterministic_collisionEffect, transform.position, Quaternion.identity);

        if (useSpriteRendererMaterialForEffect)
        {
            var renEff = eff.GetComponent<SpriteRenderer>();
            renEff.material = spriteRen.material;
        }

        eff.transform.localScale = new Vector3(1, 1, 1);

        if (!string.IsNullOrEmpty(soundEffectOnCol))
        {
            AudioManager.Get().Play(soundEffectOnCol);
        }

        Updater.DestroyFix(gameObject);
    }

    public override void Init() {}
    public override void UpdateSim(Fix SimDeltaTime) {}
    public override bool IsEnabled() => false;
}
