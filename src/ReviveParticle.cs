/*
 * Moves a revive particle toward a RevivePositionIndicator at a speed scaled by the revived
 * player's time step. Arrival is decided by summed path length against the distance measured in
 * InitRevive, not by reaching the point; on arrival it snaps to the target, ends the indicator,
 * plays a sound and a spawn animation that destroys it, and respawns the slime.
 */
using BoplFixedMath;
using Steamworks.Data;
using UnityEngine;

public partial class ReviveParticle : MonoUpdatable, IPlayerIdHolder
{
    RevivePositionIndicator targetIndicator;
    SlimeController slimeContToRevive;

    Fix distanceToTravel;
    Fix distanceTravelled;

    SpriteAnimator spriteAnim;

    FixTransform fixTrans;

    [SerializeField] AnimationData spawnEffect;
    [SerializeField] Fix speed;

    bool hasArrived = false;

    int playerCloneId;

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
    }

    public int GetPlayerId()
    {
        // Without a slime to revive, player 1 is reported.
        if (slimeContToRevive == null) return 1;
        return slimeContToRevive.GetPlayerId();
    }

    public Material GetPlayerMaterial()
    {
        if (slimeContToRevive == null) return null;
        return slimeContToRevive.GetPlayerMaterial();
    }

    public override void Init()
    {
    }

    public void InitRevive(RevivePositionIndicator targetIndicator, SlimeController playerToRevive, int playerCloneId)
    {
        spriteAnim = GetComponent<SpriteAnimator>();
        fixTrans = GetComponent<FixTransform>();
        this.targetIndicator = targetIndicator;
        slimeContToRevive = playerToRevive;
        this.playerCloneId = playerCloneId;

        distanceTravelled = Fix.Zero;
        hasArrived = false;
        distanceToTravel = Vec2.Magnitude(targetIndicator.GetPos() - fixTrans.position);

        Updater.RegisterUpdatable(this);
    }

    public void SetPlayerId(int id)
    {
    }

    public override void UpdateSim(Fix SimDeltaTime)
    {
        if (distanceTravelled <= distanceToTravel)
        {
            Fix startDeltaTime = SimDeltaTime;
            if(slimeContToRevive != null)
            {
                startDeltaTime = GameTime.FixedDeltaTime(slimeContToRevive.playerNumber, SimDeltaTime);
            }
            Vec2 targetPosition = targetIndicator.GetPos();
            // Direction follows the target's current position, but the stop test uses the initial
            // distance: distance 3 with speed 10 and step 0.1 moves 1 per step and arrives on the
            // third step.
            Vec2 dir = Vec2.NormalizedSafe(targetPosition - fixTrans.position);
            dir *= speed * startDeltaTime;
            distanceTravelled += Fix.Abs(speed * startDeltaTime);
            if (distanceTravelled >= distanceToTravel && !hasArrived)
            {
                targetIndicator.End();
                    fixTrans.position = targetPosition;
                hasArrived = true;
                // Zeroing speed and setting hasArrived keep later steps, which still pass the
                // outer test when the totals are equal, from moving or triggering arrival again.
                speed = Fix.Zero;
                AudioManager.Get().Play("reviveDing");
                spriteAnim.beginAnimThenDoAction(spawnEffect.GetAnimation("spawn"), () => { Updater.DestroyFix(gameObject); });
                if (slimeContToRevive != null)
                {
                    slimeContToRevive.ReSpawn(targetPosition);
                }
            }
            else
            {
                fixTrans.position += dir;
            }
        }
    }
}
