/*
 * Drives a short-lived explosion hitbox and the camera shake it causes. Init re-fetches any
 * missing references, turns the hitbox on, adds camera trauma and plays the first explosion
 * animation, destroying the object when it finishes. With hitBoxActiveOnlyFirstFrame set, the
 * hitbox is on for the first sim tick and is turned off on the next.
 */
using UnityEngine;
using BoplFixedMath;

public class Explosion : MonoUpdatable
{
    IPhysicsCollider hitbox;
    private ShakableCamera cam;
    private SpriteAnimator spriteAnim;
    public float cameraShakeTrauma;
    public AnimationData explosionAnimation;

    public bool canHurtOwner = true;
    public bool hitBoxActiveOnlyFirstFrame = true;
    public bool igniteFlammables = true;
    private bool isOnFirstFrame = true;

    public int PlayerOwnerId { get; set; }

    private void ActivateHitBox()
    {
        hitbox.enabled = true;
        cam.AddTrauma(cameraShakeTrauma);
    }

    private void DeactivateHitBox()
    {
        hitbox.enabled = false;
    }

    public override void Init()
    {
        isOnFirstFrame = true;
        // Missing references are fetched again here in case Init runs before they are set.
        if (hitbox == null)
        {
            hitbox = GetComponent<IPhysicsCollider>();
        }
        if (cam == null)
        {
            cam = Camera.main.transform.parent.GetComponent<ShakableCamera>();
        }
        ActivateHitBox();
        if (explosionAnimation != null)
        {
            spriteAnim.beginAnimThenDoAction(explosionAnimation.animations[0].animation, SelfDestruct);
        }
    }

    private void SelfDestruct()
    {
        Updater.DestroyFix(this.gameObject);
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        // The first tick after Init only clears the flag, so the hitbox overlaps for exactly one
        // sim tick before it is turned off.
        if (hitBoxActiveOnlyFirstFrame && !isOnFirstFrame)
        {
            DeactivateHitBox();
        }

        isOnFirstFrame = false;
    }
    private void Awake() 
    {
        Updater.RegisterUpdatable(this);
        hitbox = GetComponent<IPhysicsCollider>();
        cam = Camera.main.transform.parent.GetComponent<ShakableCamera>();
        spriteAnim = GetComponent<SpriteAnimator>();
    }
}
