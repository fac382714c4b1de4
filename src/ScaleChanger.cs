/*
 * Each simulation tick, grows or shrinks one target by a fixed-point animation curve's value, and
 * destroys its own game object once the curve's duration has passed or the collider is missing or
 * destroyed. With no player set, the delta goes to the spell if present, otherwise to the
 * collider's scale; otherwise only the player is scaled.
 */
using BoplFixedMath;
using System;
using UnityEngine;

public class ScaleChanger : MonoUpdatable
{
    private void Awake()
    {
        Updater.RegisterUpdatable(this);
    }

    public override void Init()
    {
    }

    public override void UpdateSim(Fix SimDeltaTime)
    {
        if (this.timePassed > Tools.Duration(this.scaleAnimation) || this.victim == null || this.victim.IsDestroyed)
        {
            Updater.DestroyFix(base.gameObject);
            return;
        }
        if (this.player == null)
        {
            if (GameTime.IsTimeStopped())
            {
                return;
            }
            this.timePassed += SimDeltaTime;
            if (this.victim.GetPhysicsParent().fixTrans != null)
            {
                Fix fix = Fix.Zero;
                // A positive inverse mass that, times scale, exceeds the threshold marks a light
                // object and selects the small multiplier; infinite mass (zero inverse mass)
                // always uses the plain multiplier.
                if (this.victim.GetBody().inverseMass > 0L && this.victim.GetBody().inverseMass * this.victim.Scale > this.inverseMassBeforeConsideredBig)
                {
                    fix = this.scaleAnimation.Evaluate(this.timePassed) * this.smallNonPlayersMultiplier;
                }
                else
                {
                    fix = this.scaleAnimation.Evaluate(this.timePassed) * this.multiplier;
                }
                if (this.spell != null)
                {
                    this.spell.AddScale(fix);
                    return;
                }
                this.victim.Scale += fix;
                return;
            }
        }
        else
        {
            if (GameTime.IsTimeStopped() && !this.player.isProtectedFromTimeStop)
            {
                return;
            }
            // The curve is sampled before the timer advances, so the first tick reads time zero.
            this.player.Scale += this.scaleAnimation.Evaluate(this.timePassed) * this.PlayerMultiplier;
            this.timePassed += SimDeltaTime;
        }
    }

    public AnimationCurveFixed scaleAnimation;

    public Fix multiplier;

    public Fix PlayerMultiplier;

    public Fix smallNonPlayersMultiplier;

    public Fix inverseMassBeforeConsideredBig;

    public IPhysicsCollider victim;

    public Player player;

    private Fix timePassed;

    [NonSerialized]
    public ISpell spell;
}
