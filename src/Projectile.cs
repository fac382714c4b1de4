/*
 * Tracks which player owns a projectile and, after an optional delay, lets it hurt that owner; the
 * delay runs on player-scaled sim time.
 */
using BoplFixedMath;
using UnityEngine;

public partial class Projectile : MonoUpdatable, IPlayerIdHolder
{
    private int playerOwnerId;

    private BoplBody body;

    public int PlayerOwnerId
    {
        get
        {
            return playerOwnerId; 
        }
        set
        {
            playerOwnerId = value;
        }
    }

    public bool IgnitesExplosives = true;

    /// <summary>
    /// The value -1 means no enable is pending; only a positive delay ever arms it.
    /// </summary>
    private Fix EnableHurtOwnerSeconds = -1;

    [HideInInspector]
    public Fix timePassed;

    public bool canHurtOwner;

    private void OnDrawGizmos()
    {
        if (canHurtOwner)
        {
            DPhysicsCircle physCircle = GetComponent<DPhysicsCircle>();
            if (physCircle)
            {
                Gizmos.DrawWireSphere(transform.position, (float)physCircle.radius * 5f);
            }
        }
    }

    public void SetPlayerId(int id)
    {
        playerOwnerId = id;
    }

    public int GetPlayerId()
    {
        return playerOwnerId;
    }

    public Material GetPlayerMaterial()
    {
        return null;
    }

    public override void Init(){}
    private void Awake()
    {
        Updater.RegisterUpdatable(this);
        body = GetComponent<BoplBody>();
    }

    /// <summary>
    /// The delay is compared with the total in timePassed, not with time since this call: a delay
    /// of 0.5 set when 0.2 has passed enables hurting after roughly 0.3 more.
    /// </summary>
    public void DelayedEnableHurtOwner(Fix delay)
    {
        EnableHurtOwnerSeconds = delay;
    }
     
    public override void UpdateSim(Fix simDeltaTime)
    {
        timePassed += simDeltaTime * GameTime.PlayerTimeScale;
        if (EnableHurtOwnerSeconds > 0 && timePassed > EnableHurtOwnerSeconds)
        {
            canHurtOwner = true;
            EnableHurtOwnerSeconds = -1;
        }
    }
}
