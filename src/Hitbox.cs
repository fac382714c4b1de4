/*
 * Each physics box spawned by a HitboxCombo carries one of these: the combo gives it an owner and
 * player id, and on every simulation tick the box copies the combo's active state. If it has no
 * combo, it destroys itself.
 */
using UnityEngine;

public class Hitbox : MonoUpdatable, IPlayerIdHolder
{
    int id;
    HitboxCombo hitboxHandler;

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
    }

    public override void Init() { return; }
    public override void UpdateSim(BoplFixedMath.Fix SimDeltaTime)
    {
        // A box whose Initialize was never called has no combo to follow, so it is removed through
        // the fixed-point updater.
        if (hitboxHandler == null)
        {
            Updater.DestroyFix(gameObject);
            return;
        }
        if (hitboxHandler.gameObject.activeInHierarchy != gameObject.activeInHierarchy)
        {
            gameObject.SetActive(hitboxHandler.gameObject.activeInHierarchy);
        }
    }

    public void Initialize(HitboxCombo hitboxHandler, int playerId)
    {
        this.hitboxHandler = hitboxHandler;
        this.id = playerId;
    }

    public void SetPlayerId(int id)
    {
        this.id = id;
    }

    public int GetPlayerId()
    {
        return this.id;
    }

    public Material GetPlayerMaterial()
    {
        return null;
    }
}
