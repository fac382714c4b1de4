/*
 * Runs a floating ability pickup that hovers, wobbles and periodically changes to a random ability
 * until a slime touches it. InitPickup launches it with its hitbox off and its sprite faded.
 * UpdateSim turns the hitbox back on after disabledSeconds and swaps the ability every
 * SwapAbilityPeriod. A scale pulse and a vibration are timed within that cycle, and the hover
 * force grows weaker with height above the ground or water. On collision with a slime, a disabled
 * copy of the ability is handed to that slime and the pickup is destroyed.
 */
using UnityEngine;
using BoplFixedMath;

public class DynamicAbilityPickup : MonoUpdatable, ICollisionCallback
{
    SpriteRenderer spriteRen;
    DPhysicsCircle hitbox;
    BoplBody body;
    GameObject abilityPrefab;
    public NamedSpriteList abilityIcons;
    public NamedSpriteList abilityIcons_demo;

    Fix timePassed = Fix.Zero;

    public Fix UpForce = Fix.One;
    public Fix wobbleSpeed = (Fix)10;
    public Fix hoverHeight = (Fix)0.1f;
    public Fix wobbleAmount = (Fix)3;

    public Fix launchForce = (Fix)1000f;
    public Fix disabledSeconds = (Fix)1f;

    public Fix SwapAbilityPeriod = (Fix)10f;

    public Fix gravity = (Fix)40;

    public bool initSelf;


    public AnimationCurveFixed scaleAnimOnAbilitySwap;

    Fix timeSinceAbilitySwap;

    public override void Init()
    {
        // A pickup placed in the scene finds its prefab by matching its current sprite against the
        // icon list, then launches straight up.
        if (initSelf) 
        {
            for (int i = 0; i < abilityIcons.sprites.Count; i++)
            {
                if (abilityIcons.sprites[i].sprite == spriteRen.sprite)
                {
                    InitPickup(abilityIcons.sprites[i].associatedGameObject, abilityIcons.sprites[i].sprite, Vec2.up);
                    break;
                }
            }
        }
        timeSinceAbilitySwap = Fix.Zero;
        prevVibrationPos = Vec2.zero;
    }

    void Awake()
    {
        Updater.RegisterUpdatable(this);
        spriteRen = GetComponent<SpriteRenderer>();


        hitbox = GetComponent<DPhysicsCircle>();
        hitbox.RegisterCollisionCallback(this);
        body = GetComponent<BoplBody>();
    }


    void Update()
    {
        // Only draws debug lines of the swap timers; the simulation runs in UpdateSim.
        Fix timeSinceTimeSwapCycle = (timeSinceAbilitySwap + SwapAbilityPeriod - animTimingOffset) % SwapAbilityPeriod;

        Debug.DrawLine(Vector3.zero, Vector3.right * (float)timeSinceAbilitySwap, Color.red);
        Debug.DrawLine(Vector3.up, Vector3.up + Vector3.right * (float)timeSinceTimeSwapCycle, Color.magenta);
    }




    public override void UpdateSim(Fix simDeltaTime)
    {
        // During a time stop the pickup is frozen and its timers pause.
        if (GameTime.IsTimeStopped())
        {
            body.velocity = Vec2.zero;
        }
        else
        {
            timePassed += simDeltaTime;
            timeSinceAbilitySwap += simDeltaTime;
        }

        //Enable hitbox after given time:
        if (timePassed >= disabledSeconds && !hitbox.enabled)
        {
            hitbox.enabled = true;

            var c = spriteRen.color;
            //alpha
            c.a = 1;
            spriteRen.color = c;
        }

        //Swap Ability Over Time
        if (timeSinceAbilitySwap > SwapAbilityPeriod)
        {
            timeSinceAbilitySwap = Fix.Zero;
            SwapToRandomAbility();
        }

        //Scale animation for ability swap time proximity
        Fix timeSinceTimeSwapCycle = (timeSinceAbilitySwap + SwapAbilityPeriod - animTimingOffset) % SwapAbilityPeriod;

        Fix sizeChange = scaleAnimOnAbilitySwap.Evaluate(timeSinceTimeSwapCycle);

        float newScale = (float)body.Scale + (float)sizeChange;
        transform.localScale = new Vector3(newScale, newScale, 1);


        //Vibrate over time
        
        if ((timeSinceAbilitySwap + SwapAbilityPeriod - vibrateTimingOffset) % SwapAbilityPeriod > (SwapAbilityPeriod - vibrationDuration))
        {
            body.position -= prevVibrationPos;
            prevVibrationPos = Updater.RandomInsideUnitCircle() * vibrationStr;
            body.position += prevVibrationPos;
        }

        // On space levels the fallback floor is pushed far down, to -1000.
        Fix currentHeight = Constants.WATER_HEIGHT;

        if (Constants.isSpaceLevel) 
        {
            currentHeight = (Fix)(-1000);
        }

        Fix distance;
        Fix distToCeiling = body.position.y - currentHeight;

        RaycastInformation groundHit = DetPhysics.Get().RaycastToClosestRoundedRect(hitbox.position, Vec2.down, (Fix)10000000L);


        // Uses the distance to the nearest surface below; if the ray hits nothing, the height
        // above the fallback floor is used.
        distance =  groundHit ? groundHit.nearDist : distToCeiling;

        // Within 0.5 of the surface, velocity is damped by 5% each tick.
        if (distance < (Fix)0.5f)
        {
            body.velocity *= (Fix)0.95f;
        }


        // Lift is UpForce divided by the distance, with the distance floored at 1. For example,
        // UpForce 1 gives 0.25 at distance 4, and 1 at any distance under 1.
        Fix effectiveDist = Fix.Max(distance, Fix.One);
        Fix wobbleOffset = Fix.Sin(Updater.SimTimeSinceLevelLoaded * wobbleSpeed) * wobbleAmount;


        body.velocity += Vec2.down * gravity * simDeltaTime;
        body.AddForce(wobbleOffset * Vec2.up + Vec2.up * (UpForce / effectiveDist));
    }

    public void SwapToRandomAbility()
    {
        NamedSprite randomAbility = RandomAbility.GetRandomAbilityPrefab(abilityIcons, abilityIcons_demo, spriteRen.sprite);
        spriteRen.sprite = randomAbility.sprite;
        abilityPrefab = randomAbility.associatedGameObject;
    }

    public void InitPickup(GameObject abilityPrefab, Sprite playerIcon, Vec2 launchDirection)
    {
        this.abilityPrefab = abilityPrefab;
        spriteRen.sprite = playerIcon;

        if (hitbox.manuallyCallInit)
        {
            hitbox.ManualInit();
        }

        // The hitbox stays off and the sprite stays at 0.75 alpha until disabledSeconds pass, so a
        // fresh pickup can't be grabbed straight away.
        hitbox.enabled = false;

        var c = spriteRen.color;
        c.a = 0.75f;
        spriteRen.color = c;


        body.AddForce(launchDirection * launchForce, ForceMode2D.Impulse);
    }

    public void OnCollide(CollisionInformation collision)
    {
        // Weapon hits are ignored; only a collider carrying a SlimeController collects the pickup.
        if (collision.layer != LayerMask.NameToLayer("weapon"))
        {
            SlimeController p = collision.colliderPP.fixTrans.GetComponent<SlimeController>();
            if (p)
            {

                // The ability is instantiated inactive and handed to the slime along with the icon
                // and prefab.
                AbilityMonoBehaviour a = FixTransform.InstantiateFixed(abilityPrefab, Vec2.zero).GetComponent<AbilityMonoBehaviour>();
                a.gameObject.SetActive(false);

                p.AddAdditionalAbility(a, spriteRen.sprite, abilityPrefab);
                Updater.DestroyFix(this.gameObject);

            }
        }
    }

    private Vec2 prevVibrationPos;
    public Fix vibrationStr;
    public Fix vibrationDuration;
    public Fix animTimingOffset;
    public Fix vibrateTimingOffset;

    public Fix pushAwayFromOtherWeaponsStr;
   
}
