/*
 * Places a spark node on the platform under the player through IPlaceObject, using the same
 * surface projection as the rocket engine placer. After placement it links the new node to another
 * node held in its two-slot ring buffer. The first node placed has no partner and receives null.
 * It registers as an updatable, but its Init and UpdateSim do nothing.
 */
using BoplFixedMath;
using UnityEngine;

public class PlaceSparkNode : MonoUpdatable, IPlaceObject
{
    [SerializeField]
    private Vec2 plantOffset;
    [SerializeField]
    private GameObject plantablePrefab;
    [SerializeField] private Fix castForce = 10;

    private RingBuffer<SimpleSparkNode> plantBuffer;
    private PlayerBody body;

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
        plantBuffer = new RingBuffer<SimpleSparkNode>(2, true);
        this.body = GetComponent<PlayerBody>();
    }

    public AbilityExitInfo ModifyExitInfo(AbilityExitInfo info)
    {
        return info;
    }

    public GameObject Place(int playerId, StickyRoundedRectangle ground)
    {
        Vec2 floorOffset = plantOffset;
        Vec2 position = ground.GetClosestPoint(body.position + body.right * (transform.localScale.x < 0 ? -1 : 1) * floorOffset.x);
        Fix localX = ground.LocalPlayerPosFromPos(position);
        position = ground.PositionFromLocalPlayerPos(localX);

        var normal = ground.currentNormal(position);
        position += normal * floorOffset.y;

        GameObject sparkNode = FixTransform.InstantiateFixed(plantablePrefab, position);
        sparkNode.transform.SetParent(ground.transform);
        var physCol = sparkNode.GetComponent<IPhysicsCollider>();
        var fixTrans = sparkNode.GetComponent<FixTransform>();
        var spark = sparkNode.GetComponent<SimpleSparkNode>();
        sparkNode.transform.localScale = new Vector3((float)body.fixtrans.Scale, (float)body.fixtrans.Scale, 1);
        fixTrans.position = position;
        fixTrans.up = normal;

        plantBuffer.Add(spark);
        SimpleSparkNode firstPlantedSpark = null;
        // Picks the first buffered node that is not the one just added, matched by
        // HierarchyNumber. With two slots, that is the previously placed node when one exists.
        for (int i = 0; i < plantBuffer.Length; i++)
        {
            if (plantBuffer[i] != null && plantBuffer[i].HierarchyNumber != spark.HierarchyNumber)
            {
                firstPlantedSpark = plantBuffer[i];
                break;
            }
        }
        // Passes the platform-local coordinate as well as the world position, along with the
        // partner node.
        spark.Initialize(playerId, firstPlantedSpark, plantOffset.y, localX, ground, body.fixtrans.Scale);
        ground.GetGroundBody().AddForceAtPosition(-normal * castForce, body.position, ForceMode2D.Force);

        return sparkNode;
    }

    public override void Init()
    {
    }

    public override void UpdateSim(Fix SimDeltaTime)
    {
    }
}
