/*
 * Places a rocket engine on the platform under the player; PlantObjectOnPlatform calls it through
 * IPlaceObject. The spot is offset along the player's facing, moved onto the ground's surface,
 * then pushed out along the surface normal. The new engine is parented to the ground, scaled to
 * the player and initialized, and the ground receives a reaction push. Each engine is added to a
 * ring buffer of bufferSize.
 */
using BoplFixedMath;
using UnityEngine;

public class PlaceRocketEngine : MonoBehaviour, IPlaceObject
{
    [SerializeField] private Vec2 plantOffset;
    [SerializeField] private GameObject plantablePrefab;
    [SerializeField] private Fix castForce = 10;
    [SerializeField] private int bufferSize = 2;

    private RingBuffer<RocketEngine> plantBuffer;
    private PlayerBody body;
    private FixTransform fixTrans;

    private void Awake()
    {
        plantBuffer = new RingBuffer<RocketEngine>(bufferSize, true);
        this.body = GetComponent<PlayerBody>();
        this.fixTrans = GetComponent<FixTransform>();
    }

    public AbilityExitInfo ModifyExitInfo(AbilityExitInfo info)
    {
        return info;
    }

    public GameObject Place(int playerId, StickyRoundedRectangle ground)
    {
        Vec2 floorOffset = plantOffset;
        // The facing sign comes from this object's x scale; for example, offset.x 0.5 with a
        // negative scale aims 0.5 units along -body.right.
        Vec2 position = ground.GetClosestPoint(body.position + body.right * (transform.localScale.x < 0 ? -1 : 1) * floorOffset.x);
        Fix localX = ground.LocalPlayerPosFromPos(position);
        // Converts to the platform's local coordinate and back, so the final point comes from the
        // same mapping the platform uses for positions along it.
        position = ground.PositionFromLocalPlayerPos(localX);

        var normal = ground.currentNormal(position);
        position += normal * floorOffset.y;

        GameObject plantedMine = FixTransform.InstantiateFixed(plantablePrefab, position);
        plantedMine.transform.SetParent(ground.transform);
        var physCol = plantedMine.GetComponent<IPhysicsCollider>();
        var fixTrans = plantedMine.GetComponent<FixTransform>();
        var rocketEngine = plantedMine.GetComponent<RocketEngine>();
        plantedMine.transform.localScale = new Vector3((float)body.fixtrans.Scale, (float)body.fixtrans.Scale, 1);
        fixTrans.position = position;
        fixTrans.up = normal;
        rocketEngine.RocketEngineInit(ground, floorOffset.y, position, body.fixtrans.Scale, playerId, true);
        // Pushes the ground against the normal at the player's position, as a reaction to the
        // cast.
        ground.GetGroundBody().AddForceAtPosition(-normal * castForce, body.position, ForceMode2D.Force);

        plantBuffer.Add(rocketEngine);

        return plantedMine.gameObject;
    }
}
