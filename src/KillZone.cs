using BoplFixedMath;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Kills players and destroys items that touch its collider, with a splash at the water surface.
/// </summary>
public class KillZone : MonoUpdatable, ICollisionCallback
{

    public GameObject effect;
    public float WaterHeight;

    //once a player or item collides with the trigger box for this kill zone they should die
    public void OnCollide(CollisionInformation collision)
    {
        // Layers are looked up by name on every collision, so "Player" and "item" must match the
        // project's layer names exactly.
        if (collision.layer == LayerMask.NameToLayer("Player"))
        {
            SpawnWaterSplash((Vector2)collision.collider.Pos());//kind of expensive but should be okay, might want to pool or have a smaller amount of time that particle systems play for before despawning.
            // The colliding object must carry an IPlayerIdHolder component.
            int playerId = collision.colliderPP.fixTrans.GetComponent<IPlayerIdHolder>().GetPlayerId();

            var player = PlayerHandler.Get().GetPlayer(playerId);

            if (player != null)
            {
                // The death is credited to the environment as an accident at the current
                // simulation tick.
                player.Kill(Constants.ENVIRONMENTAL_PLAYER_ID, Updater.SimulationTicks, CauseOfDeath.Accident);
            }
            // The object is destroyed even when no player is found for the id.
            Updater.DestroyFix(collision.colliderPP.fixTrans.gameObject);
        }
        else if(collision.layer == LayerMask.NameToLayer("item"))
        {
            SpawnWaterSplash((Vector2)collision.collider.Pos());//kind of expensive but should be okay, might want to pool or have a smaller amount of time that particle systems play for before despawning.
            Updater.DestroyFix(collision.colliderPP.fixTrans.gameObject);
        }
    }

    void Awake()
    {
        Updater.RegisterUpdatable(this);
        GetComponent<DPhysicsBox>().RegisterCollisionCallback(this);
    }

    public override void Init()
    {
    }

    public override bool IsEnabled()
    {
        return false;
    }

    public override void UpdateSim(Fix SimDeltaTime)
    {
    }

    void SpawnWaterSplash(Vector2 pos)
    {
        // The splash keeps the collider's x position but always sits at the water height.
        pos.y = WaterHeight;
        Instantiate(effect, pos, Quaternion.identity);
        AudioManager.Get().Play("waterSplash");
    }
}
