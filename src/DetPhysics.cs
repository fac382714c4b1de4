/*
 * Runs a fixed-point 2D physics step for circles, boxes and rounded rectangles, along with rope
 * bodies, beams and the timed removal of duplicated objects. Simulate is the per-step entry. It
 * drops destroyed colliders, copies FixTransform poses into colliders, integrates single bodies
 * and composites, builds axis-aligned boxes and sweeps them along the axis with more spread into
 * candidate lists per shape pair, then simulates ropes, updates beams, resolves each pair list in
 * a fixed order, writes poses back and finally fires the queued collision callbacks. Beams are
 * queued with AddBeamBody during a frame and consumed by UpdateBeams. UpdateBeams matches them to
 * the previous frame by id, merges crossing beams into new beams and splits beams that reach the
 * water into a reflected copy. Composite bodies share one combined PhysicsBody anchored on a
 * rounded rectangle, and the query methods (raycasts, circle and box casts, point checks) read the
 * same collider lists.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using UnityEngine;

using Unity.Mathematics;
using BoplFixedMath;

/// <summary>
/// A single scene-wide component: Awake stores it in the static instance that Get returns, and all
/// physics, rope and beam state lives in its fields. A second instance would replace the first as
/// the one Get returns.
/// </summary>
public class DetPhysics : MonoBehaviour
{
    private static DetPhysics instance;

    /// <summary>
    /// Layer indices resolved by name in Awake; NameToLayer gives -1 for a name that does not
    /// exist. renderBeams compares a hit object's layer against these to decide how a beam acts on
    /// it.
    /// </summary>
    public static int orbLayer;
    public static int wallLayer;
    public static int affectorLayer;
    public static int playerLayer;
    public static int projectileLayer;
    public static int terrainLayer;
    public static int lethalterrainLayer;

    /// <summary>
    /// Collider storage per shape. Each list keeps colliders, physicsBodies and physicsParents as
    /// parallel arrays under one index, and ColliderIndex maps a parent instance id to that index.
    /// This index is what bounding boxes, candidate pairs and manifolds store.
    /// </summary>
    public PhysicsBodyList<Circle> circles = new PhysicsBodyList<Circle>();
    public PhysicsBodyList<Box> boxes = new PhysicsBodyList<Box>();
    public PhysicsBodyList<RoundedRect> roundedRects = new PhysicsBodyList<RoundedRect>();
   
    /// <summary>
    /// Scratch array for this step's broad-phase boxes: active rounded rects first, then circles,
    /// then boxes, each carrying the index into its own shape list. All of them together must fit
    /// in 4096 entries.
    /// </summary>
    private AABB[] boundingBoxes = new AABB[4 * 1024];

    //Ropes
    public RopeBodyList ropes;
    /// <summary>
    /// Broad-phase boxes for the rope pass: a copy of the rounded-rect boxes followed by one box
    /// per enabled rope. Both kinds together must fit in 1024 entries.
    /// </summary>
    private AABB[] bb_rope_rr = new AABB[1024];

    //List to use when sorting bounding boxes along axis
    private List<int> activeIds = new List<int>(4*1024);

    //Comparers to be used in sorting bounding boxes along axis
    private AABBXComparer boundingBoxComparerX = new AABBXComparer();
    private AABBYComparer boundingBoxComparerY = new AABBYComparer();

    /// <summary>
    /// Count of leading bb_rope_rr entries used by the rope sweep, and whether that sweep runs
    /// along X. Simulate recomputes both each step.
    /// </summary>
    private int roundedRectangleBBs;
    private bool sweepX_roundedRectanglesOnly;

    /// <summary>
    /// Number of boxes written to boundingBoxes in the last Simulate call, raised to at least 1.
    /// </summary>
    [NonSerialized]
    public int bbCount;
    /// <summary>
    /// Fill count of the shared collisions array. It returns to zero after each pair type is
    /// resolved, so every type reuses the array from the start.
    /// </summary>
    private int collisionCount;

    //Lists of possible collider pairs
    private List<IdPair> potentialColliderIds_CircleCircle = new List<IdPair>(4 * 1024);
    /// <summary>
    /// In mixed-shape lists id1 is always the circle (or the box in box/rounded-rect pairs) and id2
    /// the other shape, whichever of them was active in the sweep. Both ids are indices into their
    /// own shape lists.
    /// </summary>
    private List<IdPair> potentialColliderIds_CircleBox = new List<IdPair>(4 * 1024);
    private List<IdPair> potentialColliderIds_CircleRR = new List<IdPair>(4 * 1024);
    private List<IdPair> potentialColliderIds_BoxBox = new List<IdPair>(4 * 1024);
    private List<IdPair> potentialColliderIds_BoxRR = new List<IdPair>(4 * 1024);
    private List<IdPair> potentialColliderIds_RR_RR = new List<IdPair>(4 * 1024);

    /// <summary>
    /// Live composite bodies. CompositeBody.CreateNewComposite receives this list, and Simulate
    /// integrates each entry whose combined inverse mass is not zero.
    /// </summary>
    public List<CompositeBody> composites = new List<CompositeBody>(128);

    /// <summary>
    /// Rope tuning: ropeGravity sets the downward term on inner rope particles,
    /// ropeRelaxationIterations the number of length-constraint passes per step, and
    /// platformStretchiness how far a particle pressed onto a platform is pulled back toward its
    /// neighbour.
    /// </summary>
    public BoplFixedMath.Fix ropeGravity;
    public int ropeRelaxationIterations;
    public BoplFixedMath.Fix ropePlayerMass01;
    public BoplFixedMath.Fix ropeSegmentRadius;
    public BoplFixedMath.Fix playerGravity;
    public BoplFixedMath.Fix platformStretchiness;
    public BoplFixedMath.Fix maxStretchLength;
    
    public BoplFixedMath.Fix groundedPlayerRopeStr;

    /// <summary>
    /// Step size read by the parallel rope workers. SimulateRopes_parallel writes it before they
    /// start.
    /// </summary>
    [HideInInspector]
    public BoplFixedMath.Fix SimDeltaTimeThisFrame;
    
    /// <summary>
    /// Level type snapshot taken in UpdateRopeMesh_parallell. The parallel rope and mesh workers
    /// read this instead of Constants.leveltype.
    /// </summary>
    private static LevelType levelTypeThisFrame;
    
    /// <summary>
    /// Vertical velocity added per second of deltaTime, scaled by each body's gravityScale. Ropes
    /// use ropeGravity instead.
    /// </summary>
    public BoplFixedMath.Fix gravityAccel = -9.82;



    //BEAMS
    [Serializable]
    public struct BeamColors
    {
        public Color white;
        public Color yellow;
        public Color orange;
        public Color red;

        /// <summary>
        /// Combines two palettes. White takes the darker value of each RGB channel and the more
        /// opaque alpha, while yellow, orange and red are blended in HSV by the helper below.
        /// </summary>
        public BeamColors Mix(BeamColors colors)
        {
            Color mixedWhites = new Color(Mathf.Min(this.white.r, colors.white.r), Mathf.Min(this.white.g, colors.white.g),
                Mathf.Min(this.white.b, colors.white.b), Mathf.Max(this.white.a, colors.white.a));
            return new BeamColors
            {
                orange = this.Mix(this.orange, colors.orange),
                red = this.Mix(this.red, colors.red),
                yellow = this.Mix(this.yellow, colors.yellow),
                white = mixedWhites
            };
        }

        /// <summary>
        /// HSV blend: hue is the plain average, saturation and value take the larger of the two,
        /// and value gets another 0.1. Example: hues 0.0 and 0.2 with values 0.5 and 0.7 give hue
        /// 0.1 and value 0.8.
        /// </summary>
        Color Mix(Color c1, Color c2)
        {
            Color.RGBToHSV(c1, out float h1, out float s1, out float v1);
            Color.RGBToHSV(c2, out float h2, out float s2, out float v2);
            float h = (h1 + h2) / 2;
            float s = Mathf.Max(s1, s2);
            float v = Mathf.Max(v1, v2)+0.1f;
            return Color.HSVToRGB(h, s, v);
        }
    }

    /// <summary>
    /// Per-frame input for one beam. position and direction define the ray, and distance is its
    /// current length, including any part reflected off the water. scale drives width and push
    /// strength, and id links the beam to its state from the previous frame.
    /// </summary>
    public struct BeamBody
    {
        public int id;
        public int ownerId;
        public Vec2 position;
        public Vec2 direction;
        public BoplFixedMath.Fix timePassed;
        public BoplFixedMath.Fix scale;
        public BoplFixedMath.Fix distance;
        public BeamColors colors;
        public StickyRoundedRectangle ground;
    }
    /// <summary>
    /// beamsThisFrame counts the used beamBodies slots this frame, including new beams appended by
    /// crossBeams. initialBeamCount remembers how many were queued before UpdateBeams began
    /// merging.
    /// </summary>
    private int beamsThisFrame;
    private int initialBeamCount;

    /// <summary>
    /// Ray length cap: raycast distances above it are clamped, and a ray that hits nothing is
    /// treated as this long.
    /// </summary>
    public BoplFixedMath.Fix maxBeamDistance;
    public BoplFixedMath.Fix beamWidth;
    public BeamObject beamObjectPrefab;
    public BeamHitAnim hitEffectPrefab;
    public AnimationCurveFixed beamWidthAnim;

    /// <summary>
    /// Roles assigned while merging beams. Single is the zero value, so clearing the array resets
    /// every beam to it. Child marks beams merged into a new beam at a crossing, and Parent marks
    /// the new beam. ParentAndChild is a new beam cut short by another merged beam, MaybeChild a
    /// primary beam cut short where it runs into one, and ChildWithEffect two beams meeting almost
    /// head-on.
    /// </summary>
    public enum BeamRole
    {
        Single,
        MaybeChild,
        Child,
        Parent,
        ParentAndChild,
        ChildWithEffect,
        reflected,
    }
    /// <summary>
    /// Slots 0 to beamsThisFrame-1 hold queued beams and the new beams from crossings. During
    /// UpdateBeams the reflected copies are appended after them.
    /// </summary>
    [HideInInspector]
    public BeamBody[] beamBodies = new BeamBody[128];
    [NonSerialized]
    public BeamRole[] beamRoles = new BeamRole[128];
    /// <summary>
    /// Index of the beam this one feeds into, or -1. Scale propagation in UpdateBeams follows these
    /// links upward.
    /// </summary>
    private short[] beamParentInd = new short[128];
    /// <summary>
    /// beamIsReflected marks a beam whose last beamReflectionDistance units run back up from the
    /// water surface. beamWasReflected holds whether the same id was reflected in the previous
    /// frame.
    /// </summary>
    private bool[] beamIsReflected = new bool[128];
    private bool[] beamWasReflected = new bool[128];
    /// <summary>
    /// Ids reflected last frame. They are gathered before the id map is rebuilt, so they can be
    /// mapped to this frame's indices.
    /// </summary>
    private List<int> idReflectedLastFrame = new List<int>(128);
    /// <summary>
    /// Length of a reflected beam's part beyond the water surface; zero for beams that are not
    /// reflected.
    /// </summary>
    private BoplFixedMath.Fix[] beamReflectionDistance = new BoplFixedMath.Fix[128];
    /// <summary>
    /// Transform of the object a beam's ray ended on, or of the object its reflected part hit.
    /// renderBeams applies pushes to these.
    /// </summary>
    private FixTransform[] beamRaycastHitRRs = new FixTransform[128];

    /// <summary>
    /// Scene objects reused by beam index: slot i always shows beamBodies[i] of the current frame.
    /// </summary>
    private BeamObject[] beamObjectPool = new BeamObject[512];
    private BeamHitAnim[] beamHitEffectPool = new BeamHitAnim[512];

    /// <summary>
    /// Crossings carried between frames by beam id, with the number of ticks each has lasted, so a
    /// crossing that persists keeps its age.
    /// </summary>
    private int crossingsLastFrameCount;
    private BeamCrossingRecord[] crossingsLastFrame = new BeamCrossingRecord[64];
    
    /// <summary>
    /// Crossings made this frame, stored by index. At the end of UpdateBeams they become id records
    /// with their age raised by one. Both arrays hold 64 entries.
    /// </summary>
    private int crossingsThisFrameCount;
    private BeamCrossing[] crossingsThisFrame = new BeamCrossing[64];

    public beamAfterEffect beamAfterEffectPrefab;
    public ParticleSystem beamAfterHitEffectPrefab;
    
    /// <summary>
    /// indA and indB are beam indices of the current frame; ageTicks counts the frames the crossing
    /// has lasted.
    /// </summary>
    public struct BeamCrossing
    {
        public short indA;
        public short indB;
        public int ageTicks;
    }
    /// <summary>
    /// Id-based form of a crossing, kept from one frame to the next.
    /// </summary>
    public struct BeamCrossingRecord
    {
        public int idA;
        public int idB;
        public int ageTicks;
        public BoplFixedMath.Fix currentScale;
    }
    public struct LineIntersection
    {
        public short indA;
        public short indB;
        public BoplFixedMath.Fix distAlongA;
        public BoplFixedMath.Fix distAlongB;
    }

    //map id to ind
    private HashMap_short lineIdtoInd = new HashMap_short(128, 128);

    //for finding reflected versions of the same beam from last frame
    private short[] map_ValuesLastFrame = new short[128];
    /// <summary>
    /// Copy of last frame's id-to-index map, with keys here and indices in map_ValuesLastFrame.
    /// UpdateBeams takes it before the map is cleared.
    /// </summary>
    private int[] map_keysLastFrame = new int[128];
    private int keyCountLastFrame;
    /// <summary>
    /// Count of primary and new crossing beams last frame, excluding reflected copies. The roles
    /// saved next to it let renderBeams tell what role a vanished beam had.
    /// </summary>
    private int totalBeamsLastFrame;
    private BeamRole[] beamRolesLastFrame = new BeamRole[128];

    public BeamColorList playerBeamColors;
    /// <summary>
    /// Parent beams are drawn starting this far along their direction and are shortened by the same
    /// amount.
    /// </summary>
    public BoplFixedMath.Fix beamParentOffset;
    /// <summary>
    /// Push strengths for platforms, black holes and players. Each is multiplied by the beam
    /// direction and by the beam scale capped at 40.
    /// </summary>
    public BoplFixedMath.Fix beamPlatformPushForce;
    public BoplFixedMath.Fix beamBlackHolePushForce;
    public BoplFixedMath.Fix beamRigidBodyPushFOrce;
    /// <summary>
    /// New beams made at a crossing start this far past the crossing point along their direction.
    /// </summary>
    public BoplFixedMath.Fix crossBeamOffset;
    public LayerMask beamHitMask;

    //Objects that need to be removed, the integer is the number of frames left.
    private List<DatedMonoUpdatable> duplicatedObjects = new List<DatedMonoUpdatable>(2048);

    /// <summary>
    /// Ordering that RaycastAll uses to sort its output.
    /// </summary>
    private RaycastComparer comparer = new RaycastComparer();
    
    /// <summary>
    /// Collision callbacks gathered during Simulate and invoked only at its end, after transforms
    /// are written back.
    /// </summary>
    private List<CollisionInformation> ToMakeCallBacks = new List<CollisionInformation>(1024);
    
    /// <summary>
    /// Manifolds of the pair type currently being resolved; only indices 0 to collisionCount-1 are
    /// valid.
    /// </summary>
    private CollisionManifold[] collisions = new CollisionManifold[4 * 1024];

    public ParticleSystem duplicatorParticlePrefab;


    /// <summary>
    /// Returns the component stored by the latest Awake.
    /// </summary>
    public static DetPhysics Get()
    {
        return instance;
    }

    /// <summary>
    /// Creates the rope list used by Simulate and OnDestroy, and fills the static layer indices. It
    /// must run before any physics call.
    /// </summary>
    void Awake()
    {
        instance = this;
        ropes = new RopeBodyList();
        wallLayer = LayerMask.NameToLayer("wall");
        affectorLayer = LayerMask.NameToLayer("RigidBodyAffector");
        playerLayer = LayerMask.NameToLayer("Player");
        projectileLayer = LayerMask.NameToLayer("Projectile");
        terrainLayer = LayerMask.NameToLayer("NonLethalTerrain");
        lethalterrainLayer = LayerMask.NameToLayer("LethalTerrain");
        orbLayer = LayerMask.NameToLayer("orb");
    }


        
    
    /// <summary>
    /// Releases the rope list created in Awake.
    /// </summary>
    public void OnDestroy()
    {
        ropes.Dispose();
    }

    /// <summary>
    /// Runs one Verlet step for every rope in parallel. Simulate passes a zero step while time is
    /// stopped, and this becomes a tenth of the fixed step, so ropes keep settling during a time
    /// stop.
    /// </summary>
    public void SimulateRopes_parallel(BoplFixedMath.Fix SimDeltaTime)
    {
        instance = Get();
        if (SimDeltaTime == Fix.Zero)
            SimDeltaTime = GameTime.FixedTimeStep * 0.1;
        SimDeltaTimeThisFrame = SimDeltaTime;
        // Each rope goes to a worker. SimulateRope writes only to its own rope's arrays and fields
        // and reads colliders that nothing modifies until the loop completes.
        Parallel.ForEach(ropes.ropeBodies, (SimulateRope));
    }

    /// <summary>
    /// Clears every rope's disabledThisFrame flag.
    /// </summary>
    public void VeryLateRopeUpdate()
    {
        for (int i = 0; i < ropes.ropeBodies.Length; i++)
        {
            ropes.ropeBodies[i].disabledThisFrame = false;
        }
    }

    /// <summary>
    /// Refreshes every rope mesh in parallel, first copying the level type into the static field
    /// the workers read.
    /// </summary>
    public void UpdateRopeMesh_parallell()
    {
        levelTypeThisFrame = Constants.leveltype;
        Parallel.ForEach(ropes.ropeBodies, UpdateRopeMesh);

    }

    /// <summary>
    /// Worker for one rope; hands the level-type snapshot to the rope's mesh.
    /// </summary>
    private void UpdateRopeMesh(RopeBody body)
    {
        body.ropeMesh.UpdateMesh(body, levelTypeThisFrame);
    }

    /// <summary>
    /// Verlet step for one rope. Each particle moves by its previous displacement plus
    /// SimDeltaTimeThisFrame times a driving term. The segment lengths are then relaxed, and
    /// finally particles are pushed out of the rounded rects the rope sweep found overlapping this
    /// rope. Disabled ropes return at once.
    /// </summary>
    public void SimulateRope(RopeBody body, ParallelLoopState loopstate)
    {
        if (!body.enabled)
            return;

        Vec2 force_start;
        Vec2 force_end;
        Fix mass_start;
        Fix mass_end;
        // Until the hook arrives, the end terms are zero and both end masses are 1. In the
        // relaxation below this pins the ends: with mass 1 the neighbour moves all the way onto
        // the end particle, and the end particle itself moves by 1 - 1 = 0 of the gap.
        if (body.hookHasArrived)
        {
            force_start = body.force_start;
            force_end = body.force_end;
            mass_start = body.mass_start;
            mass_end = body.mass_end;
        }
        else
        {
            force_start = Vec2.zero;
            force_end = Vec2.zero;
            mass_start = Fix.One;
            mass_end = Fix.One;
        }   

        // Inner particles are driven only by this gravity term. It is halved on space levels,
        // using the level type snapshotted in UpdateRopeMesh_parallell.
        Vec2 acceleration = Vec2.down*ropeGravity * (levelTypeThisFrame == LevelType.space ? 0.5 : Fix.One);

        RopeBody b = body;
        int last = b.segmentCount - 1;

        //calculate resulting acceleration on particles (Verlet integration scheme)

        { //first particle
            var temp = b.segment[0];
            // New position = 2*current - previous + step*term. The difference current - previous
            // carries the velocity, so no separate velocity is stored. The end particles use the
            // supplied end terms instead of gravity.
            b.segment[0] = 2 * b.segment[0] - b.segmentPrev[0] + SimDeltaTimeThisFrame * force_start;

            b.segmentPrev[0] = temp;
        }

        //middle particles
        for (int particle = 1; particle < b.segmentCount - 1; ++particle)
        {
            var temp = b.segment[particle];
            b.segment[particle] = 2 * b.segment[particle] - b.segmentPrev[particle] + SimDeltaTimeThisFrame * acceleration;

            b.segmentPrev[particle] = temp;
        }

        //last particle
        {
            var temp = b.segment[last];
            b.segment[last] = 2 * b.segment[last] - b.segmentPrev[last] + SimDeltaTimeThisFrame * force_end;

            b.segmentPrev[last] = temp;
        }

        //with the accelerations set, the lengths can be approximated with iterative relaxation
        Fix relaxationStrength = 0.5f;

        // Each pass handles pair 0-1 first, then the inner pairs, then the last pair. The end
        // pairs are pulled to zero length, with the correction shared by the end mass: segment[1]
        // moves mass_start of the gap toward segment[0], and segment[0] moves the remaining 1 -
        // mass_start toward segment[1]. With mass_start 0.5 the two meet in the middle.
        for (int relax = 0; relax < ropeRelaxationIterations; ++relax)
        {
            Vec2 dltP = b.segment[1] - b.segment[0];
            Fix dist = Vec2.Magnitude(dltP);
            // If the first two particles coincide, the direction is undefined, and the rest of
            // this pass, inner and last pairs included, is skipped.
            if (dist != Fix.Zero)
            {
                Fix diff = -dist;
                Vec2 force = dltP / dist;
                b.segment[1] += diff * force * mass_start;
                b.segment[0] -= diff * force * (1d - mass_start);

                for (int particle = 1; particle < b.segmentCount - 2; ++particle)
                {
                    dltP = b.segment[particle] - b.segment[particle + 1];
                    dist = Vec2.Magnitude(dltP);
                    if (dist != Fix.Zero)
                    {
                        // Inner pairs are pushed toward segmentSeparation, each particle taking
                        // half the error. Example: separation 0.5 and distance 0.7 give diff -0.2,
                        // so each particle moves 0.1 toward the other.
                        diff = (b.segmentSeparation - dist);
                        force = dltP / dist;
                        b.segment[particle] += diff * force * relaxationStrength;
                        b.segment[particle + 1] -= diff * force * relaxationStrength;
                    }
                    
                }

                dltP = b.segment[b.segmentCount - 2] - b.segment[b.segmentCount - 1];
                dist = Vec2.Magnitude(dltP);
                if (dist != Fix.Zero)
                {
                    diff = -dist;
                    force = dltP / dist;
                    b.segment[b.segmentCount - 2] += diff * force * mass_end;
                    b.segment[b.segmentCount - 1] -= diff * force * (1d - mass_end);
                }
            }
        }

        // Scale for the stretch pull below, normalised by the squared rest length. Example:
        // platformStretchiness 0.1 and separation 0.5 give 0.4.
        Fix stretchiness = instance.platformStretchiness / (b.segmentSeparation * b.segmentSeparation);


        // Only the rounded rects collected by the rope sweep this step are tested, and only inner
        // particles, so the two end particles are never pushed out.
        for (int nrHit = 0; nrHit < b.nrOfCollidingRects; nrHit++)
        {
            var rr = roundedRects.colliders[b.collidingRoundedRects[nrHit]];

            for (int i = 1; i < b.segmentCount - 1; i++)
            {
                if (rr.OverlapPoint(b.segment[i]))
                {

                    // A particle inside the rect is snapped to the closest point on its border.
                    Vec2 closestPointOnBorder = rr.GetClosestPoint(b.segment[i]);

                    b.segment[i] = closestPointOnBorder;

                    //set the segment that interacts with the box and the one previous relative to their separation, 
                    //but only for the nonpinned ones
                    if (b.mass_end != (Fix)0.5f && b.mass_start != (Fix)0.5f)
                    {
                        // When neither end mass is exactly 0.5, the snapped particle is also
                        // pulled toward the previous particle by half of a clamped stretch factor,
                        // then snapped again. Example: stretchiness 0.4 and a squared gap of 1
                        // give 0.4, so it moves 20% of the way back. Squared gaps of 2.5 or more
                        // clamp to the full 50%.
                        Fix dltMag2 = Fix.Clamp01(Vec2.SqrMagnitude(b.segment[i] - b.segment[i - 1]) * stretchiness);
                        Fix frac = dltMag2 * 0.5f;
                        
                        b.segment[i] = Vec2.Lerp(b.segment[i], b.segment[i - 1], frac);
                        closestPointOnBorder = rr.GetClosestPoint(b.segment[i]);
                        b.segment[i] = closestPointOnBorder;

                        
                    }
                }
            }
        }
        // The collision list is used up here; the next rope sweep refills it.
        b.nrOfCollidingRects = 0;


        

    }


    /// <summary>
    /// Appends a beam for this frame and returns its slot. UpdateBeams resets the count to zero
    /// after each use, so beams must be queued again every frame, and the id is what links a beam
    /// to its previous-frame state. The frame's beams, together with the new crossing beams and
    /// reflected copies, must fit in the 128 slots.
    /// </summary>
    public int AddBeamBody(BeamBody body)
    {
        beamBodies[beamsThisFrame] = body;
        return beamsThisFrame++;

    }
    //Casts the primary beams, stores the cast result, spawns new beams for crossings, and reflected beams for shots that hit the water
    public void UpdateBeams()
    {
        //save variables from previous frame
        for (int i = 0; i < totalBeamsLastFrame; i++)
        {
            // Last frame's roles and id map are saved before they are overwritten; renderBeams
            // uses them to find the beams that disappeared.
            beamRolesLastFrame[i] = beamRoles[i];
        }
        Array.Copy(lineIdtoInd.keys, map_keysLastFrame, lineIdtoInd.entryCount);
        Array.Copy(lineIdtoInd.values, map_ValuesLastFrame, lineIdtoInd.entryCount);
        keyCountLastFrame = lineIdtoInd.entryCount;

        //reset variables
        Array.Clear(beamWasReflected, 0, beamWasReflected.Length);
        idReflectedLastFrame.Clear();
        // beamIsReflected still holds last frame's flags at this point, because RaycastBeam
        // rewrites it only later, so the ids collected are those reflected last frame.
        for (int i = 0; i < keyCountLastFrame; i++)
        {
            if (lineIdtoInd.GetIndex(map_keysLastFrame[i])>=0 && beamIsReflected[map_ValuesLastFrame[i]])
            {
                idReflectedLastFrame.Add(map_keysLastFrame[i]);
            }
        }
        // From here the map is rebuilt for this frame. Roles reset to Single, parent links reset
        // to -1 over every slot used in either frame, and each queued beam's id is mapped to its
        // slot.
        lineIdtoInd.Clear();
        Array.Clear(beamRoles, 0, beamRoles.Length);
        for (int i = 0; i < Math.Max(totalBeamsLastFrame,beamsThisFrame); i++)
        {
            beamParentInd[i] = -1;
        }
        for (int i = 0; i < beamsThisFrame; i++)
        {
            lineIdtoInd.Add(beamBodies[i].id, (short)i);
        }

        // New crossing beams and reflected copies appended later sit at indices at or above this
        // count.
        initialBeamCount = beamsThisFrame;

        //raycast player beams
        for (int i = 0; i < beamsThisFrame; i++)
        {
            // Every primary beam is cast first. This sets its length, reflection flag, reflection
            // distance and hit object from scratch.
            RaycastBeam(i);
        }

        // Mapped only after casting, because RaycastBeam does not touch beamWasReflected.
        // IntersectBeams reads both flags to choose which beam a crossing is measured along.
        for (int i = 0; i < idReflectedLastFrame.Count; i++)
        {
            if (lineIdtoInd.TryGetValue(idReflectedLastFrame[i], out short ind))
            {
                beamWasReflected[ind] = true;
            }
        }


        //update existing crossings
        for (int i = 0; i < crossingsLastFrameCount; i++)
        {
            // A crossing from last frame is redone first, keeping its age, when both ids still
            // exist and the beams still intersect. Otherwise it lapses.
            if (lineIdtoInd.TryGetValue(crossingsLastFrame[i].idA,out short indA) && 
                lineIdtoInd.TryGetValue(crossingsLastFrame[i].idB, out short indB))
            {
                if (IntersectBeams(indA, indB, out Vec2 distAlongAB))
                {

                    crossBeams(indA, indB, crossingsLastFrame[i].ageTicks, distAlongAB);
                }
            }
        }

        //check for new crossings and merge the primary beams into new child beams.
        for (int i = 0; i < initialBeamCount; i++)
        {
            // Each primary beam not yet merged is crossed with the later unmerged beam it meets
            // nearest its own origin (smallest x). Example: if beam 0 meets beam 2 at 5 units and
            // beam 3 at 8 units along beam 0, beams 0 and 2 are merged. Roles change as merges
            // happen, so later iterations skip beams already merged.
            if(beamRoles[i]==BeamRole.Single || beamRoles[i] == BeamRole.MaybeChild)
            {
                int indB = -1;
                Vec2 distAlongAB = new Vec2(Fix.MaxValue, Fix.MaxValue);
                for (int j = i+1; j < initialBeamCount; j++)
                {
                    if (beamRoles[j] == BeamRole.Single || beamRoles[j] == BeamRole.MaybeChild)
                    {
                        short ind1 = (short)i;
                        short ind2 = (short)j;
                        if (IntersectBeams(ind1, ind2, out Vec2 dAB))
                        {

                            if(dAB.x < distAlongAB.x)
                            {
                                distAlongAB = dAB;
                                indB = ind2;
                            }
                        }
                    }
                }
                if (indB >= 0)
                {
                    //create a new child beam, that both primary beams will be merged into
                    crossBeams(i, indB, 0, distAlongAB);
                    // The sound plays only for a new crossing; crossings re-established above are
                    // silent.
                    AudioManager.Get().Play("beamsCrossed");
                }
            }
        }

        //add new crossings
        for (int i = 0; i < crossingsThisFrameCount; i++)
        {
            // Records this frame's crossings by id for the next frame, with age plus one.
            // beamBodies still holds the slots used when each crossing was made.
            crossingsLastFrame[i] = new BeamCrossingRecord
            {
                ageTicks = crossingsThisFrame[i].ageTicks + 1,
                idA = beamBodies[crossingsThisFrame[i].indA].id,
                idB = beamBodies[crossingsThisFrame[i].indB].id,
            };
        }


        //propagate scale
        for (int i = 0; i < beamsThisFrame; i++)
        {
            // Each child adds its scale to every ancestor along the parent links, stopping after
            // the first ancestor that is not itself a child. Example: two Single beams of scale 1
            // merged into a new beam of scale 0 leave it at 2. Child beams pass only scale,
            // because crossBeams already mixed both Child colors into the new beam when it was
            // created.
            if (beamRoles[i] == BeamRole.MaybeChild || beamRoles[i] == BeamRole.Child)
            {
                int firstParentInd = beamParentInd[i];
                int j = firstParentInd;
                while (j >= 0)
                {
                    var role = beamRoles[j];
                    beamBodies[j].scale += beamBodies[i].scale;
                    //Mix the colors
                    if (beamRoles[i] == BeamRole.MaybeChild)
                    {
                        beamBodies[j].colors = beamBodies[j].colors.Mix(beamBodies[i].colors);
                    }
                    if (role == BeamRole.MaybeChild || role == BeamRole.Child || role == BeamRole.ParentAndChild)
                    {
                        j = beamParentInd[j];
                    }
                    else
                    {
                        break;
                    }
                }

            }
        }




        //render beams and make reflected versions
        int reflectedBeamsThisFrame = 0;

        for (int i = 0; i < beamsThisFrame; i++)
        {

            // A reflected beam is split in two. Its body keeps the part up to the water, and a
            // copy starting at the water point carries the reflected part with y direction
            // negated. Example: distance 12, reflection distance 4 and direction (0.6,-0.8) put
            // the copy 8 units along, running 4 units along (0.6,0.8).
            if (beamIsReflected[i])
            {
                if (!beamWasReflected[i])
                {
                    // The spark sound plays only on the first frame of a reflection, when the beam
                    // was not reflected last frame.
                    AudioManager.Get().PlayRandomWithPrefix("beamSparks", 0);
                }

                BeamBody newBeam = beamBodies[i];

                newBeam.position = newBeam.position + newBeam.direction * (newBeam.distance - beamReflectionDistance[i]);
                newBeam.distance = beamReflectionDistance[i];
                newBeam.direction = new Vec2(newBeam.direction.x, -newBeam.direction.y);
                //the beam has to have a new id or its clipping will be mixed up
                newBeam.id = -newBeam.id;

                beamBodies[beamsThisFrame + reflectedBeamsThisFrame] = newBeam;

                //now move it
                beamBodies[i].distance -= beamReflectionDistance[i];

                // The copy takes over the role because it holds the beam's far end. The part above
                // water is downgraded: Child, ChildWithEffect and MaybeChild become Single, and
                // ParentAndChild becomes Parent.
                beamRoles[beamsThisFrame + reflectedBeamsThisFrame] = beamRoles[i];
                beamRoles[i] = beamRoles[i] == BeamRole.Child ? BeamRole.Single : beamRoles[i];
                beamRoles[i] = beamRoles[i] == BeamRole.ParentAndChild ? BeamRole.Parent : beamRoles[i];
                beamRoles[i] = beamRoles[i] == BeamRole.ChildWithEffect ? BeamRole.Single : beamRoles[i];
                beamRoles[i] = beamRoles[i] == BeamRole.MaybeChild ? BeamRole.Single : beamRoles[i];


                // The copy is not treated as reflected again and keeps the reflected ray's hit
                // object. Its id goes into the map so the next frame can find it.
                beamIsReflected[beamsThisFrame + reflectedBeamsThisFrame] = false;
                beamRaycastHitRRs[beamsThisFrame + reflectedBeamsThisFrame] = beamRaycastHitRRs[i];


                lineIdtoInd.Add(newBeam.id, (short)(beamsThisFrame + reflectedBeamsThisFrame));
                reflectedBeamsThisFrame++;
            }
        }


        //Visualize the beams with debug lines
        for (int i = 0; i < beamsThisFrame + reflectedBeamsThisFrame; i++)
        {
            Debug.DrawLine((Vector3)beamBodies[i].position, (Vector3)(beamBodies[i].position + beamBodies[i].direction * beamBodies[i].distance), Color.magenta, (float)GameTime.FixedTimeStep);
        }

        renderBeams(reflectedBeamsThisFrame);



        // totalBeamsLastFrame excludes reflected copies. Crossings made this frame become last
        // frame's records for the next call.
        totalBeamsLastFrame = beamsThisFrame;
        crossingsLastFrameCount = crossingsThisFrameCount;
        crossingsThisFrameCount = 0;
        beamsThisFrame = 0;
    }
    //responsible for instantiating the beam objects, establishing positions, and parents.
    private void renderBeams(int reflectedBeamsThisFrame)
    {
        // Pool slots 0 to beamCount-1 map one to one to this frame's beams followed by the
        // reflected copies.
        int beamCount = beamsThisFrame + reflectedBeamsThisFrame;

        // For each beam id of last frame that no longer exists this frame, an after-effect is spawned
        // from the pool object at last frame's index, and "beamEnd" is played.
        for (int i = 0; i < keyCountLastFrame; i++)
        {
            // ind is the beam's slot in the previous frame, and therefore also the pool slot that
            // showed it.
            int ind = map_ValuesLastFrame[i];

            // An id missing from this frame's map means the beam ended. An after-effect copies the
            // pool object's pose, scale and colors before that slot is reused below.
            if (!lineIdtoInd.ContainsKey(map_keysLastFrame[i]))
            {
                beamAfterEffect afterEffect = Instantiate(beamAfterEffectPrefab, beamObjectPool[ind].transform.position, beamObjectPool[ind].transform.rotation);
                afterEffect.transform.localScale = beamObjectPool[ind].beamEffect.red.transform.localScale;
                
                afterEffect.SetColors(beamObjectPool[ind].beamEffect.orangeCol, beamObjectPool[ind].beamEffect.redCol);
                afterEffect.spriteRen.material.SetFloat("_Scale", beamObjectPool[ind].beamEffect.red.transform.localScale.x);

                AudioManager.Get().Play("beamEnd");
                if (beamHitEffectPool[ind] != null)
                {
                    // Hit particles appear only if the vanished beam's role last frame was not one
                    // of the merged roles whose hit effect is kept hidden.
                    if (!(beamRolesLastFrame[ind] == BeamRole.MaybeChild || beamRolesLastFrame[ind] == BeamRole.Child || beamRolesLastFrame[ind] == BeamRole.ParentAndChild))
                    {
                        ParticleSystem hitParticles = Instantiate(beamAfterHitEffectPrefab, beamHitEffectPool[ind].transform.position, beamHitEffectPool[ind].transform.rotation);
                        hitParticles.transform.localScale = beamHitEffectPool[ind].transform.localScale;

                        var colorModule = hitParticles.colorOverLifetime;
                        Color orangeColor = beamHitEffectPool[ind].orange.spriteRen.color;
                        Color redColor = beamHitEffectPool[ind].red.spriteRen.color;
                        // Both gradient ends are made a quarter opaque.
                        orangeColor.a = 0.25f;
                        redColor.a = 0.25f; 
                        colorModule.color = new ParticleSystem.MinMaxGradient(
                            orangeColor,
                            redColor);
                    }
                }
            }
        }


        //create or reinitialize beam objects.
        for (int i = 0; i < beamCount; i++)
        {
            // A missing or destroyed slot gets a new object placed and initialised from this
            // frame's body. Hidden slots are only re-enabled, and every slot is resized further
            // below.
            if (beamObjectPool[i] == null || beamObjectPool[i].IsDestroyed)
            {
                BeamBody body = beamBodies[i];
                beamObjectPool[i] = FixTransform.InstantiateFixed(beamObjectPrefab, body.position);

                beamObjectPool[i].SetDimensions(body.position, beamWidth * body.scale, body.direction, body.distance, body.timePassed, beamWidthAnim, body.ownerId, body.id);
                beamObjectPool[i].beamEffect.SetColors(body.colors);
                beamObjectPool[i].Initialize();

            }
            else if (!beamObjectPool[i].gameObject.activeSelf)
            {
                beamObjectPool[i].gameObject.SetActive(true);
            }
        }
        //hide objects that are no longer needed.
        for (int i = beamCount; i < beamObjectPool.Length; i++)
        {
            // Hides slots past beamCount up to the first empty, destroyed or already hidden slot,
            // so the shown slots have to form an unbroken run from slot 0.
            if (beamObjectPool[i] == null || beamObjectPool[i].IsDestroyed || !beamObjectPool[i].gameObject.activeSelf)
                break;
            beamObjectPool[i].gameObject.SetActive(false);
        }






        //after all beams are updated, establish a hierarchy and beam lengths, by transferring the distance that should be removed
        //from a beam to its parent
        for (int i = 0; i < beamCount; i++)
        {

            BeamBody body = beamBodies[i];

            // Parent beams start beamParentOffset further along and are that much shorter. A local
            // copy is used, so beamBodies keeps the unshifted values. Example: offset 0.5 turns a
            // 10-unit parent into a 9.5-unit one that starts 0.5 later.
            if (beamRoles[i] == BeamRole.Parent || beamRoles[i] == BeamRole.ParentAndChild)
            {
                body.position += body.direction * beamParentOffset;
                body.distance -= beamParentOffset;
            }
            beamObjectPool[i].SetDimensions(body.position, beamWidth * body.scale, body.direction, body.distance, body.timePassed, beamWidthAnim, body.ownerId, body.id);
            beamObjectPool[i].beamEffect.SetColors(body.colors);
        }



        //update beam hit particle objects
        for (int i = 0; i < beamCount; i++)
        {
            // Hit effects are created at the beam end on first use and re-enabled otherwise. The
            // loops below hide those of merged beams and place the rest.
            if (beamHitEffectPool[i] == null)
            {
                Vec2 endPoint = beamBodies[i].position + beamBodies[i].direction * beamBodies[i].distance;
                beamHitEffectPool[i] = Instantiate(hitEffectPrefab, (Vector3)endPoint, Quaternion.identity);
            }
            else
            {
                beamHitEffectPool[i].gameObject.SetActive(true);
            }
        }

        //hide objects that are no longer needed.
        for (int i = beamCount; i < beamHitEffectPool.Length; i++)
        {
            // Unlike the beam objects, every hit-effect slot past beamCount is checked.
            if (beamHitEffectPool[i] != null && beamHitEffectPool[i].gameObject.activeSelf)
            {
                beamHitEffectPool[i].gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < beamCount; i++)
        {
            // Merged beams (Child, ParentAndChild, MaybeChild) end on another beam, so their hit
            // effect is hidden.
            if (beamRoles[i] == BeamRole.Child || beamRoles[i] == BeamRole.ParentAndChild || beamRoles[i] == BeamRole.MaybeChild)
            {
                beamHitEffectPool[i].gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < beamCount; i++)
        {
            if (!(beamRoles[i] == BeamRole.Child || beamRoles[i] == BeamRole.ParentAndChild || beamRoles[i] == BeamRole.MaybeChild))
            {
                Vec2 endPoint = beamBodies[i].position + beamBodies[i].direction * beamBodies[i].distance;
                Vec2 endDirection = beamBodies[i].direction;

                // A primary beam whose above-water part ends at the surface gets its effect
                // pointed straight down. Reflected copies sit at slots from beamsThisFrame upward,
                // so i < beamsThisFrame excludes them.
                if (beamIsReflected[i] && i<beamsThisFrame)
                {
                    endDirection = -Vec2.up;
                }
                else if(beamRaycastHitRRs[i] != null && !beamRaycastHitRRs[i].IsDestroyed && beamRoles[i] != BeamRole.ChildWithEffect)
                {
                    // Otherwise the hit object's layer decides the reaction, and ChildWithEffect
                    // beams push nothing. Every push uses the scale capped at 40, so a beam of
                    // scale 60 pushes like one of scale 40.
                    if (beamRaycastHitRRs[i].gameObject.layer == wallLayer || beamRaycastHitRRs[i].gameObject.layer == terrainLayer || beamRaycastHitRRs[i].gameObject.layer == lethalterrainLayer)
                    {
                        IPhysicsCollider pc = beamRaycastHitRRs[i].GetComponent<IPhysicsCollider>();
                        //we push platforms.
                        if (pc != null && !pc.IsDestroyed && endPoint.y > Constants.WATER_HEIGHT + 1)
                        {
                            // Platforms are pushed only when the end point is more than 1 unit
                            // above WATER_HEIGHT and time is not stopped for the owner. The hit
                            // effect is then turned to face into the surface along the negated
                            // normal.
                            if (!GameTime.IsTimeStoppedFor(beamBodies[i].ownerId))
                            {
                                Fix cappedScale = Fix.Min(beamBodies[i].scale, 40);
                                pc.AddForce(endDirection * beamPlatformPushForce * cappedScale);
                                endDirection = -PhysTools.NormalAtPoint(pc, endPoint);
                            }
                        }
                    }
                    else if (beamRaycastHitRRs[i].gameObject.layer == orbLayer)
                    {
                        var orb = beamRaycastHitRRs[i].GetComponent<Orb>();
                        if (orb != null && !orb.IsDestroyed)
                        {
                            orb.ApplyBeam(beamBodies[i]);

                        }
                    }
                    else if (beamRaycastHitRRs[i].gameObject.layer == affectorLayer)
                    {
                        // Black holes are pushed only while the owner's time runs.
                        if (!GameTime.IsTimeStoppedFor(beamBodies[i].ownerId))
                        {
                            var blackHole = beamRaycastHitRRs[i].GetComponent<BlackHole>();
                            if (blackHole != null && !blackHole.IsDestroyed)
                            {

                                Fix cappedScale = Fix.Min(beamBodies[i].scale, 40);
                                blackHole.AddForceLessMassInfluence(endDirection * beamBlackHolePushForce * cappedScale);
                            }
                        }
                    }
                    else if (beamRaycastHitRRs[i].gameObject.layer == playerLayer)
                    {
                        var hitBody = beamRaycastHitRRs[i].GetComponent<BoplBody>();
                        //We are indiscriminate of timestop here, as it makes the impact of the beam look better when they freeze in place in midair. Otherwise the push is applied immediately after timestop.
                        if (hitBody != null && !hitBody.IsDestroyed)
                        {
                            
                            Fix cappedScale = Fix.Min(beamBodies[i].scale, 40);
                            hitBody.AddForce(endDirection * beamRigidBodyPushFOrce * cappedScale, ForceMode2D.Force);
                        }
                    }

                }



                var rot = Quaternion.FromToRotation(Vector3.right, (Vector3)endDirection);
                beamHitEffectPool[i].transform.position = (Vector3)endPoint;
                beamHitEffectPool[i].transform.rotation = rot;
                // Effect size grows with scale from a base of 0.4: scale 1 gives 1.0 and scale 2
                // gives 1.6.
                var scalef = (float)beamBodies[i].scale * 0.6f + 0.4f;
                beamHitEffectPool[i].transform.localScale = new Vector3(scalef, scalef, 1);
                beamHitEffectPool[i].SetColors(beamBodies[i].colors);

            }
        }
    }
    /// <summary>
    /// Finds where beams A and B cross. Each unreflected part is checked against the other and
    /// against the reflected parts where present, up to four segment pairs. Distances on reflected
    /// parts get the unreflected length added, so both components are measured along the whole
    /// beam; x is used as the distance along A and y along B. Returns false when no pair meets.
    /// </summary>
    bool IntersectBeams(int indA, int indB, out Vec2 distAlongAB)
    {

        Vec2 pos1 = beamBodies[indA].position;
        Vec2 dir1 = beamBodies[indA].direction;
        // Unreflected length: the total distance minus the part that runs back from the water.
        Fix dist1 = beamBodies[indA].distance - (beamIsReflected[indA] ? beamReflectionDistance[indA] : Fix.Zero);

        Vec2 pos2 = beamBodies[indB].position;
        Vec2 dir2 = beamBodies[indB].direction;
        Fix dist2 = beamBodies[indB].distance - (beamIsReflected[indB] ? beamReflectionDistance[indB] : Fix.Zero);

        // Of several hits, the one nearest along A (x) is kept. The exception is when A was
        // reflected both last frame and now while B was not; then the hit nearest along B (y)
        // wins.
        bool dirSpaceAisReversed = beamWasReflected[indA] && beamIsReflected[indA];
        bool dirSpaceBisReversed = (beamWasReflected[indB] && beamIsReflected[indB]) || !dirSpaceAisReversed ;

        int count = 0;
        Fix minAlongAB = Fix.MaxValue;
        distAlongAB = Vec2.zero;

        Vec2 checkOrigPos = new Vec2(Fix.MaxValue, Fix.MaxValue);
        Vec2 checkPosA = new Vec2(Fix.MaxValue, Fix.MaxValue);
        Vec2 checkPosB = new Vec2(Fix.MaxValue, Fix.MaxValue);
        Vec2 checkPosAB = new Vec2(Fix.MaxValue, Fix.MaxValue);

        if (PhysTools.LineToLineIntersection(pos1, dir1, dist1, pos2, dir2, dist2,out checkOrigPos))
        {
            count++;
            if (dirSpaceBisReversed)
            {
                minAlongAB = checkOrigPos.x;
                distAlongAB = checkOrigPos;
            }
            else
            {
                minAlongAB = checkOrigPos.y;
                distAlongAB = checkOrigPos;
            }
        }
        // A's reflected part starts at A's water point with y mirrored. Example: with dist1 = 8, a
        // crossing 3 units along that part is reported at x = 11.
        if (beamIsReflected[indA])
        {
            Vec2 newPos1 = pos1 + dir1 * dist1;
            Vec2 newDir1 = new Vec2(dir1.x, -dir1.y);
            Fix newDist1 = beamReflectionDistance[indA];
            if (PhysTools.LineToLineIntersection(newPos1, newDir1, newDist1, pos2, dir2, dist2, out checkPosA))
            {

                checkPosA.x += dist1;
                count++;
                if (dirSpaceBisReversed && checkPosA.x < minAlongAB)
                {
                    minAlongAB = checkPosA.x;
                    distAlongAB = checkPosA;
                }
                else if (!dirSpaceBisReversed && checkPosA.y < minAlongAB)
                {
                    minAlongAB = checkPosA.y;
                    distAlongAB = checkPosA;
                }
            }
        }
        // Same for B's reflected part, with dist2 added to y.
        if (beamIsReflected[indB])
        {
            Vec2 newPos2 = pos2 + dir2 * dist2;
            Vec2 newDir2 = new Vec2(dir2.x, -dir2.y);
            Fix newDist2 = beamReflectionDistance[indB];
            if (PhysTools.LineToLineIntersection(pos1, dir1, dist1, newPos2, newDir2, newDist2, out checkPosB))
            {
                checkPosB.y += dist2;
                count++;
                if (dirSpaceBisReversed && checkPosB.x < minAlongAB)
                {
                    minAlongAB = checkPosB.x;
                    distAlongAB = checkPosB;
                }
                else if (!dirSpaceBisReversed && checkPosB.y < minAlongAB)
                {
                    minAlongAB = checkPosB.y;
                    distAlongAB = checkPosB;
                }
            }
        }
        // Both reflected parts against each other, offset on both axes.
        if (beamIsReflected[indA] && beamIsReflected[indB])
        {
            Vec2 newPos1 = pos1 + dir1 * dist1;
            Vec2 newDir1 = new Vec2(dir1.x, -dir1.y);
            Fix newDist1 = beamReflectionDistance[indA];
            Vec2 newPos2 = pos2 + dir2 * dist2;
            Vec2 newDir2 = new Vec2(dir2.x, -dir2.y);
            Fix newDist2 = beamReflectionDistance[indB];

            if (PhysTools.LineToLineIntersection(newPos1, newDir1, newDist1, newPos2, newDir2, newDist2, out checkPosAB))
            {
                checkPosAB.x += dist1;
                checkPosAB.y += dist2;
                count++;
                if (dirSpaceBisReversed && checkPosAB.x < minAlongAB)
                {
                    minAlongAB = checkPosAB.x;
                    distAlongAB = checkPosAB;
                }
                else if (!dirSpaceBisReversed && checkPosAB.y < minAlongAB)
                {
                    minAlongAB = checkPosAB.y;
                    distAlongAB = checkPosAB;
                }
            }

        }
        return count > 0;
    }

    /// <summary>
    /// Same search as IntersectBeams, but it always keeps the hit nearest along B (y). crossBeams
    /// uses it to find where other beams run into a merged beam.
    /// </summary>
    bool IntersectBeams_minimizedAlongB(int indA, int indB, out Vec2 distAlongAB)
    {

        Vec2 pos1 = beamBodies[indA].position;
        Vec2 dir1 = beamBodies[indA].direction;
        Fix dist1 = beamBodies[indA].distance - (beamIsReflected[indA] ? beamReflectionDistance[indA] : Fix.Zero);

        Vec2 pos2 = beamBodies[indB].position;
        Vec2 dir2 = beamBodies[indB].direction;
        Fix dist2 = beamBodies[indB].distance - (beamIsReflected[indB] ? beamReflectionDistance[indB] : Fix.Zero);

        int count = 0;
        Fix minAlongAB = Fix.MaxValue;
        distAlongAB = Vec2.zero;

        Vec2 checkOrigPos = new Vec2(Fix.MaxValue, Fix.MaxValue);
        Vec2 checkPosA = new Vec2(Fix.MaxValue, Fix.MaxValue);
        Vec2 checkPosB = new Vec2(Fix.MaxValue, Fix.MaxValue);
        Vec2 checkPosAB = new Vec2(Fix.MaxValue, Fix.MaxValue);


        if (PhysTools.LineToLineIntersection(pos1, dir1, dist1, pos2, dir2, dist2, out checkOrigPos))
        {
            count++;
            minAlongAB = checkOrigPos.y;
            distAlongAB = checkOrigPos;
        }
        if (beamIsReflected[indA])
        {
            Vec2 newPos1 = pos1 + dir1 * dist1;
            Vec2 newDir1 = new Vec2(dir1.x, -dir1.y);
            Fix newDist1 = beamReflectionDistance[indA];
            if (PhysTools.LineToLineIntersection(newPos1, newDir1, newDist1, pos2, dir2, dist2, out checkPosA))
            {

                checkPosA.x += dist1;
                count++;
                if (checkPosA.y < minAlongAB)
                {
                    minAlongAB = checkPosA.y;
                    distAlongAB = checkPosA;
                }

            }
        }
        if (beamIsReflected[indB])
        {
            Vec2 newPos2 = pos2 + dir2 * dist2;
            Vec2 newDir2 = new Vec2(dir2.x, -dir2.y);
            Fix newDist2 = beamReflectionDistance[indB];
            if (PhysTools.LineToLineIntersection(pos1, dir1, dist1, newPos2, newDir2, newDist2, out checkPosB))
            {
                checkPosB.y += dist2;
                count++;
                if (checkPosB.y < minAlongAB)
                {
                    minAlongAB = checkPosB.y;
                    distAlongAB = checkPosB;
                }
            }
        }
        if (beamIsReflected[indA] && beamIsReflected[indB])
        {
            Vec2 newPos1 = pos1 + dir1 * dist1;
            Vec2 newDir1 = new Vec2(dir1.x, -dir1.y);
            Fix newDist1 = beamReflectionDistance[indA];
            Vec2 newPos2 = pos2 + dir2 * dist2;
            Vec2 newDir2 = new Vec2(dir2.x, -dir2.y);
            Fix newDist2 = beamReflectionDistance[indB];

            if (PhysTools.LineToLineIntersection(newPos1, newDir1, newDist1, newPos2, newDir2, newDist2, out checkPosAB))
            {
                checkPosAB.x += dist1;
                checkPosAB.y += dist2;
                count++;
                if (checkPosAB.y < minAlongAB)
                {
                    minAlongAB = checkPosAB.y;
                    distAlongAB = checkPosAB;
                }
            }

        }
        return count > 0;
    }
    // Clips the first beam to the intersection distance with the second beam, and see the next beam all the way to the intersection 
    void crossBeams(int indA, int indB, int ageTicks, Vec2 distAlongAB)
    {

        // Both beams start as Child; the head-on case below changes this.
        beamRoles[indA] = BeamRole.Child;
        beamRoles[indB] = BeamRole.Child;



        BeamBody a = beamBodies[indA];
        BeamBody b = beamBodies[indB];
        // distA and distB are the unreflected lengths. diffA and diffB are how far past them the
        // crossing lies, which is its position on the reflected part when positive.
        Fix distA = a.distance- beamReflectionDistance[indA];
        Fix distB = b.distance - beamReflectionDistance[indB];
        Fix diffA = distAlongAB.x - distA;
        Fix diffB = distAlongAB.y - distB;


        // The crossing's distances along A and along B.
        Fix intersectD = distAlongAB.x;
        Fix intersectE = distAlongAB.y;

        //By default parent a's direction
        Vec2 newDirection = a.direction;

        Vec2 oldDirA = a.direction;
        Vec2 oldDirB = b.direction;


        Fix normalDot = 0.5f;

        Vec2 childPos = b.position;

        // Four cases, by which parts the crossing lies on: both reflected parts, only A's, only
        // B's, or neither. Reflection distances are reset to the length from the water to the
        // crossing, or to zero. The directions used for the new beam and for the head-on test are
        // those at the crossing, with y negated on reflected parts.
        if (intersectD > distA && intersectE > distB)
        {
            Vec2 oldDirUnreflected = new Vec2(a.direction.x, -a.direction.y);
            Vec2 newDirUnreflected = new Vec2(b.direction.x, -b.direction.y);

            // The crossing point on A's reflected part is A's water point plus diffA along A's
            // mirrored direction. The new beam takes the normalised halfway blend of the two
            // mirrored directions.
            childPos = a.position + a.direction * distA + oldDirUnreflected * diffA; 
            //setting beamReflectionDistance here makes the lineToLine-method search in reversed directions
            newDirection = Vec2.nlerp(newDirUnreflected, oldDirUnreflected, 0.5f); 
            beamReflectionDistance[indA] = diffA;
            beamReflectionDistance[indB] = diffB;
            beamIsReflected[indA] = true;
            beamIsReflected[indB] = true;

            oldDirA = oldDirUnreflected;
            oldDirB = newDirUnreflected;
        }
        else if (intersectD > distA)
        {
            // Crossing on A's reflected part only: the point is taken along B, and the blend uses
            // B's direction with A's mirrored one.
            childPos = b.position + b.direction * intersectE;
            Vec2 oldDirUnreflected = new Vec2(a.direction.x, -a.direction.y);
            newDirection = Vec2.nlerp(b.direction, oldDirUnreflected, 0.5f);
            beamReflectionDistance[indA] = diffA;
            beamReflectionDistance[indB] = Fix.Zero;
            beamIsReflected[indA] = true;
            beamIsReflected[indB] = false;
            oldDirA = oldDirUnreflected;
        }
        else if (intersectE > distB)
        {
            // Crossing on B's reflected part only: the point is taken along A, and the blend uses
            // A's direction with B's mirrored one.
            childPos = a.position + a.direction * intersectD;

            Vec2 newDirUnreflected = new Vec2(b.direction.x, -b.direction.y);
            newDirection = Vec2.nlerp(a.direction, newDirUnreflected, 0.5f);
            beamReflectionDistance[indA] = Fix.Zero;
            beamReflectionDistance[indB] = diffB;
            beamIsReflected[indA] = false;
            beamIsReflected[indB] = true;
            oldDirB = newDirUnreflected;
        }
        else
        {
            // Neither part reflected: the point is taken along B and the blend uses both plain
            // directions.
            childPos = b.position + b.direction * intersectE;
            newDirection = Vec2.nlerp(b.direction, a.direction, 0.5f);
            beamIsReflected[indA] = false;
            beamIsReflected[indB] = false;
            beamReflectionDistance[indA] = Fix.Zero;
            beamReflectionDistance[indB] = Fix.Zero;
        }
        // Both beams now end at the crossing; any reflected remainder is the diffA or diffB stored
        // above.
        beamBodies[indA].distance = distAlongAB.x;
        beamBodies[indB].distance = distAlongAB.y;


        int indNew;
        // Directions within 60 degrees of opposite (dot below -0.5) count as a head-on meeting. No
        // new beam is made, both become ChildWithEffect, and both parent links point at A.
        // Example: directions (1,0) and (-0.8,0.6) give dot -0.8.
        if (Vec2.Dot(oldDirA,oldDirB) < -normalDot)
        {
            crossingsThisFrame[crossingsThisFrameCount] = new BeamCrossing
            {
                ageTicks = ageTicks,
                indA = (short)indA,
                indB = (short)indB,
            };
            crossingsThisFrameCount++;

            indNew = indA;
            beamRoles[indA] = BeamRole.ChildWithEffect;
            beamRoles[indB] = BeamRole.ChildWithEffect;
        }
        else
        {
            // Otherwise a new beam starts crossBeamOffset past the crossing along the blended
            // direction. Its scale starts at 0 and is filled by propagation in UpdateBeams. Its
            // timePassed reflects how many ticks the crossing has existed.
            AddBeamBody(new BeamBody
            {
                scale = 0,
                colors = b.colors.Mix(a.colors),
                position = childPos + newDirection * crossBeamOffset,

                timePassed = ageTicks * GameTime.FixedTimeStep,
                distance = maxBeamDistance,
                direction = newDirection,
                id = int.MaxValue - crossingsThisFrameCount - 1,
                ownerId = Constants.ENVIRONMENTAL_PLAYER_ID
            });

            //add the reference and raycast the new beam
            indNew = beamsThisFrame - 1;
            // The new id is int.MaxValue minus one minus the number of crossings recorded earlier
            // this frame, so the first gets int.MaxValue - 1 and the second int.MaxValue - 2. The
            // same crossing order on the next frame gives the same ids, which keeps renderBeams
            // from treating the beam as ended.
            lineIdtoInd.Add(beamBodies[indNew].id, (short)indNew);

            crossingsThisFrame[crossingsThisFrameCount] = new BeamCrossing
            {
                ageTicks = ageTicks,
                indA = (short)indA,
                indB = (short)indB,
            };
            crossingsThisFrameCount++;

            beamRoles[indNew] = BeamRole.Parent;

            // The new beam is cast at once, so the cutting checks below use its real length.
            RaycastBeam(indNew);
            beamWasReflected[indNew] = false;
        }

        //The new parent of both
        beamParentInd[indA] = (short)indNew;
        beamParentInd[indB] = (short)indNew;

        // firstParent is the new beam, or A in the head-on case.
        int firstParent = indNew;

        //raycast all the reflected beams from firstParent
        for (int i = 0; i < firstParent; i++)
        {
            // Already merged beams before firstParent, other than A and B, can cut the new beam
            // short. Each hit nearer than its current length shortens it and makes it
            // ParentAndChild, feeding into that beam.
            if (i != indA && i != indB && beamRoles[i] != BeamRole.Single && beamRoles[i] != BeamRole.MaybeChild)
            {

                if (IntersectBeams_minimizedAlongB(firstParent, i, out distAlongAB))
                {

                    distA = beamBodies[firstParent].distance - beamReflectionDistance[firstParent];
                    distB = beamBodies[i].distance - beamReflectionDistance[i];
                    diffA = distAlongAB.x - distA;
                    diffB = distAlongAB.y - distB;
                    if (distAlongAB.x < beamBodies[firstParent].distance)
                    {
                        beamBodies[firstParent].distance = distAlongAB.x;
                        beamRoles[firstParent] = BeamRole.ParentAndChild;
                        beamParentInd[firstParent] = (short)i;
                        // The reflection state is recomputed for the shortened length; a diffA of
                        // zero or less means the cut lies before the water.
                        if (diffA <= Fix.Zero)
                        {
                            beamIsReflected[firstParent] = false;
                            beamReflectionDistance[firstParent] = Fix.Zero;
                        }
                        else
                        {
                            beamIsReflected[firstParent] = true;
                            beamReflectionDistance[firstParent] = diffA;
                        }
                    }
                }
            }
        }

        //raycast all original beams from firstParent

        for (int i = 0; i < initialBeamCount; i++)
        {
            // Unmerged primary beams other than A and B are cut where they run into the new beam,
            // A or B, whichever is nearest along their own length, and become MaybeChild of that
            // beam.
            if (beamRoles[i] == BeamRole.Single || beamRoles[i] == BeamRole.MaybeChild)
            {
                if (i != indA && i != indB)
                {
                    if (IntersectBeams_minimizedAlongB(firstParent, i, out distAlongAB))
                    {

                        distA = beamBodies[firstParent].distance - beamReflectionDistance[firstParent];
                        distB = beamBodies[i].distance - beamReflectionDistance[i];
                        diffA = distAlongAB.x - distA;
                        diffB = distAlongAB.y - distB;
                        // The cut is measured along beam i (y) and applied only when it is shorter
                        // than i's current length.
                        if (distAlongAB.y < beamBodies[i].distance)
                        {
                            beamBodies[i].distance = distAlongAB.y;
                            beamRoles[i] = BeamRole.MaybeChild;
                            beamParentInd[i] = (short)firstParent;
                            if (diffB <= Fix.Zero)
                            {
                                beamIsReflected[i] = false;
                                beamReflectionDistance[i] = Fix.Zero;
                            }
                            else
                            {
                                beamIsReflected[i] = true;
                                beamReflectionDistance[i] = diffB;
                            }
                        }
                    }
                    if (IntersectBeams_minimizedAlongB(indA, i, out distAlongAB))
                    {

                        distA = beamBodies[indA].distance - beamReflectionDistance[indA];
                        distB = beamBodies[i].distance - beamReflectionDistance[i];
                        diffA = distAlongAB.x - distA;
                        diffB = distAlongAB.y - distB;
                        if (distAlongAB.y < beamBodies[i].distance)
                        {
                            beamBodies[i].distance = distAlongAB.y;
                            beamParentInd[i] = (short)indA;
                            beamRoles[i] = BeamRole.MaybeChild;
                            if (diffB <= Fix.Zero)
                            {
                                beamIsReflected[i] = false;
                                beamReflectionDistance[i] = Fix.Zero;
                            }
                            else
                            {
                                beamIsReflected[i] = true;
                                beamReflectionDistance[i] = diffB;
                            }
                        }
                    }
                    if (IntersectBeams_minimizedAlongB(indB, i, out distAlongAB))
                    {

                        distA = beamBodies[indB].distance - beamReflectionDistance[indB];
                        distB = beamBodies[i].distance - beamReflectionDistance[i];
                        diffA = distAlongAB.x - distA;
                        diffB = distAlongAB.y - distB;
                        if (distAlongAB.y < beamBodies[i].distance)
                        {
                            beamBodies[i].distance = distAlongAB.y;
                            beamRoles[i] = BeamRole.MaybeChild;
                            beamParentInd[i] = (short)indB;

                            if (diffB <= Fix.Zero)
                            {
                                beamIsReflected[i] = false;
                                beamReflectionDistance[i] = Fix.Zero;
                            }
                            else
                            {
                                beamIsReflected[i] = true;
                                beamReflectionDistance[i] = diffB;
                            }
                        }
                    }

                }
            }
        }

    }

    //Raycasts in the beam direction, and if it hits nothing it will bounce down into the water
    public bool RaycastBeam(Vec2 pos, Vec2 dir, out Fix beamLength, out Fix beamRefl)
    {
        // Stateless version of the cast below. It reports the length up to the hit or the water
        // surface in beamLength and the reflected ray's length in beamRefl, and returns true only
        // when the beam is reflected.
        var info = RaycastToClosest(pos, dir, maxBeamDistance, beamHitMask);
        bool isHit = (bool)info;
        if (info.nearDist > maxBeamDistance)//either is infinity or too big
        {
            info.nearDist = maxBeamDistance;
        }


        // Both outputs are set before any early return; beamRefl stays zero unless the reflected
        // cast runs.
        beamRefl = Fix.Zero;
        beamLength = info.nearDist;
        // A hit below WATER_HEIGHT counts as no hit. The ray is then taken at full length, and if
        // that end is under water on a non-space level the beam meets the surface.
        if (!isHit || info.nearPos.y < Constants.WATER_HEIGHT)
        {
            info.nearPos = pos + dir * maxBeamDistance;
            if (Constants.leveltype != LevelType.space && info.nearPos.y < Constants.WATER_HEIGHT)
            {
                // The surface point comes from similar triangles. Example: with a water height of
                // 0, origin (0,10), direction (0.6,-0.8) and max distance 100, ned is (60,-80) and
                // heightDiff is -10. The water point is then (7.5,0), 12.5 units away.
                Fix heightDiff = Constants.WATER_HEIGHT - pos.y;
                
                
                
                var ned = dir * maxBeamDistance;
                // A horizontal ray would divide by zero, so its y is set to 0.001.
                if (ned.y == 0)
                    ned.y = 0.001f;
                var waterhit = new Vec2(ned.x * heightDiff / ned.y, heightDiff) + pos;
                var newdir = dir;
                newdir.y = -newdir.y;
                // Beams within about 4.4 degrees of straight down (dot with down at least 0.997)
                // end at the surface without reflecting, and the method returns false.
                if ((Vec2.Dot(dir, Vec2.down) >= 0.997f))
                {
                    beamLength = Vec2.Distance(waterhit, pos);
                    return false;
                }

                // The reflected ray starts at the water point with y mirrored and is clamped to
                // maxBeamDistance like the first cast.
                var refl = RaycastToClosest(waterhit, newdir, maxBeamDistance, beamHitMask);
                if (refl.nearDist > maxBeamDistance)//either is infinity or too big
                {
                    refl.nearDist = maxBeamDistance;
                }
                beamLength = Vec2.Distance(waterhit, pos);
                beamRefl = refl.nearDist;
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Casts beam ind and stores its total length, reflection flag, reflection length and hit
    /// object. The stored distance is the length to the water plus the reflected length, so later
    /// code subtracts beamReflectionDistance to get the part above water.
    /// </summary>
    void RaycastBeam(int ind)
    {
        //Raycast, and if that returns nothing, refract once
        var info = RaycastToClosest(beamBodies[ind].position, beamBodies[ind].direction, maxBeamDistance, beamHitMask);
        // Converting the result to bool gives its hit flag.
        bool isHit = (bool)info;
        if (info.nearDist > maxBeamDistance)//either is infinity or too big
        {
            info.nearDist = maxBeamDistance;
        }

        beamIsReflected[ind] = false;
        beamReflectionDistance[ind] = Fix.Zero;
        // Set from the first cast even when that hit is then ignored; the reflected cast replaces
        // it.
        beamRaycastHitRRs[ind] = info.pp.fixTrans;

        if (!isHit || info.nearPos.y < Constants.WATER_HEIGHT)
        {
            info.nearPos = beamBodies[ind].position + beamBodies[ind].direction * maxBeamDistance;
            if (Constants.leveltype != LevelType.space && info.nearPos.y < Constants.WATER_HEIGHT)
            {
                Fix heightDiff = Constants.WATER_HEIGHT - beamBodies[ind].position.y;
                
                
                var ned = beamBodies[ind].direction * maxBeamDistance;
                if (ned.y == 0)
                    ned.y = 0.001;
                var waterhit = new Vec2(ned.x * heightDiff / ned.y, heightDiff) + beamBodies[ind].position;
                var newdir = beamBodies[ind].direction;
                newdir.y *= -1;
                if ((Vec2.Dot(beamBodies[ind].direction, Vec2.down) >= 0.997f))
                {
                    // beamReflectionDistance was reset to zero above, so this stores only the
                    // distance to the surface.
                    beamBodies[ind].distance = Vec2.Distance(waterhit, beamBodies[ind].position) + beamReflectionDistance[ind];
                    return;
                }

                var refl = RaycastToClosest(waterhit, newdir, maxBeamDistance, beamHitMask);
                if (refl.nearDist > maxBeamDistance)//either is infinity or too big
                {
                    refl.nearDist = maxBeamDistance;
                }


                // Distance becomes the path to the water plus the reflected length, e.g. 12.5 + 4
                // = 16.5.
                beamIsReflected[ind] = true;
                beamReflectionDistance[ind] = refl.nearDist;
                beamRaycastHitRRs[ind] = refl.pp.fixTrans;
                info.nearDist = Vec2.Distance(waterhit, beamBodies[ind].position) + beamReflectionDistance[ind];
            }
        }
        beamBodies[ind].distance = info.nearDist;
    }


    /// <summary>
    /// 
    /// DUPLICATES
    /// 
    /// </summary>


    static int framesBeforeDuplicatesStartShaking = 60;
    /// <summary>
    /// Entry in the removal list: frames left, the object, the shake offset applied last frame, and
    /// for open-ended entries the hierarchy number used to end them (-1 otherwise).
    /// </summary>
    public struct DatedMonoUpdatable
    {
        public int lifespanFrames;
        public FixTransform obj;
        public Vec2 offsetLastFrame;
        public int HierarchyNumberIfPermanent;
    }
    /// <summary>
    /// Queues go for removal after the given number of updates, shaking during the final frames up
    /// to 60, and flags it as duplicated.
    /// </summary>
    public void AddObjectToDeleteList(FixTransform go, int frames)
    {
        duplicatedObjects.Add(new DatedMonoUpdatable { obj = go, lifespanFrames = frames, offsetLastFrame = Vec2.zero, HierarchyNumberIfPermanent = -1 });
        go.IsDuplicated = true;
    }
    /// <summary>
    /// Queues go with a lifespan of int.MaxValue. Calling DeleteObjectFromDuplicateListWithId with
    /// the same number starts its countdown.
    /// </summary>
    public void AddObjectToDeleteList_lifespanUntilCalledAgain(FixTransform go, int HierarchyNumber)
    {
        duplicatedObjects.Add(new DatedMonoUpdatable { obj = go, lifespanFrames = int.MaxValue, offsetLastFrame = Vec2.zero, HierarchyNumberIfPermanent = HierarchyNumber });
        go.IsDuplicated = true;
    }
    /// <summary>
    /// Shortens the first matching entry whose remaining frames exceed 60 + additionalDelayFrames
    /// to exactly that, so it idles for the delay, shakes for 60 frames and is then removed.
    /// Matching entries already at or below that limit are left alone and the search moves on.
    /// Example: a delay of 30 sets 90 frames.
    /// </summary>
    public void DeleteObjectFromDuplicateListWithId(int HierarchyNumber, int additionalDelayFrames)
    {
        for (int i = 0; i < duplicatedObjects.Count; i++)
        {
            if (duplicatedObjects[i].HierarchyNumberIfPermanent == HierarchyNumber)
            {
                if (duplicatedObjects[i].lifespanFrames > framesBeforeDuplicatesStartShaking + additionalDelayFrames)
                {
                    var temp = duplicatedObjects[i];
                    temp.lifespanFrames = framesBeforeDuplicatesStartShaking + additionalDelayFrames;
                    duplicatedObjects[i] = temp;
                    return;
                }
            }
        }
    }


    /// <summary>
    /// Plays the despawn sound, bursts particles shaped like the object and destroys it. The object
    /// needs a SpriteRenderer, whose bounds area sets the particle counts.
    /// </summary>
    private void DeleteDuplicatedObject(DatedMonoUpdatable dobj)
    {
        AudioManager.Get().PlayWithRandomPitchVariation("spawnOutDuplicate", 0.25f);

        ParticleSystem p = Instantiate(duplicatorParticlePrefab, (Vector3)dobj.obj.position, Quaternion.identity);

        SpriteRenderer rend = dobj.obj.GetComponent<SpriteRenderer>();
        ParticleSystem.ShapeModule sm = p.shape;
        sm.sprite = rend.sprite;
        p.transform.rotation = dobj.obj.transform.rotation;
        Vector2 sizevec = rend.bounds.size;
        // Resizable platforms use a rectangle of the rounded rect's full size (extents plus
        // radius, doubled), and both bursts scale with the square of its Scale.
        if (dobj.obj.CompareTag("ResizablePlatform"))
        {
            var rr = rend.GetComponent<DPhysicsRoundedRect>();
            Vector3 rectScale = (Vector3)(rr.CalcExtents() + new Vec2(rr.radius, rr.radius)) * 2;
            rectScale.z = 1;
            // The child burst count is half the sprite area, at least 2, times Scale squared.
            // Example: bounds of 4 by 2 with Scale 1 give 4.
            int nr = (int)(Mathf.Max(sizevec.x * sizevec.y * 0.5f, 2) * (float)rr.Scale * (float)rr.Scale);
            var p2 = p.transform.GetChild(0).GetComponent<ParticleSystem>();
            var sm2 = p2.shape;
            var em2 = p2.emission;
            sm2.shapeType = ParticleSystemShapeType.Rectangle;
            sm2.scale = rectScale;
            var tempBurst = em2.GetBurst(0);
            tempBurst.count = nr;
            em2.SetBurst(0, tempBurst);

            // The main burst uses 2% of the area, at least 2; an area of 8 gives max(0.16, 2) = 2.
            nr = (int)(Mathf.Max(sizevec.x * sizevec.y * 0.02f, 2) * (float)rr.Scale * (float)rr.Scale);
            var em3 = p.emission;
            var tempBurst2 = em3.GetBurst(0);
            tempBurst2.count = nr;
            sm.shapeType = ParticleSystemShapeType.Rectangle;
            sm.scale = rectScale;
            em3.SetBurst(0, tempBurst2);
        }
        else
        {
            // Other objects use their own sprite as the emission shape, scaled by the object's
            // Scale, with the same area-based counts and no Scale factor.
            int nr = (int)Mathf.Max(sizevec.x * sizevec.y * 0.5f, 2);
            var p2 = p.transform.GetChild(0).GetComponent<ParticleSystem>();
            var sm2 = p2.shape;
            var em2 = p2.emission;
            sm2.scale = new Vector3(sm2.scale.x * (float)dobj.obj.Scale, sm2.scale.y * (float)dobj.obj.Scale, 1);
            sm2.sprite = rend.sprite;
            var tempBurst = em2.GetBurst(0);
            tempBurst.count = nr;
            em2.SetBurst(0, tempBurst);


            nr = (int)Mathf.Max(sizevec.x * sizevec.y * 0.02f, 2);
            var em3 = p.emission;
            sm.sprite = rend.sprite;
            sm.scale = new Vector3(sm.scale.x * (float)dobj.obj.Scale, sm.scale.y * (float)dobj.obj.Scale, 1);
            var tempBurst2 = em3.GetBurst(0);
            tempBurst2.count = nr;
            em3.SetBurst(0, tempBurst2);
        }

        p.Play();
        
        // The object is destroyed only after the effect has read its sprite, pose and scale.
        Updater.DestroyFix(dobj.obj.gameObject);
    }


    /// <summary>
    /// Counts every entry down one frame, drops entries whose object is gone, deletes those past
    /// zero and shakes those in their last 60 frames.
    /// </summary>
    public void UpdateDuplicatedObjects()
    {
        // Walks backward so that RemoveAt does not shift entries still to be visited.
        for (int i = duplicatedObjects.Count - 1; i >= 0; i--)
        {
            if (duplicatedObjects[i].obj == null || duplicatedObjects[i].obj.IsDestroyed)
            {
                duplicatedObjects.RemoveAt(i);
                continue;
            }
            var temp = duplicatedObjects[i];
            temp.lifespanFrames -= 1;
            duplicatedObjects[i] = temp;

            // A deleted object's entry stays in the list; the null or IsDestroyed test removes it
            // on a later call.
            if (duplicatedObjects[i].lifespanFrames < 0)
            {
                DeleteDuplicatedObject(duplicatedObjects[i]);
            }
            else
            {
                if (duplicatedObjects[i].lifespanFrames < framesBeforeDuplicatesStartShaking)
                {
                    // Shake grows linearly from 0 to 1 over the last 60 frames. Example: 45 frames
                    // left give 1 - 45/60 = 0.25, so the offset is a random unit vector times
                    // 0.0625. Last frame's offset is undone first so the object does not drift.
                    Fix wiggleMagnitude = 1 - (Fix)duplicatedObjects[i].lifespanFrames / framesBeforeDuplicatesStartShaking;
                    temp = duplicatedObjects[i];
                    temp.obj.position -= temp.offsetLastFrame;
                    temp.offsetLastFrame = Updater.RandomUnitVector() * wiggleMagnitude*0.25f;
                    temp.obj.position += temp.offsetLastFrame;
                    duplicatedObjects[i] = temp;                }
            }
        }
    }

    /// <summary>
    /// 
    /// COMPOSITES AND SHAPE ADDITIONS
    /// 
    /// </summary>

    
    public void AddCircleToRR(int circleId, int roundedRectId)
    {
        // Attaches the circle to the rounded rect's composite if it has one; otherwise a composite
        // is built from the pair.
        int rrInd = roundedRects.ColliderIndex(roundedRectId);
        if (roundedRects.physicsBodies[rrInd].IsComposite())
        {
            CompositeBody composite = roundedRects.physicsBodies[rrInd].compositeParent;
            AttachCirleToComposite(circleId, composite);
        }
        else
        {
            AttachCircleToRoundedRect(circleId, roundedRectId);
        }
    }

    /// <summary>
    /// Same dispatch for a box.
    /// </summary>
    public void AddBoxToRR(int boxId, int roundedRectId)
    {
        int rrInd = roundedRects.ColliderIndex(roundedRectId);
        if (roundedRects.physicsBodies[rrInd].IsComposite())
        {
            CompositeBody composite = roundedRects.physicsBodies[rrInd].compositeParent;
            AttachBoxToComposite(boxId, composite);
        }
        else
        {
            AttachBoxToRoundedRect(boxId, roundedRectId);
        }
    }


    /// <summary>
    /// Detaches a circle by rebuilding. The id is removed, a fresh composite is built from the
    /// remaining ids and given the old velocities, and the old composite is reset. With one member
    /// left, that body is simply freed; with none, nothing is built.
    /// </summary>
    public void RemoveCircleFromComposite(int circleId, CompositeBody b)
    {
        int ind = circles.ColliderIndex(circleId);

        b.circleIds.Remove(circleId);

        // CreateMultiComposite anchors the new composite on the first remaining rounded rect, so
        // one must remain whenever two or more members are left.
        CompositeBody newComposite = CreateMultiComposite(b.circleIds, b.boxIds, b.roundedRectIds);

        if (newComposite != null)
        {
            newComposite.combinedBody.angularVelocity = b.combinedBody.angularVelocity;
            newComposite.combinedBody.velocity = b.combinedBody.velocity;
        }

        b.Reset();
        // The detached circle's own link is cleared last, after the old composite is reset.
        circles.physicsBodies[ind].compositeParent = null;
    }

    /// <summary>
    /// Box counterpart of RemoveCircleFromComposite.
    /// </summary>
    public void RemoveBoxFromComposite(int boxId, CompositeBody b)
    {
        int ind = boxes.ColliderIndex(boxId);

        b.boxIds.Remove(boxId);

        CompositeBody newComposite = CreateMultiComposite(b.circleIds, b.boxIds, b.roundedRectIds);
        if (newComposite != null)
        {
            newComposite.combinedBody.angularVelocity = b.combinedBody.angularVelocity;
            newComposite.combinedBody.velocity = b.combinedBody.velocity;
        }
        b.Reset();

        boxes.physicsBodies[ind].compositeParent = null;
    }

    /// <summary>
    /// Rounded-rect counterpart of RemoveCircleFromComposite.
    /// </summary>
    public void RemoveRoundedRectFromComposite(int rrId, CompositeBody b)
    {
        int ind = roundedRects.ColliderIndex(rrId);

        b.roundedRectIds.Remove(rrId);

        CompositeBody newComposite = CreateMultiComposite(b.circleIds, b.boxIds, b.roundedRectIds);
        if (newComposite != null)
        {
            newComposite.combinedBody.angularVelocity = b.combinedBody.angularVelocity;
            newComposite.combinedBody.velocity = b.combinedBody.velocity;
        }
        b.Reset();
        roundedRects.physicsBodies[ind].compositeParent = null;
    }

    /// <summary>
    /// Builds a composite from id lists. Zero ids give null, and one id frees that body and also
    /// gives null. Otherwise the first rounded rect's PhysicsBody is copied as the combined body
    /// and its position as the composite position, and each circle and box is merged in through
    /// CombineBodies.
    /// </summary>
    CompositeBody CreateMultiComposite(List<int> circleIds, List<int> boxIds, List<int> roundedRectIds)
    {
        int count = circleIds.Count + boxIds.Count + roundedRectIds.Count;
        if (count == 0)
            return null;
        if (count == 1)
        {
            if (circleIds.Count == 1)
            {
                int indC = circles.ColliderIndex(circleIds[0]);
                circles.physicsBodies[indC].compositeParent = null;
            }
            else if (boxIds.Count == 1)
            {
                int indB = boxes.ColliderIndex(boxIds[0]);
                boxes.physicsBodies[indB].compositeParent = null;
            }
            else
            {
                int indR = roundedRects.ColliderIndex(roundedRectIds[0]);
                roundedRects.physicsBodies[indR].compositeParent = null;
            }
            return null;
        }

        CompositeBody c = CompositeBody.CreateNewComposite(composites);

        int ind = roundedRects.ColliderIndex(roundedRectIds[0]);
        c.combinedBody = roundedRects.physicsBodies[ind];
        c.position = roundedRects.colliders[ind].Pos();


        roundedRects.physicsBodies[ind].compositeParent = c;
        c.roundedRectIds.Add(roundedRectIds[0]);
        for (int i = 0; i < circleIds.Count; i++)
        {
            AttachCirleToComposite(circleIds[i], c);
        }
        for (int i = 0; i < boxIds.Count; i++)
        {
            AttachBoxToComposite(boxIds[i], c);
        }
        return c;
    }

    /// <summary>
    /// Adds the circle's mass and inertia to the composite and stores its offset from the composite
    /// position in the composite's frame. The composite's combined body and position must already
    /// be set.
    /// </summary>
    void AttachCirleToComposite(int circleId, CompositeBody b2)
    {
        //assuming the rr has been added correctly and the composite isnt null.

        int ind = circles.ColliderIndex(circleId);

        Vec2 c1Centre = circles.colliders[ind].center;
        Vec2 c2Centre = b2.position;

        b2.circleIds.Add(circleId);
        circles.physicsBodies[ind].compositeParent = b2;

        CombineBodies(ref (circles.physicsBodies[ind]), ref (b2.combinedBody), c1Centre, c2Centre, b2);
    }

    /// <summary>
    /// Box counterpart of AttachCirleToComposite.
    /// </summary>
    void AttachBoxToComposite(int boxId, CompositeBody b2)
    {

        int ind = boxes.ColliderIndex(boxId);

        Vec2 bxCentre = boxes.colliders[ind].center;
        Vec2 c2Centre = b2.position;
        b2.boxIds.Add(boxId);
        boxes.physicsBodies[ind].compositeParent = b2;

        CombineBodies(ref (boxes.physicsBodies[ind]), ref (b2.combinedBody), bxCentre, c2Centre, b2);
    }

    /// <summary>
    /// Merges small into the composite anchored on big. Masses and moments of inertia are summed
    /// and inverted, and orientation, friction, bounciness, gravity scale, drag and velocities come
    /// from big. Small's offset and angle are stored relative to big. Example: inverse masses 0.5
    /// and 0.25 are masses 2 and 4, so the combined inverse mass is 1/6.
    /// </summary>
    void CombineBodies(ref PhysicsBody small, ref PhysicsBody big, Vec2 smallPos, Vec2 bigPos, CompositeBody newComposite)
    {
        Fix smallmass = 1 / small.inverseMass;
        Fix bigmass = 1 / big.inverseMass;
        Fix smallMI = 1 / small.inverseMomentOfInertia;
        Fix bigMI = 1 / big.inverseMomentOfInertia;
        Fix inverseMass = 1 / (smallmass + bigmass);

        big.relativeOrientation = Fix.Zero;

        newComposite.combinedBody.orientation = big.orientation;

        small.relativeOrientation = small.orientation - big.orientation;

        big.relativePos = Vec2.zero;
        // The world offset is rotated by minus big's orientation through a complex multiply, so it
        // stays fixed in the composite's frame as the composite turns.
        small.relativePos = Vec2.ComplexMul(smallPos - bigPos, new Vec2(-newComposite.combinedBody.orientation));

        newComposite.position = bigPos;

        // Inverse moment of inertia of the composite, from the summed moments.
        Fix Inertia = 1 / (smallMI + bigMI);

        newComposite.combinedBody.force = big.force;

        // Member forces are zeroed so they are not applied again separately; the composite already
        // inherited big's force above.
        if (!small.IsComposite())
            small.force = Vec2.zero;
        if (!big.IsComposite())
            big.force = Vec2.zero;

        newComposite.combinedBody.dynamicFriction = big.dynamicFriction;
        newComposite.combinedBody.staticFriction = big.staticFriction;
        newComposite.combinedBody.bounciness = big.bounciness;

        newComposite.combinedBody.inverseMomentOfInertia = Inertia;
        newComposite.combinedBody.inverseMass = inverseMass;
        newComposite.combinedBody.gravityScale = big.gravityScale;
        newComposite.combinedBody.airDrag = big.airDrag;
        newComposite.combinedBody.rotationalDrag = big.rotationalDrag;

        newComposite.combinedBody.angularVelocity = big.angularVelocity;
        newComposite.combinedBody.velocity = big.velocity;

        newComposite.combinedBody.compositeParent = null;


    }

    /// <summary>
    /// If both bodies are already in composites, nothing happens, and if neither is, a new
    /// composite forms with the rounded rect as the big body. When only the rounded rect is in a
    /// composite the circle joins it; when only the circle is, nothing happens.
    /// </summary>
    void AttachCircleToRoundedRect(int circleId, int rrId)
    {

        int c1Ind = circles.ColliderIndex(circleId);
        int c2Ind = roundedRects.ColliderIndex(rrId);


        PhysicsBody b1 = circles.physicsBodies[c1Ind];
        PhysicsBody b2 = roundedRects.physicsBodies[c2Ind];

        if ((b1.IsComposite() && b2.IsComposite()))
            return;

        if (!b1.IsComposite() && !b2.IsComposite())
        {
            CompositeBody c = CompositeBody.CreateNewComposite(composites);

            circles.physicsBodies[c1Ind].compositeParent = c;
            roundedRects.physicsBodies[c2Ind].compositeParent = c;

            Vec2 c1Centre = circles.colliders[c1Ind].center;
            Vec2 c2Centre = roundedRects.colliders[c2Ind].box.center;

            c.circleIds.Add(circleId);
            c.roundedRectIds.Add(rrId);

            CombineBodies(ref (circles.physicsBodies[c1Ind]), ref (roundedRects.physicsBodies[c2Ind]), c1Centre, c2Centre, c);
            

        }
        else if (!b1.IsComposite() || b2.IsComposite())
        {
            AttachCirleToComposite(circleId, b2.compositeParent);
        }
    }


    /// <summary>
    /// Same rules for a box: it joins only when the rounded rect alone is in a composite, and a box
    /// already in a composite is left as it is.
    /// </summary>
    void AttachBoxToRoundedRect(int boxId, int rrId)
    {

        int c1Ind = roundedRects.ColliderIndex(rrId);
        int c2Ind = boxes.ColliderIndex(boxId);


        PhysicsBody b1 = roundedRects.physicsBodies[c1Ind];
        PhysicsBody b2 = boxes.physicsBodies[c2Ind];

        if (b1.IsComposite() && b2.IsComposite())
            return;

        if (!b1.IsComposite() && !b2.IsComposite())
        {
            CompositeBody c = CompositeBody.CreateNewComposite(composites);


            boxes.physicsBodies[c2Ind].compositeParent = c;
            roundedRects.physicsBodies[c1Ind].compositeParent = c;

            Vec2 c1Centre = boxes.colliders[c2Ind].center;
            Vec2 c2Centre = roundedRects.colliders[c1Ind].box.center;

            c.roundedRectIds.Add(rrId);
            c.boxIds.Add(boxId);

            CombineBodies(ref (boxes.physicsBodies[c2Ind]), ref (roundedRects.physicsBodies[c1Ind]), c1Centre, c2Centre, c);


        }
        else if (b1.IsComposite() && !b2.IsComposite())
        {
            AttachBoxToComposite(boxId, b1.compositeParent);
        }
    }

    /// <summary>
    /// Two free circles form a new composite with the second circle as the big body. A free circle
    /// joins the other circle's composite, and two circles already in composites are left alone.
    /// </summary>
    void AttachCircles(int circleId1, int circleId2)
    {

        int c1Ind = circles.ColliderIndex(circleId1);
        int c2Ind = circles.ColliderIndex(circleId2);

        PhysicsBody b1 = circles.physicsBodies[c1Ind];
        PhysicsBody b2 = circles.physicsBodies[c2Ind];

        if (!b1.IsComposite() || !b2.IsComposite())
        {
            if (!b1.IsComposite() && !b2.IsComposite())
            {
                CompositeBody c = CompositeBody.CreateNewComposite(composites);

                Vec2 c1Centre = circles.colliders[c1Ind].center;
                Vec2 c2Centre = circles.colliders[c2Ind].center;

                c.circleIds.Add(circleId1);
                c.circleIds.Add(circleId2);

                circles.physicsBodies[c1Ind].compositeParent = c;
                circles.physicsBodies[c2Ind].compositeParent = c;

                CombineBodies(ref (circles.physicsBodies[c1Ind]), ref (circles.physicsBodies[c2Ind]), c1Centre, c2Centre, c);
            }
            else if (b1.IsComposite() && !b2.IsComposite())
            {
                AttachCirleToComposite(circleId2, circles.physicsBodies[c1Ind].compositeParent);
            }
            else
            {
                AttachCirleToComposite(circleId1, circles.physicsBodies[c2Ind].compositeParent);
            }
        }
    }


    /// <summary>
    /// 
    /// COLLIDER REGISTRATIONS
    /// 
    /// </summary>

    public void DestroyCircle(PhysicsParent physicsParent)
    {

        // Before removal the composite is synced from its transform, so the rebuilt composite
        // starts from current poses.
        int ind = circles.ColliderIndex(physicsParent.instanceId);
        var composite = circles.physicsBodies[ind].compositeParent;
        if (composite != null && !composite.IsDestroyed)
        {
            SynCompositeToFixTransAndRelativeValues(composite);
            RemoveCircleFromComposite(physicsParent.instanceId, composite);
        }

        circles.RemoveCollider(physicsParent);
    }

    /// <summary>
    /// Box counterpart of DestroyCircle.
    /// </summary>
    public void DestroyBox(PhysicsParent physicsParent)
    {
        int ind = boxes.ColliderIndex(physicsParent.instanceId);
        var composite = boxes.physicsBodies[ind].compositeParent;
        if (composite != null && !composite.IsDestroyed)
        {
            SynCompositeToFixTransAndRelativeValues(composite);
            RemoveBoxFromComposite(physicsParent.instanceId, composite);
        }
        boxes.RemoveCollider(physicsParent);
    }

    public void DestroyRoundedRect(PhysicsParent physicsParent)
    {

        // Removing a rounded rect that belongs to a composite also removes every circle and box of
        // that composite from their lists, then resets the composite. ContainsParent skips ids
        // already gone.
        int ind = roundedRects.ColliderIndex(physicsParent.instanceId);

        var composite = roundedRects.physicsBodies[ind].compositeParent;
        if (composite != null && !composite.IsDestroyed)
        {
            for (int i = 0; i < composite.boxIds.Count; i++)
            {
                if (boxes.ContainsParent(composite.boxIds[i]))
                {
                    int iind = boxes.ColliderIndex(composite.boxIds[i]);
                    PhysicsParent pp = boxes.physicsParents[iind];
                    boxes.RemoveCollider(pp);
                }
            }
            for (int i = 0; i < composite.circleIds.Count; i++)
            {
                if (circles.ContainsParent(composite.circleIds[i]))
                {
                    int iind = circles.ColliderIndex(composite.circleIds[i]);
                    PhysicsParent pp = circles.physicsParents[iind];
                    circles.RemoveCollider(pp);
                }
            }
            composite.Reset();
        }
        roundedRects.RemoveCollider(physicsParent);
    }

    /// <summary>
    /// 
    /// INTEGRATION
    /// 
    /// </summary>

    Vec2 IntegrateBody(ref PhysicsBody body, Fix deltaTime)
    {
        // Semi-implicit Euler: velocity gains gravity over deltaTime and force times the fixed
        // step, and the returned displacement uses the updated velocity. The force term ignores
        // deltaTime, so forces added while time is stopped still change velocity and act once time
        // resumes. Drag is skipped for a zero step, and force is cleared after use.
        body.velocity += deltaTime * new Vec2(Fix.Zero, gravityAccel * body.gravityScale) + GameTime.FixedTimeStep * body.force * body.inverseMass;
        body.orientation += deltaTime * body.angularVelocity;
        // Wraps into [0, 2pi); adding 2pi before the second modulo handles negative remainders, so
        // -0.5 becomes about 5.78.
        body.orientation = ((body.orientation % Fix.PiTimes2) + Fix.PiTimes2) % Fix.PiTimes2;

        // airDrag and rotationalDrag are factors applied once per step: 0.99 keeps 99% of the
        // velocity each step.
        body.velocity *= deltaTime == Fix.Zero ? Fix.One : body.airDrag;
        body.angularVelocity *= deltaTime == Fix.Zero ? Fix.One : body.rotationalDrag;

        body.force = Vec2.zero;
        return deltaTime * body.velocity;
    }
    /// <summary>
    /// Writes a body back to its transform. Rotation comes from the body, and position is the shape
    /// center minus the transform's offset rotated by its right vector, the reverse of how
    /// SyncAllPhysicsObjectsToFixTransformPosition places circles and boxes.
    /// </summary>
    private static void SyncGameObject(IShape shape, ref PhysicsParent pp, ref PhysicsBody body)
    {

        pp.fixTrans.rotation = body.orientation;
        pp.fixTrans.position = shape.Pos() - Vec2.ComplexMul(pp.fixTrans.right, pp.fixTrans.offset);

    }

    /// <summary>
    /// Inactive parents are skipped by integration, the sweep and every query.
    /// </summary>
    public static bool IsActive(PhysicsParent pp)
    {
        return pp.fixTrans != null && pp.fixTrans.gameObject.activeInHierarchy && pp.monobehaviourCollider.enabled;
    }

    /// <summary>
    /// 
    /// COLLISION DETECTION ETC
    /// 
    /// </summary>

    //This one detects all colliders of the boxes
    public int CollideBox(Box b, ref PhysicsParent[] hitObjects, LayerMask mask)
    {
        Vector3 halfRight = (Vector3)b.right, halfUp = (Vector3)b.up, center = (Vector3)b.center;
        var topRight = center+halfRight+halfUp;
        var topLeft = center-halfRight+halfUp;
        var bottomRight = center + halfRight - halfUp;
        var bottomLeft = center - halfRight - halfUp;
        
        Debug.DrawLine(topRight, topLeft, Color.green, (float)GameTime.FixedTimeStep);
        Debug.DrawLine(bottomRight, bottomLeft, Color.green, (float)GameTime.FixedTimeStep);
        Debug.DrawLine(topLeft, bottomLeft, Color.green, (float)GameTime.FixedTimeStep);
        Debug.DrawLine(topRight, bottomRight, Color.green, (float)GameTime.FixedTimeStep);

        // Tests circles, then boxes, then rounded rects whose layer bit is in mask, filling
        // hitObjects until it is full. The return value is the number of entries written.
        int count = 0;

        for (int i = 0; i < circles.Length; i++)
        {

            if ((mask & (1 << circles.colliders[i].layer)) != 0 && IsActive(circles.physicsParents[i]))
            {
                if (PhysTools.CollisionTest(circles.colliders[i], b))
                {
                    hitObjects[count] = circles.physicsParents[i];
                    count++;
                    if (count == hitObjects.Length)
                    {
                        return count;
                    }
                }
            }
        }

        for (int i = 0; i < boxes.Length; i++)
        {
            if ((mask & (1 << boxes.colliders[i].layer)) != 0 && IsActive(boxes.physicsParents[i]))
            {
                if (PhysTools.CollisionTest(b, boxes.colliders[i]))
                {
                    hitObjects[count] = boxes.physicsParents[i];
                    count++;
                    if (count == hitObjects.Length)
                    {
                        return count;
                    }
                }
            }
        }
        for (int i = 0; i < roundedRects.Length; i++)
        {
            if ((mask & (1 << roundedRects.colliders[i].layer)) != 0 && IsActive(roundedRects.physicsParents[i]))
            {
                if (PhysTools.CollisionTest(b, roundedRects.colliders[i]))
                {
                    hitObjects[count] = roundedRects.physicsParents[i];
                    count++;
                    if (count == hitObjects.Length)
                    {
                        return count;
                    }
                }
            }
        }
        return count;
    }


    /// <summary>
    /// Nearest rounded rect along the ray within distance, ignoring layers. An initial nearDist of
    /// Fix.MaxValue marks no hit, and closestFarDist holds the nearest entry distance accepted so
    /// far, so ties keep the earlier collider.
    /// </summary>
    public RaycastInformation RaycastToClosestRoundedRect(Vec2 origin, Vec2 dir, Fix distance)
    {
        RemoveDestroyedColliders();
        RaycastInformation info = new RaycastInformation { nearDist = Fix.MaxValue };
        Fix closestFarDist = Fix.MaxValue;
        


        for (int i = 0; i < roundedRects.Length; i++)
        {
            if (IsActive(roundedRects.physicsParents[i]))
            {
                Fix nearDist = 1000000;
                Fix farDist = 2000000;
                if (Raycast.RayCastRoundedRect(origin, dir, roundedRects.colliders[i], out nearDist, out farDist))
                {

                    if (nearDist < closestFarDist && nearDist <= distance)
                    {
                        closestFarDist = nearDist;
                        info = new RaycastInformation
                        {
                            nearPos = origin + nearDist * dir,
                            farPos = origin + farDist * dir,
                            nearDist = nearDist,
                            farDist = farDist,
                            layer = roundedRects.colliders[i].layer,
                            pp = roundedRects.physicsParents[i]
                        };
                    }
                }
            }
        }


        return info;
    }

    /// <summary>
    /// Returns the last active rounded rect in list order that contains origin, with both distances
    /// set to 0.001, or a record with nearDist Fix.MaxValue if none does.
    /// </summary>
    public RaycastInformation PointCheckAllRoundedRects(Vec2 origin)
    {
        RemoveDestroyedColliders();

        RaycastInformation info = new RaycastInformation { nearDist = Fix.MaxValue };
        

        for (int i = 0; i < roundedRects.Length; i++)
        {
            if (IsActive(roundedRects.physicsParents[i]))
            {
                
                if (roundedRects.colliders[i].OverlapPoint(origin))
                {
                    info = new RaycastInformation
                    {
                        nearPos = origin,
                        farPos = origin,
                        nearDist = 0.001f,
                        farDist = 0.001f,
                        layer = roundedRects.colliders[i].layer,
                        pp = roundedRects.physicsParents[i]
                    };
                }
            }
        }


        return info;
    }


    /// <summary>
    /// The hit kept is the last match in list order, not the nearest. Boxes are tested with radius,
    /// then circles with radius times circlesMultiplier, so a circle match replaces a box match.
    /// Only the Player layer counts (compared as a layer index), ignoreThisInstanceId is skipped,
    /// and centers must be within about 316 units (squared distance under 100000).
    /// </summary>
    public bool CircleCastClosestPlayers(Vec2 pos, Fix radius, Fix circlesMultiplier, int ignoreThisInstanceId, ref PhysicsParent hit)
    {
        RemoveDestroyedColliders();
        Circle c = new Circle { center = pos, radius = radius };
        int Mask = LayerMask.NameToLayer("Player");

        Fix crossLim2 = 100000;
        

        bool isHit = false;
        for (int i = 0; i < boxes.Length; i++)
        {
            if (Mask == boxes.colliders[i].layer && IsActive(boxes.physicsParents[i]) && boxes.physicsParents[i].instanceId!=ignoreThisInstanceId)
            {
                if (PhysTools.CollisionTest(c, boxes.colliders[i]))
                {
                    if (Vec2.SqrMagnitude(boxes.colliders[i].center - pos)<crossLim2)
                    {
                        hit = boxes.physicsParents[i];
                        isHit = true;
                    }
                }
            }

        }
        c.radius *= circlesMultiplier;

        for (int i = 0; i < circles.Length; i++)
        {
            if (circles.colliders[i].layer == Mask && IsActive(circles.physicsParents[i]) && circles.physicsParents[i].instanceId != ignoreThisInstanceId)
            {
                if (PhysTools.CollisionTest(c, circles.colliders[i]))
                {
                    if(Vec2.SqrMagnitude(circles.colliders[i].center - pos) < crossLim2)
                    {
                        hit = circles.physicsParents[i];
                        isHit = true;
                    }
                }
            }
        }

        return isHit;
    }

    /// <summary>
    /// Fills hits with active rounded rects overlapping the circle on any layer, stopping when the
    /// array is full, and returns the count.
    /// </summary>
    public int circleCastRoundedRect(Vec2 pos, Fix radius, ref PhysicsParent[] hits)
    {
        RemoveDestroyedColliders();

        Circle c = new Circle { center = pos, radius = radius };

        int count = 0;
        for (int i = 0; i < roundedRects.Length; i++)
        {
            if (IsActive(roundedRects.physicsParents[i]))
            {
                if (PhysTools.CollisionTest(c, roundedRects.colliders[i]))
                {
                    hits[count] = roundedRects.physicsParents[i];
                    count++;
                    if (count >= hits.Length)
                    {
                        return count;
                    }
                }
            }
        }
        return count;
    }
    /// <summary>
    /// Same as circleCastRoundedRect, with rr moved to pos as the probe; if rr's own collider is
    /// listed, it is not excluded.
    /// </summary>
    public int roundedRectCastRoundedRects(Vec2 pos, RoundedRect rr, ref PhysicsParent[] hits)
    {
        RemoveDestroyedColliders();

        rr.box.center = pos;
        int count = 0;
        for (int i = 0; i < roundedRects.Length; i++)
        {
            if (IsActive(roundedRects.physicsParents[i]))
            {
                if (PhysTools.CollisionTest(rr, roundedRects.colliders[i]))
                {
                    hits[count] = roundedRects.physicsParents[i];
                    count++;
                    if (count >= hits.Length)
                    {
                        return count;
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Circle overlap against circles only, filtered by mask.
    /// </summary>
    public int circleCastCircles(Vec2 pos, Fix radius, LayerMask mask, ref PhysicsParent[] hits)
    {
        RemoveDestroyedColliders();

        Circle c = new Circle { center = pos, radius = radius };

        int count = 0;
        for (int i = 0; i < circles.Length; i++)
        {
            if (Tools.LayerMaskContains(mask,circles.colliders[i].layer) && IsActive(circles.physicsParents[i]))
            {
                if (PhysTools.CollisionTest(c, circles.colliders[i]))
                {
                    hits[count] = circles.physicsParents[i];
                    count++;
                    if (count >= hits.Length)
                    {
                        return count;
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Circle overlap against circles, boxes and rounded rects in that order, filtered by mask.
    /// Once hits is full, later shapes are not tested.
    /// </summary>
    public int CircleCastAll(Vec2 pos, Fix radius, LayerMask mask, ref PhysicsParent[] hits)
    {
        RemoveDestroyedColliders();

        Circle c = new Circle { center = pos, radius = radius };

        int count = 0;
        for (int i = 0; i < circles.Length; i++)
        {
            if (Tools.LayerMaskContains(mask, circles.colliders[i].layer) && IsActive(circles.physicsParents[i]))
            {
                if (PhysTools.CollisionTest(c, circles.colliders[i]))
                {
                    hits[count] = circles.physicsParents[i];
                    count++;
                    if (count >= hits.Length)
                    {
                        return count;
                    }
                }
            }
        }
        for (int i = 0; i < boxes.Length; i++)
        {
            if (Tools.LayerMaskContains(mask,boxes.colliders[i].layer) && IsActive(boxes.physicsParents[i]))
            {
                if (PhysTools.CollisionTest(c, boxes.colliders[i]))
                {
                    hits[count] = boxes.physicsParents[i];
                    count++;
                    if (count >= hits.Length)
                    {
                        return count;
                    }
                }
            }
        }
        for (int i = 0; i < roundedRects.Length; i++)
        {
            if (Tools.LayerMaskContains(mask,roundedRects.colliders[i].layer) && IsActive(roundedRects.physicsParents[i]))
            {
                if (PhysTools.CollisionTest(c, roundedRects.colliders[i]))
                {
                    hits[count] = roundedRects.physicsParents[i];
                    count++;
                    if (count >= hits.Length)
                    {
                        return count;
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Casts three parallel rays, the middle one and two offset by radius to either side (dir
    /// turned by plus and minus 90 degrees), and returns the one with the strictly smallest
    /// nearDist. If no ray is strictly smallest, for instance left and right tied at 3 with mid at
    /// 5, mid is returned.
    /// </summary>
    public RaycastInformation RaycastToClosestTriple(Vec2 origin, Vec2 dir, Fix distance, LayerMask mask, Fix radius)
    {
        RaycastInformation mid = RaycastToClosest(origin, dir, distance, mask);
        RaycastInformation left = RaycastToClosest(origin + Vec2.MulByI(dir) * radius, dir, distance, mask);
        RaycastInformation right = RaycastToClosest(origin + Vec2.MulByNegI(dir) * radius, dir, distance, mask);

        Tools.Debug_DrawLine(origin, mid.nearPos, Color.red, 5);
        Tools.Debug_DrawLine(origin + Vec2.MulByI(dir) * radius, left.nearPos, Color.green, 5);
        Tools.Debug_DrawLine(origin + Vec2.MulByNegI(dir) * radius, right.nearPos, Color.blue, 5);

        if (mid.nearDist < left.nearDist && mid.nearDist < right.nearDist)
        {
            return mid;
        }
        else if (left.nearDist < mid.nearDist && left.nearDist < right.nearDist)
        {
            return left;
        }
        else if (right.nearDist < mid.nearDist && right.nearDist < left.nearDist)
        {
            return right;
        }
        return mid;
    }

    /// <summary>
    /// Nearest hit along the ray within distance among masked, active colliders, tested in the
    /// order rounded rects, circles, boxes. A later collider replaces the current hit only when
    /// strictly nearer. With no hit, nearDist stays at Fix.MaxValue.
    /// </summary>
    public RaycastInformation RaycastToClosest(Vec2 origin, Vec2 dir, Fix distance, LayerMask mask)
    {

        RemoveDestroyedColliders();

        RaycastInformation info = new RaycastInformation { nearDist = Fix.MaxValue };
        Fix closestFarDist = Fix.MaxValue;
        


        for (int i = 0; i < roundedRects.Length; i++)
        {
            if (Tools.LayerMaskContains(mask,roundedRects.colliders[i].layer) && IsActive(roundedRects.physicsParents[i]))
            {
                Fix nearDist = 1000000;
                Fix farDist = 2000000;
                if (Raycast.RayCastRoundedRect(origin, dir, roundedRects.colliders[i], out nearDist, out farDist))
                {

                    if (nearDist < closestFarDist && nearDist <= distance)
                    {
                        closestFarDist = nearDist;
                        info = new RaycastInformation
                        {
                            nearPos = origin + nearDist * dir,
                            farPos = origin + farDist * dir,
                            nearDist = nearDist,
                            farDist = farDist,
                            layer = roundedRects.colliders[i].layer,
                            pp = roundedRects.physicsParents[i]
                        };
                    }
                }
            }
        }
        for (int i = 0; i < circles.Length; i++)
        {
            if (Tools.LayerMaskContains(mask, circles.colliders[i].layer) && IsActive(circles.physicsParents[i]))
            {
                Fix nearDist = 1000000;
                Fix farDist = 2000000;
                if (Raycast.RayCastCircle(origin, dir, circles.colliders[i], ref nearDist, ref farDist))
                {
                    if (nearDist < closestFarDist && nearDist <= distance)
                    {

                        closestFarDist = nearDist;
                        info = new RaycastInformation
                        {
                            nearPos = origin + nearDist * dir,
                            farPos = origin + farDist * dir,
                            nearDist = nearDist,
                            farDist = farDist,
                            layer = circles.colliders[i].layer,
                            pp = circles.physicsParents[i]
                        };
                    }
                }
            }

        }
        for (int i = 0; i < boxes.Length; i++)
        {
            if (Tools.LayerMaskContains(mask,boxes.colliders[i].layer) && IsActive(boxes.physicsParents[i]))
            {
                Fix nearDist = 1000000;
                Fix farDist = 2000000;
                if (Raycast.RayCastBox(origin, dir, boxes.colliders[i], ref nearDist, ref farDist))
                {
                    if (nearDist < closestFarDist && nearDist <= distance)
                    {

                        closestFarDist = nearDist;
                        info = new RaycastInformation
                        {
                            nearPos = origin + nearDist * dir,
                            farPos = origin + farDist * dir,
                            nearDist = nearDist,
                            farDist = farDist,
                            layer = boxes.colliders[i].layer,
                            pp = boxes.physicsParents[i]
                        };
                    }
                }
            }

        }

        return info;
    }
    /// <summary>
    /// Appends every masked, active hit within distance, except colliders of casterInstanceId, and
    /// sorts output with comparer. output is not cleared first, so earlier entries are sorted
    /// together with the new ones. The return value converts the last recorded hit, or the empty
    /// record if there was none, to bool.
    /// </summary>
    public bool RaycastAll(Vec2 origin, Vec2 dir, Fix distance, LayerMask mask, List<RaycastInformation> output, int casterInstanceId = 0)
    {
        RemoveDestroyedColliders();

        RaycastInformation info = new RaycastInformation { nearDist = Fix.MaxValue };
        

        for (int i = 0; i < roundedRects.Length; i++)
        {
            if (Tools.LayerMaskContains(mask, roundedRects.colliders[i].layer) && IsActive(roundedRects.physicsParents[i]) && roundedRects.physicsParents[i].instanceId != casterInstanceId)
            {

                Fix nearDist = 1000000;
                Fix farDist = 2000000;
                if (Raycast.RayCastRoundedRect(origin, dir, roundedRects.colliders[i], out nearDist, out farDist) && nearDist <= distance)
                {
                    info = new RaycastInformation
                    {
                        nearPos = origin + nearDist * dir,
                        farPos = origin + farDist * dir,
                        nearDist = nearDist,
                        farDist = farDist,
                        layer = roundedRects.colliders[i].layer,
                        pp = roundedRects.physicsParents[i]
                    };
                    output.Add(info);
                }
            }
        }
        for (int i = 0; i < circles.Length; i++)
        {
            if (Tools.LayerMaskContains(mask, circles.colliders[i].layer) && IsActive(circles.physicsParents[i]) && circles.physicsParents[i].instanceId != casterInstanceId)
            {
                Fix nearDist = 1000000;
                Fix farDist = 2000000;
                if ((Raycast.RayCastCircle(origin, dir, circles.colliders[i], ref nearDist, ref farDist)))
                {

                    if (nearDist <= distance)
                    {
                        info = new RaycastInformation
                        {
                            nearPos = origin + nearDist * dir,
                            farPos = origin + farDist * dir,
                            nearDist = nearDist,
                            farDist = farDist,
                            layer = circles.colliders[i].layer,
                            pp = circles.physicsParents[i]
                        };
                        output.Add(info);
                    }
                }
            }

        }
        for (int i = 0; i < boxes.Length; i++)
        {
            if (Tools.LayerMaskContains(mask, boxes.colliders[i].layer) && IsActive(boxes.physicsParents[i]) && boxes.physicsParents[i].instanceId != casterInstanceId)
            {
                Fix nearDist = 1000000;
                Fix farDist = 2000000;
                if (Raycast.RayCastBox(origin, dir, boxes.colliders[i], ref nearDist, ref farDist))
                {

                    if (nearDist <= distance)
                    {

                        info = new RaycastInformation
                        {
                            nearPos = origin + nearDist * dir,
                            farPos = origin + farDist * dir,
                            nearDist = nearDist,
                            farDist = farDist,
                            layer = boxes.colliders[i].layer,
                            pp = boxes.physicsParents[i]
                        };
                        output.Add(info);
                    }
                }
            }

        }

        output.Sort(comparer);
        
        return (bool)info;
    }
    /// <summary>
    /// Broad phase along X. Boxes are sorted by the X comparer, then each box is compared only with
    /// the active boxes still open at its start. A pair is recorded when the layer matrix
    /// (Physics2D.GetIgnoreLayerCollision) allows it and the Y ranges overlap strictly, so touching
    /// edges do not count.
    /// </summary>
    private void SortAndSweepXAxis(int bbCount)
    {
        // Only the first bbCount entries are sorted and swept; stale entries beyond them are
        // ignored.
        Array.Sort(boundingBoxes, 0, bbCount, boundingBoxComparerX);

        //Active intervals have sorted indices, which are updated on every insertion and removal (activeInds.add contains the index in a sorted position)
        activeIds.Add(0);
        
        for (int boundingBox = 1; boundingBox < bbCount; boundingBox++)
        {
            int activeInd = 0;
            while (activeInd < activeIds.Count)
            {
                // Active boxes that end at or before this box's start can overlap no later box in
                // the sorted order, so they are dropped. Example: an active box spanning x 0 to 2
                // is dropped for a box starting at 2.
                if (boundingBoxes[activeIds[activeInd]].max.x <= boundingBoxes[boundingBox].min.x)
                {
                    activeIds.RemoveAt(activeInd);
                    continue;
                }
                else
                {

                    if (Physics2D.GetIgnoreLayerCollision(boundingBoxes[activeIds[activeInd]].layer, boundingBoxes[boundingBox].layer)==false
                        &&
                        boundingBoxes[activeIds[activeInd]].max.y > boundingBoxes[boundingBox].min.y && boundingBoxes[activeIds[activeInd]].min.y < boundingBoxes[boundingBox].max.y)
                    {

                        // Mixed pairs are stored in a fixed order, circle before box before
                        // rounded rect, whichever one was active. The ids are indices within each
                        // shape's list.
                        switch (boundingBoxes[activeIds[activeInd]].shape)
                        {
                            case Shape.Circle:
                                switch (boundingBoxes[boundingBox].shape)
                                {
                                    case Shape.Circle:
                                        potentialColliderIds_CircleCircle.Add(new IdPair(boundingBoxes[activeIds[activeInd]].id, boundingBoxes[boundingBox].id));
                                        break;
                                    case Shape.Box:
                                        potentialColliderIds_CircleBox.Add(new IdPair(boundingBoxes[activeIds[activeInd]].id, boundingBoxes[boundingBox].id));
                                        break;
                                    case Shape.RoundedRect:
                                        potentialColliderIds_CircleRR.Add(new IdPair(boundingBoxes[activeIds[activeInd]].id, boundingBoxes[boundingBox].id));
                                        break;
                                }
                                break;
                            case Shape.Box:
                                switch (boundingBoxes[boundingBox].shape)
                                {
                                    case Shape.Circle:
                                        potentialColliderIds_CircleBox.Add(new IdPair(boundingBoxes[boundingBox].id, boundingBoxes[activeIds[activeInd]].id));
                                        break;
                                    case Shape.Box:
                                        potentialColliderIds_BoxBox.Add(new IdPair(boundingBoxes[activeIds[activeInd]].id, boundingBoxes[boundingBox].id));
                                        break;                    
                                    case Shape.RoundedRect:
                                        potentialColliderIds_BoxRR.Add(new IdPair(boundingBoxes[activeIds[activeInd]].id, boundingBoxes[boundingBox].id));
                                        break;
                                }
                                break;
                            case Shape.RoundedRect:
                                switch (boundingBoxes[boundingBox].shape)
                                {
                                    case Shape.Circle:
                                        potentialColliderIds_CircleRR.Add(new IdPair(boundingBoxes[boundingBox].id, boundingBoxes[activeIds[activeInd]].id));
                                        break;
                                    case Shape.Box:
                                        potentialColliderIds_BoxRR.Add(new IdPair(boundingBoxes[boundingBox].id, boundingBoxes[activeIds[activeInd]].id));
                                        break;                    
                                    case Shape.RoundedRect:
                                        potentialColliderIds_RR_RR.Add(new IdPair(boundingBoxes[activeIds[activeInd]].id, boundingBoxes[boundingBox].id));
                                        break;
                                }
                                break;
                        }

                    }
                    activeInd++;
                }

            }
            // The current box becomes active for the boxes after it; the active list is cleared at
            // the end, ready for the next call.
            activeIds.Add(boundingBox);
        }
        activeIds.Clear();
    }

    /// <summary>
    /// Same sweep along Y, with the X ranges as the second test.
    /// </summary>
    private void SortAndSweepYAxis(int bbCount)
    {
        Array.Sort(boundingBoxes, 0, bbCount, boundingBoxComparerY);


        //Active intervals have sorted indices, which are updated on every insertion and removal (activeInds.add contains the index in a sorted position)
        activeIds.Add(0);

        for (int boundingBox = 1; boundingBox < bbCount; boundingBox++)
        {
            int activeInd = 0;
            while (activeInd < activeIds.Count)
            {
                if (boundingBoxes[activeIds[activeInd]].max.y <= boundingBoxes[boundingBox].min.y)
                {
                    activeIds.RemoveAt(activeInd);
                    continue;
                }
                else
                {

                    if (Physics2D.GetIgnoreLayerCollision(boundingBoxes[activeIds[activeInd]].layer, boundingBoxes[boundingBox].layer) == false
                        &&
                        boundingBoxes[activeIds[activeInd]].max.x > boundingBoxes[boundingBox].min.x && boundingBoxes[activeIds[activeInd]].min.x < boundingBoxes[boundingBox].max.x)
                    {

                        switch (boundingBoxes[activeIds[activeInd]].shape)
                        {
                            case Shape.Circle:
                                switch (boundingBoxes[boundingBox].shape)
                                {
                                    case Shape.Circle:
                                        potentialColliderIds_CircleCircle.Add(new IdPair(boundingBoxes[activeIds[activeInd]].id, boundingBoxes[boundingBox].id));
                                        break;
                                    case Shape.Box:
                                        potentialColliderIds_CircleBox.Add(new IdPair(boundingBoxes[activeIds[activeInd]].id, boundingBoxes[boundingBox].id));
                                        break;
                                    case Shape.RoundedRect:
                                        potentialColliderIds_CircleRR.Add(new IdPair(boundingBoxes[activeIds[activeInd]].id, boundingBoxes[boundingBox].id));
                                        break;
                                }
                                break;
                            case Shape.Box:
                                switch (boundingBoxes[boundingBox].shape)
                                {
                                    case Shape.Circle:
                                        potentialColliderIds_CircleBox.Add(new IdPair(boundingBoxes[boundingBox].id, boundingBoxes[activeIds[activeInd]].id));
                                        break;
                                    case Shape.Box:
                                        potentialColliderIds_BoxBox.Add(new IdPair(boundingBoxes[activeIds[activeInd]].id, boundingBoxes[boundingBox].id));
                                        break;
                                    case Shape.RoundedRect:
                                        potentialColliderIds_BoxRR.Add(new IdPair(boundingBoxes[activeIds[activeInd]].id, boundingBoxes[boundingBox].id));
                                        break;
                                }
                                break;
                            case Shape.RoundedRect:
                                switch (boundingBoxes[boundingBox].shape)
                                {
                                    case Shape.Circle:
                                        potentialColliderIds_CircleRR.Add(new IdPair(boundingBoxes[boundingBox].id, boundingBoxes[activeIds[activeInd]].id));
                                        break;
                                    case Shape.Box:
                                        potentialColliderIds_BoxRR.Add(new IdPair(boundingBoxes[boundingBox].id, boundingBoxes[activeIds[activeInd]].id));
                                        break;
                                    case Shape.RoundedRect:
                                        potentialColliderIds_RR_RR.Add(new IdPair(boundingBoxes[activeIds[activeInd]].id, boundingBoxes[boundingBox].id));
                                        break;
                                }
                                break;
                        }

                    }
                    activeInd++;
                }

            }
            activeIds.Add(boundingBox);
        }
        activeIds.Clear();
    }


    /// <summary>
    /// Rope broad phase along X over bb_rope_rr, with no layer check. Each overlap between a rope
    /// box and a rounded-rect box appends the rect's index to that rope's collidingRoundedRects
    /// until the array is full. Rect-rect and rope-rope overlaps are ignored.
    /// </summary>
    private void SortAndSweepXAxis_ropes(int bbCount)
    {
        Array.Sort(bb_rope_rr, 0, bbCount, boundingBoxComparerX);

        //Active intervals have sorted indices, which are updated on every insertion and removal (activeInds.add contains the index in a sorted position)
        activeIds.Add(0);
        
        for (int bb_us = 1; bb_us < bbCount; bb_us++)
        {
            int activeInd = 0;
            while (activeInd < activeIds.Count)
            {
                if (bb_rope_rr[activeIds[activeInd]].max.x <= bb_rope_rr[bb_us].min.x)
                {
                    activeIds.RemoveAt(activeInd);
                    continue;
                }
                else
                {

                    if (
                        bb_rope_rr[activeIds[activeInd]].max.y > bb_rope_rr[bb_us].min.y && bb_rope_rr[activeIds[activeInd]].min.y < bb_rope_rr[bb_us].max.y)
                    {

                        switch (bb_rope_rr[activeIds[activeInd]].shape)
                        {
                            case Shape.RoundedRect:
                                if (bb_rope_rr[bb_us].shape == Shape.Rope)
                                {
                                    // The rope box's id is used as its index into
                                    // ropes.ropeBodies.
                                    RopeBody body = ropes.ropeBodies[bb_rope_rr[bb_us].id];
                                    if (body.nrOfCollidingRects < body.collidingRoundedRects.Length)
                                    {
                                        body.collidingRoundedRects[body.nrOfCollidingRects] = bb_rope_rr[activeIds[activeInd]].id;
                                        body.nrOfCollidingRects++;
                                    }
                                }
                                break;
                            case Shape.Rope:
                                if (bb_rope_rr[bb_us].shape == Shape.RoundedRect)
                                {
                                    RopeBody body = ropes.ropeBodies[bb_rope_rr[activeIds[activeInd]].id];
                                    if (body.nrOfCollidingRects < body.collidingRoundedRects.Length)
                                    {
                                        body.collidingRoundedRects[body.nrOfCollidingRects] = bb_rope_rr[bb_us].id;
                                        body.nrOfCollidingRects++;
                                    }
                                }
                                break;
                        }
                    }
                    activeInd++;
                }

            }
            activeIds.Add(bb_us);
        }
        activeIds.Clear();
    }

    /// <summary>
    /// Same rope sweep along Y.
    /// </summary>
    private void SortAndSweepYAxis_ropes(int bbCount)
    {
        Array.Sort(bb_rope_rr, 0, bbCount, boundingBoxComparerY);

        //Active intervals have sorted indices, which are updated on every insertion and removal (activeInds.add contains the index in a sorted position)
        activeIds.Add(0);

        for (int bb_us = 1; bb_us < bbCount; bb_us++)
        {
            int activeInd = 0;
            while (activeInd < activeIds.Count)
            {
                if (bb_rope_rr[activeIds[activeInd]].max.y <= bb_rope_rr[bb_us].min.y)
                {
                    activeIds.RemoveAt(activeInd);
                    continue;
                }
                else
                {

                    if (
                        bb_rope_rr[activeIds[activeInd]].max.x > bb_rope_rr[bb_us].min.x && bb_rope_rr[activeIds[activeInd]].min.x < bb_rope_rr[bb_us].max.x)
                    {

                        switch (bb_rope_rr[activeIds[activeInd]].shape)
                        {
                            case Shape.RoundedRect:
                                if (bb_rope_rr[bb_us].shape == Shape.Rope)
                                {
                                    RopeBody body = ropes.ropeBodies[bb_rope_rr[bb_us].id];
                                    if (body.nrOfCollidingRects < body.collidingRoundedRects.Length)
                                    {
                                        body.collidingRoundedRects[body.nrOfCollidingRects] = bb_rope_rr[activeIds[activeInd]].id;
                                        body.nrOfCollidingRects++;
                                    }
                                }
                                break;
                            case Shape.Rope:
                                if (bb_rope_rr[bb_us].shape == Shape.RoundedRect)
                                {
                                    RopeBody body = ropes.ropeBodies[bb_rope_rr[activeIds[activeInd]].id];
                                    if (body.nrOfCollidingRects < body.collidingRoundedRects.Length)
                                    {
                                        body.collidingRoundedRects[body.nrOfCollidingRects] = bb_rope_rr[bb_us].id;
                                        body.nrOfCollidingRects++;
                                    }
                                }
                                break;
                        }
                    }
                    activeInd++;
                }

            }
            activeIds.Add(bb_us);
        }
        activeIds.Clear();
    }


    /// <summary>
    /// Queues one CollisionInformation for each side whose callback exists and is not destroyed.
    /// Each record names the other collider with its shape, layer and velocity, and carries the
    /// manifold's contact point, normal and penetration unchanged. Callers pass velocities from
    /// before the collision is resolved.
    /// </summary>
    public void PrepareCollisionCallBacks(CollisionManifold manifold, IShape shapeA, IShape shapeB, 
        PhysicsParent p1, PhysicsParent p2, Vec2 velA, Vec2 velB)
    {
        if (p1.collisionCallback != null && !p1.collisionCallback.IsDestroyed)
        {
            //attach the physics body of the other collider
            var contact = new CollisionInformation
            {
                collider = shapeB,
                colliderImpactVelocity = velB,
                contactPoint = manifold.contactPoint,
                layer = shapeB.Layer(),
                normal = manifold.normal,
                penetration = manifold.penetration,
                colliderPP = p2,
                pp = p1,
            };
            ToMakeCallBacks.Add(contact);
        }

        if (p2.collisionCallback != null && !p2.collisionCallback.IsDestroyed)
        {
            //attach the physics body of the other collider
            var contact = new CollisionInformation
            {
                collider = shapeA,
                colliderImpactVelocity = velA,
                contactPoint = manifold.contactPoint,
                layer = shapeA.Layer(),
                normal = manifold.normal,
                penetration = manifold.penetration,
                colliderPP = p1,
                pp = p2,
            };
            ToMakeCallBacks.Add(contact);
        }
    }
    /// <summary>
    /// Unregisters colliders whose transform is missing or whose collider component is destroyed:
    /// circles first, then rounded rects, then boxes. Simulate and the query methods call this
    /// first.
    /// </summary>
    public void RemoveDestroyedColliders()
    {
        for (int i = 0; i < circles.Length; i++)
        {
            if (circles.physicsParents[i].fixTrans == null || circles.physicsParents[i].monobehaviourCollider.IsDestroyed)
            {
                // i is stepped back so the same index is tested again after the removal.
                DestroyCircle(circles.physicsParents[i]);
                i--;
            }
        }

        for (int i = 0; i < roundedRects.Length; i++)
        {
            if (roundedRects.physicsParents[i].fixTrans == null || roundedRects.physicsParents[i].monobehaviourCollider.IsDestroyed)
            {
                DestroyRoundedRect(roundedRects.physicsParents[i]);
                i--;
            }
        }
        for (int i = 0; i < boxes.Length; i++)
        {
            if (boxes.physicsParents[i].fixTrans == null || boxes.physicsParents[i].monobehaviourCollider.IsDestroyed)
            {
                DestroyBox(boxes.physicsParents[i]);
                i--;
            }
        }
    }

    /// <summary>
    /// Rebuilds a composite's member colliders from its first rounded rect's FixTransform. The
    /// composite takes that transform's pose. Each box and circle is placed at the composite
    /// position plus its stored offset rotated by the transform's right vector, with orientation
    /// equal to rotation plus its stored relative angle. Destroyed composites and ones without a
    /// rounded rect are left alone.
    /// </summary>
    public void SynCompositeToFixTransAndRelativeValues(CompositeBody b)
    {
        if (b.IsDestroyed || b.roundedRectIds.Count < 1)
        {
            return;
        }

        int rrInd = roundedRects.ColliderIndex(b.roundedRectIds[0]);

        var ft = roundedRects.physicsParents[rrInd].fixTrans;

        b.position = ft.position;
        b.combinedBody.orientation = ft.rotation;

        roundedRects.colliders[rrInd].box.SetRotation(ft.rotation);
        roundedRects.colliders[rrInd].box.center = ft.position;

        roundedRects.physicsBodies[rrInd].orientation = ft.rotation;


        Vec2 right = ft.right;

        for (int j = 0; j < b.boxIds.Count; j++)
        {
            int boxInd = boxes.ColliderIndex(b.boxIds[j]);
            Vec2 realOffset = Vec2.ComplexMul(boxes.physicsBodies[boxInd].relativePos, right);
            boxes.colliders[boxInd].center = b.position + realOffset;

            boxes.physicsBodies[boxInd].orientation = ft.rotation + boxes.physicsBodies[boxInd].relativeOrientation;
            boxes.colliders[boxInd].SetRotation(boxes.physicsBodies[boxInd].orientation);
        }
        for (int j = 0; j < b.circleIds.Count; j++)
        {
            int circleInd = circles.ColliderIndex(b.circleIds[j]);
            Vec2 realOffset = Vec2.ComplexMul(circles.physicsBodies[circleInd].relativePos, right);

            circles.colliders[circleInd].center = b.position + realOffset;

            circles.physicsBodies[circleInd].orientation = ft.rotation + circles.physicsBodies[circleInd].relativeOrientation;
            circles.colliders[circleInd].SetRotation(circles.physicsBodies[circleInd].orientation);
        }
    }
    /// <summary>
    /// Copies transform poses into colliders before integration, so moves made by gameplay code
    /// between steps take effect. Composite members are skipped and placed at the end by
    /// SynCompositeToFixTransAndRelativeValues. Circles and boxes add the transform offset rotated
    /// by right; rounded rects use the transform position directly.
    /// </summary>
    void SyncAllPhysicsObjectsToFixTransformPosition()
    {

        for (int i = 0; i < roundedRects.Length; i++)
        {
            if (!roundedRects.physicsBodies[i].IsComposite())
            {
                roundedRects.colliders[i].box.SetRotation(roundedRects.physicsParents[i].fixTrans.rotation);
                roundedRects.colliders[i].box.center = roundedRects.physicsParents[i].fixTrans.position;

                roundedRects.physicsBodies[i].orientation = roundedRects.physicsParents[i].fixTrans.rotation;
            }
        }



        for (int i = 0; i < circles.Length; i++)
        {
            if (!circles.physicsBodies[i].IsComposite())
            {
                circles.colliders[i].SetRotation(circles.physicsParents[i].fixTrans.rotation);
                circles.colliders[i].center = circles.physicsParents[i].fixTrans.position +
                    (Vec2.ComplexMul(circles.physicsParents[i].fixTrans.right, circles.physicsParents[i].fixTrans.offset));

                circles.physicsBodies[i].orientation = circles.physicsParents[i].fixTrans.rotation;
            }

        }
        for (int i = 0; i < boxes.Length; i++)
        {
            if (!boxes.physicsBodies[i].IsComposite())
            {
                boxes.colliders[i].SetRotation(boxes.physicsParents[i].fixTrans.rotation);
                boxes.colliders[i].center = boxes.physicsParents[i].fixTrans.position +
                    (Vec2.ComplexMul(boxes.physicsParents[i].fixTrans.right, boxes.physicsParents[i].fixTrans.offset));

                boxes.physicsBodies[i].orientation = boxes.physicsParents[i].fixTrans.rotation;
            }
        }

        for (int i = 0; i < composites.Count; i++)
        {
            SynCompositeToFixTransAndRelativeValues(composites[i]);
        }
    }

    /// <summary>
    /// Refreshes the collider's physics position, then pushes it out of the first overlapping
    /// obstacle, choosing the overload by shape.
    /// </summary>
    public void MoveObjectOutOfWalls(IPhysicsCollider bodyToMove)
    {
        bodyToMove.UpdatePhysicsPositions();
        switch (bodyToMove.shape)
        {
            case Shape.Circle:
                MoveObjectOutOfWalls((DPhysicsCircle)bodyToMove);
                break;
            case Shape.Box:
                MoveObjectOutOfWalls((DPhysicsBox)bodyToMove);
                break;

            case Shape.RoundedRect:
                MoveObjectOutOfWalls((DPhysicsRoundedRect)bodyToMove);
                break;
        }


    }
    /// <summary>
    /// Tests every active rounded rect on any layer, then circles and boxes on the wall,
    /// LethalTerrain and NonLethalTerrain layers. At the first overlap a full positional correction
    /// with inverse masses 1 and 0 moves only this body and the method returns, so at most one
    /// overlap is resolved per call.
    /// </summary>
    public void MoveObjectOutOfWalls(DPhysicsCircle bodyToMove)
    {
        RemoveDestroyedColliders();

        int pInst = bodyToMove.GetPhysicsParent().instanceId;
        int cInd = circles.ColliderIndex(pInst);


        for (int i = 0; i < roundedRects.Length; i++)
        {
            if (IsActive(roundedRects.physicsParents[i]))
            {
                CollisionManifold manifold = new CollisionManifold { colliderIndexA = cInd, colliderIndexB = i };

                if (PhysTools.CollisionTest(circles.colliders[cInd], roundedRects.colliders[i], ref manifold))
                {
                    // vec2p.a is this body's share of the correction, added to its collider
                    // position.
                    Vec2Pair vec2p = PhysTools.FullPositionalCorrection(manifold, 1, 0);
                    bodyToMove.position = circles.colliders[cInd].Pos() + vec2p.a;
                    return;
                }
            }
        }

        // The layer names become a bit mask, with bit n set for layer n.
        int layerMask = LayerMask.GetMask(new string[] { "wall", "LethalTerrain", "NonLethalTerrain" });

        for (int i = 0; i < circles.Length; i++)
        {
            if ((((1 << circles.colliders[i].layer) & layerMask)) != 0 && IsActive(circles.physicsParents[i]) && i != cInd)
            {
                CollisionManifold manifold = new CollisionManifold { colliderIndexA = cInd, colliderIndexB = i };

                if (PhysTools.CollisionTest(circles.colliders[cInd], circles.colliders[i], ref manifold))
                {
                    Vec2Pair vec2p = PhysTools.FullPositionalCorrection(manifold, 1, 0);
                    bodyToMove.position = circles.colliders[cInd].Pos() + vec2p.a;
                    return;
                }
            }
        }
        for (int i = 0; i < boxes.Length; i++)
        {
            if ((((1 << boxes.colliders[i].layer) & layerMask)) != 0 && IsActive(boxes.physicsParents[i]))
            {
                CollisionManifold manifold = new CollisionManifold { colliderIndexA = cInd, colliderIndexB = i };

                if (PhysTools.CollisionTest(circles.colliders[cInd], boxes.colliders[i], ref manifold))
                {
                    Vec2Pair vec2p = PhysTools.FullPositionalCorrection(manifold, 1, 0);
                    bodyToMove.position = circles.colliders[cInd].Pos() + vec2p.a;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Rounded-rect version of the same search; its own entry is skipped in the rect loop.
    /// </summary>
    public void MoveObjectOutOfWalls(DPhysicsRoundedRect bodyToMove)
    {
        RemoveDestroyedColliders();

        int pInst = bodyToMove.GetPhysicsParent().instanceId;
        int rrInd = roundedRects.ColliderIndex(pInst);


        for (int i = 0; i < roundedRects.Length; i++)
        {
            if (IsActive(roundedRects.physicsParents[i]) && i != rrInd)
            {
                CollisionManifold manifold = new CollisionManifold { colliderIndexA = rrInd, colliderIndexB = i };

                if (PhysTools.CollisionTest(roundedRects.colliders[rrInd], roundedRects.colliders[i], ref manifold))
                {
                    Vec2Pair vec2p = PhysTools.FullPositionalCorrection(manifold, 1, 0);
                    bodyToMove.position = roundedRects.colliders[rrInd].Pos() + vec2p.a;
                    return;
                }
            }
        }

        int layerMask = LayerMask.GetMask(new string[] { "wall", "LethalTerrain", "NonLethalTerrain" });

        for (int i = 0; i < circles.Length; i++)
        {
            if ((((1 << circles.colliders[i].layer) & layerMask)) != 0 && IsActive(circles.physicsParents[i]))
            {
                CollisionManifold manifold = new CollisionManifold { colliderIndexA = rrInd, colliderIndexB = i };

                if (PhysTools.CollisionTest(circles.colliders[i], roundedRects.colliders[rrInd], ref manifold))
                {
                    Vec2Pair vec2p = PhysTools.FullPositionalCorrection(manifold, 1, 0);
                    bodyToMove.position = roundedRects.colliders[rrInd].Pos() + vec2p.a;
                    return;
                }
            }
        }
        for (int i = 0; i < boxes.Length; i++)
        {
            if ((((1 << boxes.colliders[i].layer) & layerMask)) != 0 && IsActive(boxes.physicsParents[i]))
            {
                CollisionManifold manifold = new CollisionManifold { colliderIndexA = rrInd, colliderIndexB = i };

                if (PhysTools.CollisionTest(boxes.colliders[i], roundedRects.colliders[rrInd], ref manifold))
                {
                    Vec2Pair vec2p = PhysTools.FullPositionalCorrection(manifold, 1, 0);
                    bodyToMove.position = roundedRects.colliders[rrInd].Pos() + vec2p.a;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Box version of the same search; its own entry is skipped in the box loop.
    /// </summary>
    public void MoveObjectOutOfWalls(DPhysicsBox bodyToMove)
    {
        RemoveDestroyedColliders();

        int pInst = bodyToMove.GetPhysicsParent().instanceId;
        int bInd = boxes.ColliderIndex(pInst);


        for (int i = 0; i < roundedRects.Length; i++)
        {
            if (IsActive(roundedRects.physicsParents[i]))
            {
                CollisionManifold manifold = new CollisionManifold { colliderIndexA = bInd, colliderIndexB = i };

                if (PhysTools.CollisionTest(boxes.colliders[bInd], roundedRects.colliders[i], ref manifold))
                {
                    Vec2Pair vec2p = PhysTools.FullPositionalCorrection(manifold, 1, 0);
                    bodyToMove.position = boxes.colliders[bInd].Pos() + vec2p.a;
                    return;
                }
            }
        }

        int layerMask = LayerMask.GetMask(new string[] { "wall", "LethalTerrain", "NonLethalTerrain" });

        for (int i = 0; i < circles.Length; i++)
        {
            if ((((1 << circles.colliders[i].layer) & layerMask)) != 0 && IsActive(circles.physicsParents[i]))
            {
                CollisionManifold manifold = new CollisionManifold { colliderIndexA = bInd, colliderIndexB = i };

                if (PhysTools.CollisionTest(circles.colliders[i], boxes.colliders[bInd], ref manifold))
                {
                    Vec2Pair vec2p = PhysTools.FullPositionalCorrection(manifold, 1, 0);
                    bodyToMove.position = boxes.colliders[bInd].Pos() + vec2p.a;
                    return;
                }
            }
        }
        for (int i = 0; i < boxes.Length; i++)
        {
            if ((((1 << boxes.colliders[i].layer) & layerMask)) != 0 && IsActive(boxes.physicsParents[i]) && i != bInd)
            {
                CollisionManifold manifold = new CollisionManifold { colliderIndexA = bInd, colliderIndexB = i };

                if (PhysTools.CollisionTest(boxes.colliders[bInd], boxes.colliders[i], ref manifold))
                {
                    Vec2Pair vec2p = PhysTools.FullPositionalCorrection(manifold, 1, 0);
                    bodyToMove.position = boxes.colliders[bInd].Pos() + vec2p.a;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// One physics step, in this order. Destroyed colliders are dropped, transforms copied in,
    /// bodies and composites integrated and the broad phase run. Ropes and beams are updated, the
    /// narrow phase runs per pair type, and transforms are written back. Callbacks fire only then,
    /// so they see the final poses.
    /// </summary>
    public void Simulate(Fix deltaTime)
    {
        RemoveDestroyedColliders();

        ToMakeCallBacks.Clear();


        //All synchronization to the monobehaviours is done before they perform their fixedUpdate-step. This is better than doing it at the end because some 
        //of these objects might ask their own position in Awake, which needs to be current.
        SyncAllPhysicsObjectsToFixTransformPosition();

        // With no colliders at all the step ends here, before ropes and beams are updated.
        if (circles.Length + boxes.Length + roundedRects.Length<=0)
            return;

        #region integrate and sync

        // Stopped time integrates with a zero step: positions stay put and drag is skipped, while
        // forces still reach velocities.
        if (GameTime.IsTimeStopped())
        {
            deltaTime = Fix.Zero;
        }

        for (int i = 0; i < roundedRects.Length; i++)
        {
            if (IsActive(roundedRects.physicsParents[i]))
            {
                // Static bodies (inverse mass zero or less) and composite members are not
                // integrated here; members move with their composite below.
                if (roundedRects.physicsBodies[i].inverseMass <= 0 || roundedRects.physicsBodies[i].IsComposite())
                {
                    continue;
                }
                Vec2 delta = IntegrateBody(ref roundedRects.physicsBodies[i], deltaTime);
                roundedRects.colliders[i].Translate(delta);

                roundedRects.colliders[i].SetRotation(roundedRects.physicsBodies[i].orientation);
            }
        }


        for (int i = 0; i < circles.Length; i++)
        {
            if (IsActive(circles.physicsParents[i]))
            {
                if (circles.physicsBodies[i].inverseMass <= 0 || circles.physicsBodies[i].IsComposite())
                {
                    continue;
                }
                Vec2 delta = IntegrateBody(ref circles.physicsBodies[i], deltaTime);
                circles.colliders[i].Translate(delta);
            }

        }
        for (int i = 0; i < boxes.Length; i++)
        {
            if (IsActive(boxes.physicsParents[i]))
            {
                if (boxes.physicsBodies[i].inverseMass <= 0 || boxes.physicsBodies[i].IsComposite())
                {
                    continue;
                }
                Vec2 delta = IntegrateBody(ref boxes.physicsBodies[i], deltaTime);
                boxes.colliders[i].Translate(delta);
                boxes.colliders[i].SetRotation(boxes.physicsBodies[i].orientation);
            }
        }

        for (int i = 0; i < composites.Count; i++)
        {
            // Composite integration mirrors IntegrateBody on the combined body, anchored on the
            // first rounded rect. It is skipped if that rect is inactive or static.
            if (composites[i].combinedBody.inverseMass != Fix.Zero && !composites[i].IsDestroyed)
            {

                int rrInd = roundedRects.ColliderIndex(composites[i].roundedRectIds[0]);

                if (IsActive(roundedRects.physicsParents[rrInd]))
                {
                    if (roundedRects.physicsBodies[rrInd].inverseMass <= 0)
                    {
                        continue;
                    }

                    // Forces applied to member rounded rects are gathered into the combined body
                    // and cleared on the members.
                    for (int j = 0; j < composites[i].roundedRectIds.Count; j++)
                    {
                        int rInd = roundedRects.ColliderIndex(composites[i].roundedRectIds[j]);
                        composites[i].combinedBody.force += roundedRects.physicsBodies[rInd].force;
                        roundedRects.physicsBodies[rInd].force = Vec2.zero;
                    }

                    composites[i].combinedBody.velocity += deltaTime * new Vec2(Fix.Zero, gravityAccel * composites[i].combinedBody.gravityScale)
                        + GameTime.FixedTimeStep * composites[i].combinedBody.force * composites[i].combinedBody.inverseMass;


                    // The displacement is taken before drag is applied to the velocity.
                    Vec2 delta = composites[i].combinedBody.velocity * deltaTime;
                    composites[i].combinedBody.force = Vec2.zero;
                    composites[i].position += delta;
                    composites[i].combinedBody.orientation += deltaTime * composites[i].combinedBody.angularVelocity;
                    // Same wrap into [0, 2pi) as in IntegrateBody.
                    composites[i].combinedBody.orientation = ((composites[i].combinedBody.orientation % Fix.PiTimes2) + Fix.PiTimes2) % Fix.PiTimes2;

                    composites[i].combinedBody.velocity *= deltaTime == Fix.Zero ? Fix.One : composites[i].combinedBody.airDrag;
                    composites[i].combinedBody.angularVelocity *= deltaTime == Fix.Zero  ? Fix.One : composites[i].combinedBody.rotationalDrag;

                    Debug.DrawRay((Vector3)composites[i].position, Vector3.up * 0.15f, Color.magenta);
                    Debug.DrawRay((Vector3)composites[i].position, Vector3.down * 0.15f, Color.magenta);
                    Debug.DrawRay((Vector3)composites[i].position, Vector3.left * 0.15f, Color.magenta);
                    Debug.DrawRay((Vector3)composites[i].position, Vector3.right * 0.15f, Color.magenta);


                    // right is the composite orientation as a direction vector, used to rotate
                    // each member's stored offset.
                    Vec2 right = new Vec2(composites[i].combinedBody.orientation);

                    // Member rounded rects are translated by the step's displacement and take the
                    // composite orientation. Circles and boxes are placed from the composite
                    // position and their rotated offsets.
                    for (int j = 0; j < composites[i].roundedRectIds.Count; j++)
                    {
                        int boxInd = roundedRects.ColliderIndex(composites[i].roundedRectIds[j]);
                        roundedRects.colliders[boxInd].Translate(delta);
                        roundedRects.physicsBodies[boxInd].orientation = composites[i].combinedBody.orientation;
                        roundedRects.colliders[boxInd].SetRotation(roundedRects.physicsBodies[boxInd].orientation);
                    }

                    for (int j = 0; j < composites[i].circleIds.Count; j++)
                    {
                        int circleInd = circles.ColliderIndex(composites[i].circleIds[j]);
                        Vec2 realOffset = Vec2.ComplexMul(circles.physicsBodies[circleInd].relativePos, right);

                        circles.colliders[circleInd].center = composites[i].position + realOffset;

                        circles.physicsBodies[circleInd].orientation = composites[i].combinedBody.orientation + circles.physicsBodies[circleInd].relativeOrientation;

                    }

                    for (int j = 0; j < composites[i].boxIds.Count; j++)
                    {
                        int boxInd = boxes.ColliderIndex(composites[i].boxIds[j]);
                        Vec2 realOffset = Vec2.ComplexMul(boxes.physicsBodies[boxInd].relativePos, right);

                        boxes.colliders[boxInd].center = composites[i].position + realOffset;

                        boxes.physicsBodies[boxInd].orientation = composites[i].combinedBody.orientation + boxes.physicsBodies[boxInd].relativeOrientation;
                        boxes.colliders[boxInd].SetRotation(boxes.physicsBodies[boxInd].orientation);
                    }
                }
            }
        }
        #endregion


        #region sortandsweep
        // Builds broad-phase boxes for active colliders, rounded rects first; their count is also
        // where rope boxes start in bb_rope_rr. mid accumulates positions for the mean.
        bbCount = 0;
        Vec2 mid = new Vec2();






        for (int i = 0; i < roundedRects.Length; i++)
        {
            if (IsActive(roundedRects.physicsParents[i]))
            {
                boundingBoxes[bbCount] = PhysTools.ComputeBoundingBox(roundedRects.colliders[i], i);
                // Rounded-rect boxes are also copied into the rope array, filling its first
                // entries.
                bb_rope_rr[bbCount] = boundingBoxes[bbCount];
                bbCount++;
                mid += roundedRects.colliders[i].Pos();
            }
        }

        roundedRectangleBBs = bbCount;

        for (int i = 0; i < circles.Length; i++)
        {
            if (IsActive(circles.physicsParents[i]))
            {
                boundingBoxes[bbCount] = PhysTools.ComputeBoundingBox(circles.colliders[i], i);
                bbCount++;
                mid += circles.colliders[i].Pos();
            }
        }

        for (int i = 0; i < boxes.Length; i++)
        {
            if (IsActive(boxes.physicsParents[i]))
            {
                boundingBoxes[bbCount] = PhysTools.ComputeBoundingBox(boxes.colliders[i], i);
                bbCount++;
                mid += boxes.colliders[i].Pos();
            }
        }

        //ropes need rounded rect checks too
        int ropalayer = LayerMask.NameToLayer("effect");
        // Each enabled rope gets one box after the rounded-rect boxes, on the effect layer.
        for (int i = 0; i < ropes.ropeBodies.Length; i++)
        {
            if (ropes.ropeBodies[i].enabled)
            {
                bb_rope_rr[roundedRectangleBBs] = PhysTools.ComputeBoundingBox(ropes.ropeBodies[i], ropalayer);
                roundedRectangleBBs++;
            }
        }

        // Both counts are raised to at least 1, so the mean has no zero divisor and each sweep has
        // a first active entry.
        if (roundedRectangleBBs == 0)
            roundedRectangleBBs = 1;
        if (bbCount == 0)
            bbCount = 1;

        // mid is the mean position of the active colliders.
        mid = mid / bbCount;

        Vec2 distSum = new Vec2();

        // Per-axis sums of squared distance from mid. The sweep runs along the axis with more
        // spread, where fewer boxes overlap. Example: positions at x -10, 0, 10 and y 0, 1, 2 give
        // sums 200 and 2, so X is swept.
        for (int i = 0; i < roundedRects.Length; i++)
        {
            Vec2 distanceMid = mid - roundedRects.colliders[i].Pos();
            distanceMid.x *= distanceMid.x;
            distanceMid.y *= distanceMid.y;
            distSum += distanceMid;
        }

        // The rope sweep axis is chosen from the rounded rects alone, before circles and boxes are
        // added to the sums.
        sweepX_roundedRectanglesOnly = distSum.x > distSum.y;


        for (int i = 0; i < circles.Length; i++)
        {
            Vec2 distanceMid = mid - circles.colliders[i].Pos();
            distanceMid.x *= distanceMid.x;
            distanceMid.y *= distanceMid.y;
            distSum += distanceMid;
        }

        for (int i = 0; i < boxes.Length; i++)
        {
            Vec2 distanceMid = mid - boxes.colliders[i].Pos();
            distanceMid.x *= distanceMid.x;
            distanceMid.y *= distanceMid.y;
            distSum += distanceMid;
        }


        // Candidate lists from the last step are cleared before the sweep refills them.
        potentialColliderIds_BoxBox.Clear();
        potentialColliderIds_BoxRR.Clear();
        potentialColliderIds_CircleBox.Clear();
        potentialColliderIds_CircleCircle.Clear();
        potentialColliderIds_CircleRR.Clear();
        potentialColliderIds_RR_RR.Clear();

        if (distSum.x > distSum.y)
        {

            SortAndSweepXAxis(bbCount);

        }
        else
        {
            SortAndSweepYAxis(bbCount);
        }


        if (sweepX_roundedRectanglesOnly)
        {
            SortAndSweepXAxis_ropes(roundedRectangleBBs);

        }
        else
        {
            SortAndSweepYAxis_ropes(roundedRectangleBBs);
        }

        #endregion
        #region resolve



        // Ropes run after the rope sweep has filled their collision lists, and before collision
        // resolution moves colliders.
        SimulateRopes_parallel(deltaTime);


        // Beams are cast against collider positions that are integrated but not yet resolved.
        UpdateBeams();






        // Narrow phase per pair type, in the fixed order rect-rect, box-rect, circle-rect,
        // circle-circle, circle-box, box-box. Each type tests its candidates, skipping pairs in
        // the same composite, queues callbacks for all contacts, then resolves the non-trigger
        // ones. Later types therefore see positions already corrected by earlier ones.
        for (int i = 0; i < potentialColliderIds_RR_RR.Count; i++)
        {
            int a = potentialColliderIds_RR_RR[i].id1;
            int b = potentialColliderIds_RR_RR[i].id2;
            if (!roundedRects.physicsBodies[a].SameCompositeAs(roundedRects.physicsBodies[b]))
            {
                // The manifold is written straight into the next free slot; after a failed test,
                // the next pair overwrites that slot.
                if (PhysTools.CollisionTest(roundedRects.colliders[a], roundedRects.colliders[b], ref collisions[collisionCount]))
                {
                    collisions[collisionCount].colliderIndexA = a;
                    collisions[collisionCount].colliderIndexB = b;
                    Vector3 cp = (Vector3)collisions[collisionCount].contactPoint;
                    Debug.DrawRay(cp, Vector3.up * 0.15f, Color.green);
                    Debug.DrawRay(cp, Vector3.down * 0.15f, Color.green);
                    Debug.DrawRay(cp, Vector3.left * 0.15f, Color.green);
                    Debug.DrawRay(cp, Vector3.right * 0.15f, Color.green);
                    collisionCount++;
                }
            }

        }
        for (int i = 0; i < collisionCount; i++)
        {
            // Callbacks are queued for trigger contacts too, with velocities from before
            // resolution.
            PrepareCollisionCallBacks(collisions[i], roundedRects.colliders[collisions[i].colliderIndexA], roundedRects.colliders[collisions[i].colliderIndexB], roundedRects.physicsParents[collisions[i].colliderIndexA], roundedRects.physicsParents[collisions[i].colliderIndexB], roundedRects.physicsBodies[collisions[i].colliderIndexA].velocity, roundedRects.physicsBodies[collisions[i].colliderIndexB].velocity);
        }


        for (int i = 0; i < collisionCount; i++)
        {
            if (!roundedRects.physicsBodies[collisions[i].colliderIndexA].IsTrigger() 
                && !roundedRects.physicsBodies[collisions[i].colliderIndexB].IsTrigger())
            {
                // Impulse resolution changes the velocities, then the positional correction splits
                // the overlap by inverse mass. For composite members, the composite position is
                // moved by the same amount as the member.
                PhysTools.ResolveCollision(collisions[i], ref (roundedRects.physicsBodies[collisions[i].colliderIndexA]), ref (roundedRects.physicsBodies[collisions[i].colliderIndexB]), roundedRects.colliders[collisions[i].colliderIndexA].box.center, roundedRects.colliders[collisions[i].colliderIndexB].box.center);
                Vec2Pair positionCorr = PhysTools.PositionalCorrection(collisions[i], roundedRects.physicsBodies[collisions[i].colliderIndexA].inverseMass, roundedRects.physicsBodies[collisions[i].colliderIndexB].inverseMass);

                roundedRects.colliders[collisions[i].colliderIndexA].box.center += positionCorr.a;
                roundedRects.colliders[collisions[i].colliderIndexB].box.center += positionCorr.b;

                if (roundedRects.physicsBodies[collisions[i].colliderIndexA].IsComposite())
                {
                    roundedRects.physicsBodies[collisions[i].colliderIndexA].compositeParent.position += positionCorr.a;
                }
                if (roundedRects.physicsBodies[collisions[i].colliderIndexB].IsComposite())
                {
                    roundedRects.physicsBodies[collisions[i].colliderIndexB].compositeParent.position += positionCorr.b;
                }
            }
        }
        // Reset so the next pair type reuses the collisions array from slot 0.
        collisionCount = 0;
        for (int i = 0; i < potentialColliderIds_BoxRR.Count; i++)
        {
            int a = potentialColliderIds_BoxRR[i].id1;
            int b = potentialColliderIds_BoxRR[i].id2;
            if (!boxes.physicsBodies[a].SameCompositeAs(roundedRects.physicsBodies[b]))
            {
                if (PhysTools.CollisionTest(boxes.colliders[a], roundedRects.colliders[b], ref collisions[collisionCount]))
                {
                    collisions[collisionCount].colliderIndexA = a;
                    collisions[collisionCount].colliderIndexB = b;
                    Vector3 cp = (Vector3)collisions[collisionCount].contactPoint;
                    Vector3 normalDebug = (Vector3)(collisions[collisionCount].normal * collisions[collisionCount].penetration);
                    Debug.DrawRay(cp, Vector3.up * 0.15f, Color.green);
                    Debug.DrawRay(cp, Vector3.down * 0.15f, Color.green);
                    Debug.DrawRay(cp, Vector3.left * 0.15f, Color.green);
                    Debug.DrawRay(cp, Vector3.right * 0.15f, Color.green);
                    Debug.DrawRay(cp, normalDebug, Color.yellow);

                    collisionCount++;                
                }
            }
        }
        for (int i = 0; i < collisionCount; i++)
        {
            PrepareCollisionCallBacks(collisions[i], boxes.colliders[collisions[i].colliderIndexA], roundedRects.colliders[collisions[i].colliderIndexB], boxes.physicsParents[collisions[i].colliderIndexA], roundedRects.physicsParents[collisions[i].colliderIndexB], boxes.physicsBodies[collisions[i].colliderIndexA].velocity, roundedRects.physicsBodies[collisions[i].colliderIndexB].velocity);
        }
        for (int i = 0; i < collisionCount; i++)
        {
            if (!boxes.physicsBodies[collisions[i].colliderIndexA].IsTrigger() && !roundedRects.physicsBodies[collisions[i].colliderIndexB].IsTrigger())
            {
                PhysTools.ResolveCollision(collisions[i], ref (boxes.physicsBodies[collisions[i].colliderIndexA]), ref (roundedRects.physicsBodies[collisions[i].colliderIndexB]), boxes.colliders[collisions[i].colliderIndexA].center, roundedRects.colliders[collisions[i].colliderIndexB].box.center);
                Vec2Pair positionCorr = PhysTools.PositionalCorrection(collisions[i], boxes.physicsBodies[collisions[i].colliderIndexA].inverseMass, roundedRects.physicsBodies[collisions[i].colliderIndexB].inverseMass);
                boxes.colliders[collisions[i].colliderIndexA].center += positionCorr.a;
                roundedRects.colliders[collisions[i].colliderIndexB].box.center += positionCorr.b;

                if (boxes.physicsBodies[collisions[i].colliderIndexA].IsComposite())
                {
                    boxes.physicsBodies[collisions[i].colliderIndexA].compositeParent.position += positionCorr.a;
                }
                if (roundedRects.physicsBodies[collisions[i].colliderIndexB].IsComposite())
                {
                    roundedRects.physicsBodies[collisions[i].colliderIndexB].compositeParent.position += positionCorr.b;
                }
            }
        }
        collisionCount = 0;

        for (int i = 0; i < potentialColliderIds_CircleRR.Count; i++)
        {
            int a = potentialColliderIds_CircleRR[i].id1;
            int b = potentialColliderIds_CircleRR[i].id2;
            if (!circles.physicsBodies[a].SameCompositeAs(roundedRects.physicsBodies[b]))
            {
                if (PhysTools.CollisionTest(circles.colliders[a], roundedRects.colliders[b], ref collisions[collisionCount]))
                {
                    collisions[collisionCount].colliderIndexA = a;
                    collisions[collisionCount].colliderIndexB = b;
                    Vector3 cp = (Vector3)collisions[collisionCount].contactPoint;
                    Debug.DrawRay(cp, Vector3.up * 0.15f, Color.green);
                    Debug.DrawRay(cp, Vector3.down * 0.15f, Color.green);
                    Debug.DrawRay(cp, Vector3.left * 0.15f, Color.green);
                    Debug.DrawRay(cp, Vector3.right * 0.15f, Color.green);
                    Debug.DrawRay((Vector3)roundedRects.colliders[b].box.center, (Vector3)(collisions[collisionCount].normal * collisions[collisionCount].penetration), Color.yellow);
                    collisionCount++;
                }
            }

        }
        for (int i = 0; i < collisionCount; i++)
        {
            PrepareCollisionCallBacks(collisions[i], circles.colliders[collisions[i].colliderIndexA], roundedRects.colliders[collisions[i].colliderIndexB], circles.physicsParents[collisions[i].colliderIndexA], roundedRects.physicsParents[collisions[i].colliderIndexB], circles.physicsBodies[collisions[i].colliderIndexA].velocity, roundedRects.physicsBodies[collisions[i].colliderIndexB].velocity);
        }
        for (int i = 0; i < collisionCount; i++)
        {
            if (!circles.physicsBodies[collisions[i].colliderIndexA].IsTrigger() && !roundedRects.physicsBodies[collisions[i].colliderIndexB].IsTrigger())
            {
                PhysTools.ResolveCollision(collisions[i], ref (circles.physicsBodies[collisions[i].colliderIndexA]), ref (roundedRects.physicsBodies[collisions[i].colliderIndexB]), circles.colliders[collisions[i].colliderIndexA].center, roundedRects.colliders[collisions[i].colliderIndexB].box.center);
                Vec2Pair positionCorr = PhysTools.PositionalCorrection(collisions[i], circles.physicsBodies[collisions[i].colliderIndexA].inverseMass, roundedRects.physicsBodies[collisions[i].colliderIndexB].inverseMass);
                circles.colliders[collisions[i].colliderIndexA].center += positionCorr.a;
                roundedRects.colliders[collisions[i].colliderIndexB].box.center += positionCorr.b;

                if (circles.physicsBodies[collisions[i].colliderIndexA].IsComposite())
                {
                    circles.physicsBodies[collisions[i].colliderIndexA].compositeParent.position += positionCorr.a;
                }
                if (roundedRects.physicsBodies[collisions[i].colliderIndexB].IsComposite())
                {
                    roundedRects.physicsBodies[collisions[i].colliderIndexB].compositeParent.position += positionCorr.b;
                }
            }
        }
        collisionCount = 0;


        for (int i = 0; i < potentialColliderIds_CircleCircle.Count; i++)
        {
            int a = potentialColliderIds_CircleCircle[i].id1;
            int b = potentialColliderIds_CircleCircle[i].id2;
            if (!circles.physicsBodies[a].SameCompositeAs(circles.physicsBodies[b]))
            {
                if (PhysTools.CollisionTest(circles.colliders[a], circles.colliders[b], ref collisions[collisionCount]))
                {
                    collisions[collisionCount].colliderIndexA = a;
                    collisions[collisionCount].colliderIndexB = b;
                    Vector3 cp = (Vector3)collisions[collisionCount].contactPoint;
                    Debug.DrawRay(cp, Vector3.up * 0.15f, Color.green);
                    Debug.DrawRay(cp, Vector3.down * 0.15f, Color.green);
                    Debug.DrawRay(cp, Vector3.left * 0.15f, Color.green);
                    Debug.DrawRay(cp, Vector3.right * 0.15f, Color.green);
                    collisionCount++;
                }
            }
        }
        for (int i = 0; i < collisionCount; i++)
        {
            PrepareCollisionCallBacks(collisions[i], circles.colliders[collisions[i].colliderIndexA], circles.colliders[collisions[i].colliderIndexB], circles.physicsParents[collisions[i].colliderIndexA], circles.physicsParents[collisions[i].colliderIndexB], circles.physicsBodies[collisions[i].colliderIndexA].velocity, circles.physicsBodies[collisions[i].colliderIndexB].velocity);
        }
        for (int i = 0; i < collisionCount; i++)
        {
            if (!circles.physicsBodies[collisions[i].colliderIndexA].IsTrigger() && !circles.physicsBodies[collisions[i].colliderIndexB].IsTrigger())
            {
                PhysTools.ResolveCollision(collisions[i], ref (circles.physicsBodies[collisions[i].colliderIndexA]), ref (circles.physicsBodies[collisions[i].colliderIndexB]), circles.colliders[collisions[i].colliderIndexA].center, circles.colliders[collisions[i].colliderIndexB].center);
                Vec2Pair positionCorr = PhysTools.PositionalCorrection(collisions[i], circles.physicsBodies[collisions[i].colliderIndexA].inverseMass, circles.physicsBodies[collisions[i].colliderIndexB].inverseMass);
                circles.colliders[collisions[i].colliderIndexA].center += positionCorr.a;
                circles.colliders[collisions[i].colliderIndexB].center += positionCorr.b;

                if (circles.physicsBodies[collisions[i].colliderIndexA].IsComposite())
                {
                    circles.physicsBodies[collisions[i].colliderIndexA].compositeParent.position += positionCorr.a;
                }
                if (circles.physicsBodies[collisions[i].colliderIndexB].IsComposite())
                {
                    circles.physicsBodies[collisions[i].colliderIndexB].compositeParent.position += positionCorr.b;
                }
            }
        }
        collisionCount = 0;

        for (int i = 0; i < potentialColliderIds_CircleBox.Count; i++)
        {
            int a = potentialColliderIds_CircleBox[i].id1;
            int b = potentialColliderIds_CircleBox[i].id2;
            if (!circles.physicsBodies[a].SameCompositeAs(boxes.physicsBodies[b]))
            {
                if (PhysTools.CollisionTest(circles.colliders[a], boxes.colliders[b], ref collisions[collisionCount]))
                {
                    collisions[collisionCount].colliderIndexA = a;
                    collisions[collisionCount].colliderIndexB = b;
                    Debug.DrawRay((Vector3)boxes.colliders[b].center, (Vector3)(collisions[collisionCount].normal * collisions[collisionCount].penetration), Color.yellow);
                    Vector3 cp = (Vector3)collisions[collisionCount].contactPoint;
                    Debug.DrawRay(cp, Vector3.up * 0.15f, Color.green);
                    Debug.DrawRay(cp, Vector3.down * 0.15f, Color.green);
                    Debug.DrawRay(cp, Vector3.left * 0.15f, Color.green);
                    Debug.DrawRay(cp, Vector3.right * 0.15f, Color.green);

                    collisionCount++;
                }
            }

        }
        for (int i = 0; i < collisionCount; i++)
        {
            PrepareCollisionCallBacks(collisions[i], circles.colliders[collisions[i].colliderIndexA], boxes.colliders[collisions[i].colliderIndexB], circles.physicsParents[collisions[i].colliderIndexA], boxes.physicsParents[collisions[i].colliderIndexB], circles.physicsBodies[collisions[i].colliderIndexA].velocity, boxes.physicsBodies[collisions[i].colliderIndexB].velocity);
        }
        for (int i = 0; i < collisionCount; i++)
        {
            if (!circles.physicsBodies[collisions[i].colliderIndexA].IsTrigger() && !boxes.physicsBodies[collisions[i].colliderIndexB].IsTrigger())
            {
                PhysTools.ResolveCollision(collisions[i], ref (circles.physicsBodies[collisions[i].colliderIndexA]), ref (boxes.physicsBodies[collisions[i].colliderIndexB]), circles.colliders[collisions[i].colliderIndexA].center, boxes.colliders[collisions[i].colliderIndexB].center);
                Vec2Pair positionCorr = PhysTools.PositionalCorrection(collisions[i], circles.physicsBodies[collisions[i].colliderIndexA].inverseMass, boxes.physicsBodies[collisions[i].colliderIndexB].inverseMass);
                circles.colliders[collisions[i].colliderIndexA].center += positionCorr.a;
                boxes.colliders[collisions[i].colliderIndexB].center += positionCorr.b;

                if (circles.physicsBodies[collisions[i].colliderIndexA].IsComposite())
                {
                    circles.physicsBodies[collisions[i].colliderIndexA].compositeParent.position += positionCorr.a;
                }
                if (boxes.physicsBodies[collisions[i].colliderIndexB].IsComposite())
                {
                    boxes.physicsBodies[collisions[i].colliderIndexB].compositeParent.position += positionCorr.b;
                }
            }
        }
        collisionCount = 0;


        for (int i = 0; i < potentialColliderIds_BoxBox.Count; i++)
        {
            int a = potentialColliderIds_BoxBox[i].id1;
            int b = potentialColliderIds_BoxBox[i].id2;
            if (!boxes.physicsBodies[a].SameCompositeAs(boxes.physicsBodies[b]))
            {
                if (PhysTools.CollisionTest(boxes.colliders[a], boxes.colliders[b], ref collisions[collisionCount]))
                {
                    collisions[collisionCount].colliderIndexA = a;
                    collisions[collisionCount].colliderIndexB = b;
                    Vector3 cp = (Vector3)collisions[collisionCount].contactPoint;
                    Debug.DrawRay(cp, Vector3.up * 0.15f, Color.green);
                    Debug.DrawRay(cp, Vector3.down * 0.15f, Color.green);
                    Debug.DrawRay(cp, Vector3.left * 0.15f, Color.green);
                    Debug.DrawRay(cp, Vector3.right * 0.15f, Color.green);
                    collisionCount++;
                }
            }
        }
        for (int i = 0; i < collisionCount; i++)
        {
            PrepareCollisionCallBacks(collisions[i], boxes.colliders[collisions[i].colliderIndexA], boxes.colliders[collisions[i].colliderIndexB], boxes.physicsParents[collisions[i].colliderIndexA], boxes.physicsParents[collisions[i].colliderIndexB], boxes.physicsBodies[collisions[i].colliderIndexA].velocity, boxes.physicsBodies[collisions[i].colliderIndexB].velocity);
        }
        for (int i = 0; i < collisionCount; i++)
        {
            if (!boxes.physicsBodies[collisions[i].colliderIndexA].IsTrigger() && !boxes.physicsBodies[collisions[i].colliderIndexB].IsTrigger())
            {
                PhysTools.ResolveCollision(collisions[i], ref (boxes.physicsBodies[collisions[i].colliderIndexA]), ref (boxes.physicsBodies[collisions[i].colliderIndexB]), boxes.colliders[collisions[i].colliderIndexA].center, boxes.colliders[collisions[i].colliderIndexB].center);
                Vec2Pair positionCorr = PhysTools.PositionalCorrection(collisions[i], boxes.physicsBodies[collisions[i].colliderIndexA].inverseMass, boxes.physicsBodies[collisions[i].colliderIndexB].inverseMass);
                boxes.colliders[collisions[i].colliderIndexA].center += positionCorr.a;
                boxes.colliders[collisions[i].colliderIndexB].center += positionCorr.b;

                if (boxes.physicsBodies[collisions[i].colliderIndexA].IsComposite())
                {
                    boxes.physicsBodies[collisions[i].colliderIndexA].compositeParent.position += positionCorr.a;
                }
                if (boxes.physicsBodies[collisions[i].colliderIndexB].IsComposite())
                {
                    boxes.physicsBodies[collisions[i].colliderIndexB].compositeParent.position += positionCorr.b;
                }
            }
        }

        collisionCount = 0;

        #endregion


        //At this point - we must sync the fix-transforms back up to the monobehaviours and their positions - because the positions and rotations are used in rendering.

        for (int i = 0; i < roundedRects.Length; i++)
        {
            // Trigger bodies are not written back; their transforms stay in charge and are read in
            // again at the next step.
            if (!roundedRects.physicsBodies[i].IsTrigger())
            {
                SyncGameObject(roundedRects.colliders[i], ref roundedRects.physicsParents[i], ref roundedRects.physicsBodies[i]);
            }
        }


        for (int i = 0; i < circles.Length; i++)
        {
            if (!circles.physicsBodies[i].IsTrigger())
            {
                SyncGameObject(circles.colliders[i], ref circles.physicsParents[i], ref circles.physicsBodies[i]);
            }
        }

        for (int i = 0; i < boxes.Length; i++)
        {
            if (!boxes.physicsBodies[i].IsTrigger())
            {
                SyncGameObject(boxes.colliders[i], ref boxes.physicsParents[i], ref boxes.physicsBodies[i]);
            }
        }

        //Make the physics callbacks now after the transforms have been synced
        for (int i = 0; i < ToMakeCallBacks.Count; i++)
        {
            // Callbacks fire last, each receiving the record built for its own parent.
            ToMakeCallBacks[i].pp.collisionCallback.OnCollide(ToMakeCallBacks[i]);
        }
    }

}
