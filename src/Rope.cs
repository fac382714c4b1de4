/*
 * Drives a rope whose simulation state lives in a DetPhysics rope body. Initialize allocates the
 * body, evicts the player's oldest rope when over the limit, and lays the segments between the
 * base and player positions. Each UpdateSim, until the hook arrives, pushes the last segments
 * along and sideways in a wave and adds a segment every ReelOutSpeed. The rope detaches after
 * maxTravelTime and is disabled when its ends leave the blast zone. UpdateSim marks the mesh
 * dirty, Update refreshes the MeshFilter once per frame, and CheckIfDestroyed destroys the object
 * once the body is gone or disabled.
 */
using BoplFixedMath;
using UnityEngine;

public class Rope : MonoUpdatable
{
    public float ropeVisualWidth;
    // The visual mesh vertices spacing on the u axis of the texture
    public float uvSpacing = 1f;

    FixTransform fixTrans;

    MeshFilter meshFilter;
    MeshRenderer meshRen;

    public Sprite sprite;
    public Color color;

   
    RopeBody ropeBody;

    /// <summary>
    /// Shared by all ropes and incremented per Initialize, so a smaller number means an older rope;
    /// Initialize uses it to pick which rope to evict.
    /// </summary>
    public static uint ropeNumber = 0;

    /// <summary>
    /// Compared with this player's enabled ropes counted in Initialize.
    /// </summary>
    public int maxRopesPerPlayer = 4;
    Vec2 fireDirection;
    int startSegCount;

    // how much the color is reduced by the darkness
    public float darkness01 = 0.3f;

    // The delay between incrementing the size of the rope
    Fix timeSinceLastReelOut;
    /// <summary>
    /// Once true it stays true, and the growth and sideways wave stop for the rest of the rope's
    /// life.
    /// </summary>
    bool reelIn = false;
    /// <summary>
    /// Compared with timeSinceLastReelOut as the interval between added segments.
    /// </summary>
    public Fix ReelOutSpeed;

    Fix timePassed;

    // Storage for the length of a rope segment
    Vec2 prevSegmentVel = new Vec2();

    // use in rope grab effects
    public int segmentsAffectedByReelOut;
    public int segmentWaveLength;
    public Fix reelOutSegmentSpeed;
    public Fix angularSprinklerSpeed;
    public Fix sprinklerSpeed;

    /// <summary>
    /// Time allowed for the hook to arrive before the rope detaches.
    /// </summary>
    public Fix maxTravelTime;

    /// <summary>
    /// Once true, UpdateSim sets reelIn and skips the timeout check.
    /// </summary>
    public bool hookArrived;

    /// <summary>
    /// Set by each UpdateSim with a live body; Update consumes it, so the mesh is pushed at most
    /// once per rendered frame.
    /// </summary>
    bool meshDirty;

    // the mass of the player dividied by 2 (half player 01, half mass ratio)
    public Fix playerMass01;

    void Awake()
    {
        fixTrans = GetComponent<FixTransform>();
        meshFilter = GetComponent<MeshFilter>();
        meshRen = GetComponent<MeshRenderer>();
        Updater.RegisterUpdatable(this);

        // Uses the sprite's whole texture as the rope material's main texture.
        meshRen.material.SetTexture("_MainTex", sprite.texture);
    }

    public override void Init() { }

    void CheckIfDestroyed()
    {
        // When the body is missing or disabled, clears the mesh, marks any body as detached and
        // destroys the object; it returns early if already destroyed or if meshFilter is null.
        if(IsDestroyed || meshFilter == null) return;
        if (ropeBody == null || !ropeBody.enabled)
        {
            meshFilter.mesh = null;

            if(ropeBody != null)
            {
                ropeBody.enabled = false;
                ropeBody.disabledThisFrame = true;
                ropeBody.hasBeenDettached = true;
            }
            Updater.DestroyFix(gameObject);
        }
    }

    // create a rope and save a reference to it
    public RopeBody Initialize(Vec2 basePos, Vec2 playerPos, bool isGrounded, int playerId, Fix startingSegmentSeparation, Material playerMaterial)
    {
        // ropes are black in space
        if (Constants.leveltype == LevelType.space) meshRen.material.color = Color.black;
        else meshRen.material.color = color;

        // create a rope and save a reference to it.
        DetPhysics det = DetPhysics.Get();
        // The segment count comes from nrOfSegments, declared at the end of the class.
        ropeBody = det.ropes.AddRope(nrOfSegments);
        ropeBody.timeSinceHookArrived = -Fix.One;
        ropeBody.ownerId = (byte)playerId;

        // The static counter gives each new rope a larger number than every earlier one.
        ropeNumber++;
        ropeBody.number = ropeNumber;

        startSegCount = nrOfSegments;
        ropeBody.mass_start = Fix.Zero;
        ropeBody.mass_end = Fix.Zero;

        ropeBody.timeSinceHookArrived = -Fix.One;
        ropeBody.hasBeenDettached = false;

        ropeBody.segmentSeparation = startingSegmentSeparation;


        int nr = 0;
        int smallestID = 0;
        uint smallestNr = uint.MaxValue;

        // Counts this player's enabled ropes and remembers the lowest-numbered one, the oldest.
        // Example: with a limit of 4 and five counted ropes, that oldest body is disabled and
        // cleared.
        for (int i = 0; i < det.ropes.ropeBodies.Length; i++)
        {
            if (det.ropes.ropeBodies[i].enabled && det.ropes.ropeBodies[i].ownerId == playerId)
            {
                nr++;
                if (det.ropes.ropeBodies[i].number < smallestNr)
                {
                    smallestID = i;
                    smallestNr = det.ropes.ropeBodies[i].number;
                }
            }
        }

        if (nr > maxRopesPerPlayer)
        {
            det.ropes.ropeBodies[smallestID].disabledThisFrame = true;
            det.ropes.ropeBodies[smallestID].enabled = false;
            det.ropes.ropeBodies[smallestID].number = 0;
            det.ropes.ropeBodies[smallestID].ownerId = 0;
        }

        if (!isGrounded)
        {
            ropeBody.timeInAir_end = new Fix(100);
        }

        fixTrans.position = basePos;
        transform.position = basePos;
        
        Debug.DrawLine(basePos, playerPos, Color.red, 5.0f);

        for (int i = 0; i < ropeBody.segmentCount; i++)
        {
            // Spaces segments evenly from basePos toward playerPos at i/segmentCount, so with 5
            // segments they sit at 0, 0.2, 0.4, 0.6 and 0.8 of the way and none lands on
            // playerPos.
            ropeBody.segment[i] = basePos + (playerPos - basePos) * (Fix)i / (Fix)ropeBody.segmentCount;
            // Previous positions match the current ones, so the segments start with no offset
            // between them.
            ropeBody.segmentPrev[i] = ropeBody.segment[i];
            
            Debug.DrawRay(ropeBody.segment[i], Vector2.right, Color.green, 100);
        }


        // Builds the mesh once here; later frames refresh it through Update.
        ropeBody.ropeMesh.UpdateMesh(ropeBody, Constants.leveltype);
        ropeBody.ropeMesh.SetMeshValues(ropeBody.segmentCount);

        return ropeBody;
    }

    // Any point sufficiently offscreen
    bool isOffscreen(Vec2 p)
    {
        // True past the left, right or top edge of the blast zone, or below the water height.
        return p.x > SceneBounds.BlastZone_XMax || p.x < SceneBounds.BlastZone_XMin || p.y > SceneBounds.BlastZone_YMax || p.y < SceneBounds.WaterHeight;
    }

    bool isFarOffscreen(Vec2 p)
    {
        // Same test with every bound doubled; for example, an XMax of 10 becomes 20.
        Fix mult = 2;
        return p.x > SceneBounds.BlastZone_XMax * mult || p.x < SceneBounds.BlastZone_XMin * mult || p.y > SceneBounds.BlastZone_YMax * mult || p.y < SceneBounds.WaterHeight * mult;
    }

    public override void UpdateSim(Fix SimDeltaTime)
    {

        if (ropeBody != null && ropeBody.enabled)
        {
            timeSinceLastReelOut += SimDeltaTime;
            timePassed += SimDeltaTime;

            // hookArrived is checked first, so a rope whose hook has arrived is never timed out.
            if (hookArrived)
            {
                reelIn = true;
            }
            else if (timePassed > maxTravelTime)
            {
                // Timeout detaches the body and drops the reference, and CheckIfDestroyed then
                // destroys the object because the body is null.
                ropeBody.enabled = false;
                ropeBody.disabledThisFrame = true;
                ropeBody.hasBeenDettached = true;
                ropeBody = null;
                CheckIfDestroyed();
                return;
            }
                
            // Only advances after something has set it non-negative, since Initialize sets it to
            // -1.
            if (ropeBody.timeSinceHookArrived >= 0) ropeBody.timeSinceHookArrived += SimDeltaTime;

           
            if (!reelIn)
            {

                // apply a sprinkler force to the ends of the rope

                Vec2 dir = (ropeBody.segment[ropeBody.segmentCount - 1] - ropeBody.segment[0]).NormalizedSafe();
                // Sideways step from dir.MulByI(), scaled by sprinklerSpeed and the tick length.
                Vec2 sprinkDirection = dir.MulByI() * sprinklerSpeed * SimDeltaTime;


                int segWave = 0;
                bool waveDir = true;
                // waveDir flips every segmentWaveLength segments, alternating the push side in
                // blocks; with a length of 2, segments 0-1 go one way, 2-3 the other, and so on.
                for (int i = 0; i < ropeBody.segmentCount - 1; i++)
                {

                    // count the speed the sprinkler 


                    if (segWave >= segmentWaveLength)
                    {
                        waveDir = !waveDir;
                        segWave = 0;
                    }
                    segWave += 1;

                    // Only the last segmentsAffectedByReelOut segments move, and the final one is
                    // excluded because the loop stops at segmentCount - 2. Example: 10 segments
                    // with 3 affected move indices 7 and 8.
                    if (i >= ropeBody.segmentCount - (segmentsAffectedByReelOut))
                    {

                        Vec2 disp = (waveDir ? Fix.One : -Fix.One) * sprinkDirection;
                        Debug.DrawRay(ropeBody.segment[i], disp, Color.green);

                        // Each moved segment advances along dir at reelOutSegmentSpeed and gets
                        // the sideways push scaled again by sprinklerSpeed and the tick length.
                        Vec2 vel = (dir * reelOutSegmentSpeed) * SimDeltaTime; ;
                        vel += disp * sprinklerSpeed * SimDeltaTime;
                        ropeBody.segment[i] += vel;

                    }
                }


                // add a new link on the end of the rope after a few sconds
                if (timeSinceLastReelOut > ReelOutSpeed)
                {
                    timeSinceLastReelOut = Fix.Zero;

                    Vec2 vel = ropeBody.segment[ropeBody.segmentCount - 2] - ropeBody.segment[ropeBody.segmentCount - 1];

                    // The new point is the midpoint of the last two segments: last + (secondLast -
                    // last) * 0.5.
                    Vec2 np = (ropeBody.segment[ropeBody.segmentCount - 1] + vel * (Fix)0.5);

                    // If the segment is refused, growth ends by switching to reelIn.
                    bool can = ropeBody.SpawnAdditionalSegment(np);
                    if (!can) // check if the additional rope segment would have intersected any walls
                        reelIn = true;
                }
            }

            // update rope from fixed position (necessical due to float precission issues that may arise in the physics space)
            ropeBody.transformPos = transform.position;


            // check for rope segments that have gone offscreen
            if ((isOffscreen(ropeBody.segment[0]) && isOffscreen(ropeBody.segment[ropeBody.segmentCount - 1])) || isFarOffscreen(ropeBody.segment[0]) || isFarOffscreen(ropeBody.segment[ropeBody.segmentCount - 1]))
            {
                ropeBody.enabled = false;
                ropeBody.disabledThisFrame = true;
            }
            
            meshDirty = true;

        }
        CheckIfDestroyed();
    }

    void Update()
    {
        if (meshDirty)
        {
            // If the body was disabled after the tick, the mesh copy is skipped but the flag is
            // still cleared.
            if (ropeBody.enabled)
            {
                // update the rope mesh
                ropeBody.ropeMesh.SetMeshValues(ropeBody.segmentCount);
                meshFilter.mesh = ropeBody.ropeMesh.mesh;
            }
            meshDirty = false;
        }
    }

    // Draw gizmos to show the rope segments and the endpoints
    void OnDrawGizmos()
    {
        // Editor gizmos: a white polyline through the segments, a red line for force_start at the
        // first segment, a blue line for force_end at the last, and a small sphere per segment.
        if (fixTrans != null && ropeBody != null)
        {

            Vec2 p2 = (ropeBody.segment[0]);
            Gizmos.color = Color.white;
            for (int i = 1; i < ropeBody.segmentCount; i++)
            {
                Gizmos.DrawLine(p2, (ropeBody.segment[i]));
                p2 = (ropeBody.segment[i]);
            }

            Vector3 start = (ropeBody.segment[0]);
            Vector3 end = (ropeBody.segment[ropeBody.segmentCount - 1]);

            
            Gizmos.color = Color.red;
            Gizmos.DrawLine(start, start + ropeBody.force_start * 1);
            
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(end, end + ropeBody.force_end * 1);

            Gizmos.color = Color.white;
        }

        if (ropeBody == null) return;

        for (int i = 0; i < ropeBody.segmentCount; i++)
        {
            Gizmos.DrawWireSphere(ropeBody.segment[i], 0.1f);
        }
    }

    /// <summary>
    /// Segment count passed to AddRope in Initialize.
    /// </summary>
    public int nrOfSegments = 5;
}
