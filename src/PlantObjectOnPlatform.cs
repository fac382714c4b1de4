/*
 * Runs the player's plant ability. OnEnterAbility starts the cast animation, whose end calls
 * PlantObject. PlantObject asks the sibling IPlaceObject to place an object on the attached
 * ground, plays particles and sound, then runs the recover animation before ExitAbility. While
 * casting, LateUpdate moves a dummy sprite along per-frame position and rotation arrays, and
 * UpdateSim keeps a grounded player pinned in place. ExitAbility builds the AbilityExitInfo, lets
 * the IPlaceObject adjust it and hands it to Ability.
 */
using BoplFixedMath;
using UnityEngine;

public class PlantObjectOnPlatform : MonoUpdatable, IAbilityComponent
{
    private SpriteAnimator animator;
    private SpriteRenderer spriteRen;
    private PlayerBody body;
    private DPhysicsBox hitBox;
    private Ability ability;
    private PlayerPhysics playerPhysics;
    private PlayerInfo playerInfo;
    private IPlaceObject placeObject;

    [SerializeField]
    private AnimationData animData;
    [SerializeField]
    private SpriteRenderer dummyTeslaCoil;
    [SerializeField]
    private UnityEngine.Vector2[] DummyPositions;
    [SerializeField]
    private float[] DummyRotations;
    [SerializeField]
    private int ShowDummyAtFrame;
    [SerializeField]
    private Vector2 DummyOffset;
    [SerializeField]
    private UnityEngine.GameObject ParticlePrefab;
    [SerializeField]
    private Vec2 ParticlePlantOffset;

    private ParticleSystem OnPlaceParticle;
    private GameObject OnPlaceParticleObject;

    private bool playDummyAnimation = false;

    public void OnScaleChanged(Fix scaleMultiplier)
    {
    }

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
        animator = GetComponent<SpriteAnimator>();
        spriteRen = GetComponent<SpriteRenderer>();
        body = GetComponent<PlayerBody>();
        hitBox = GetComponent<DPhysicsBox>();
        ability = GetComponent<Ability>();
        playerPhysics = GetComponent<PlayerPhysics>();
        placeObject = GetComponent<IPlaceObject>();
        // One particle object is created up front and moved to each new placement instead of being
        // spawned per plant.
        OnPlaceParticleObject = Instantiate(ParticlePrefab, transform.position, Quaternion.identity);
        OnPlaceParticle = OnPlaceParticleObject.GetComponentInChildren<ParticleSystem>();
    }

    public override void Init()
    {
    }

    public void OnEnterAbility()
    {
        spriteRen.enabled = true;
        playerInfo = ability.GetPlayerInfo();
        spriteRen.material = playerInfo.playerMaterial;
        body.rotation = playerInfo.rotation;
        animator.beginAnimThenDoAction(animData.GetAnimation("cast"), PlantObject);
        this.playDummyAnimation = true;

        // The physics state is synced from playerInfo before the hitbox is refreshed and the body
        // position set.
        playerPhysics.SyncPhysicsTo(playerInfo);
        hitBox.UpdatePhysicsPositions();

        body.position = playerInfo.position;

        dummyTeslaCoil.gameObject.SetActive(false);

        // Facing right sets x scale to -1. The placers read this same transform's scale sign, so
        // the object goes on the side the player faces.
        int direction = playerInfo.isFacingRight ? -1 : 1;
        transform.localScale = new Vector3(direction, transform.localScale.y, transform.localScale.z);
    }

    private void PlantObject()
    {
        var ground = playerPhysics.getAttachedGround();
        // If the ground is gone or inactive when the cast ends, the ability exits without placing
        // anything.
        if (ground == null || ground.IsDestroyed || !ground.ThisGameObject().activeInHierarchy)
        {
            ExitAbility();
            return;
        }

        GameObject plantedMine = placeObject.Place(playerInfo.playerId, ground);
        // Offsets the particles along the placed object's rotated up axis by
        // ParticlePlantOffset.y.
        OnPlaceParticleObject.transform.position = plantedMine.transform.position + plantedMine.transform.rotation * new Vector3(0, (float)ParticlePlantOffset.y);
        OnPlaceParticleObject.transform.rotation = plantedMine.transform.rotation;
        OnPlaceParticle?.Play();

        // The real object replaces the dummy, so the dummy animation stops here.
        playDummyAnimation = false;
        this.dummyTeslaCoil.gameObject.SetActive(false);

        AudioManager.Get().Play("plantObjectOnPlatform");
        animator.beginAnimThenDoAction(animData.GetAnimation("recover"), () => ExitAbility());
    }

    public void ExitAbility(AbilityExitInfo exitInfo)
    {
        body.rotation = Fix.Zero;

        // Turnaround logic
        Vec2 inputVector = Vec2.NormalizedSafe(PlayerHandler.Get().GetPlayer(playerInfo.playerId).InputVector());
        var turnAround = playerPhysics.InputGroundAlignment(inputVector);
        // Requests a turn when input along the ground passes the deadzone and its sign times the x
        // scale is not negative; for example, scale -1 with negative alignment gives a positive
        // product.
        if (Fix.Abs(turnAround) >= Constants.GROUNDALIGNMENTDEADZONE && Fix.Sign2(turnAround) * transform.localScale.x >= 0)
        {
            exitInfo.enterTurn = true;
        }

        // Velocity to transfer
        exitInfo.groundedSpeed = Fix.Zero;

        // Is grounded
        exitInfo.isGrounded = playerPhysics.IsGrounded();

        // isFacingRight
        exitInfo.isFacingRight = playerInfo.isFacingRight;

        // Radius
        exitInfo.radius = playerPhysics.radius;

        // Is Grounded
        if (playerPhysics.IsGrounded())
        {
            playerPhysics.getAttachedGround().currentNormal(body);
            exitInfo.position = body.position;
            exitInfo.currentlyAttachedGround = playerPhysics.getAttachedGround();
            exitInfo.groundedLocalPosition = playerPhysics.LocalPlatformPos;
        } else
        {
            exitInfo.position = body.position;
        }

        exitInfo.selfImposedVelocity = Vec2.zero;
        exitInfo.externalVelocity = Vec2.zero;
        exitInfo.lastSprite = spriteRen.sprite;

        // Both placers shown return the info unchanged.
        exitInfo = placeObject.ModifyExitInfo(exitInfo);
        ability.ExitAbility(exitInfo);
    }

    /// <summary>
    /// Parameterless form used as the end-of-animation callback.
    /// </summary>
    private void ExitAbility()
    {
        ExitAbility(new AbilityExitInfo());
    }

    private void OnDrawGizmosSelected()
    {
        // An index without a matching rotation draws straight up from body.position; otherwise the
        // ray starts at transform.position and is rotated from up by the given degrees.
        for (int i = 0; i < DummyPositions.Length; i++)
        {
            if (DummyRotations.Length <= i)
            {
                Gizmos.DrawRay((UnityEngine.Vector2)body.position + DummyPositions[i], UnityEngine.Vector2.up);
            }
            else
            {
                Gizmos.DrawRay((UnityEngine.Vector2)transform.position + DummyPositions[i], new UnityEngine.Vector2(Mathf.Cos(Mathf.PI / 2 + Mathf.Deg2Rad * DummyRotations[i]), Mathf.Sin(Mathf.PI / 2 + Mathf.Deg2Rad * DummyRotations[i])));
            }
        }
    }

    private void LateUpdate()
    {
        if (!playDummyAnimation) return;

        // The frame index is zero-based, so the count of passed sprites minus one.
        int currentFrameNumber = animator.getNumberOfPassedSprites() - 1;
        // Once the index runs past the last dummy entry, counted from ShowDummyAtFrame, the dummy
        // is hidden and the animation ends for this cast.
        if (currentFrameNumber - ShowDummyAtFrame >= DummyPositions.Length)
        {
            this.dummyTeslaCoil.gameObject.SetActive(false);
            this.playDummyAnimation = false;
            return;
        }

        if (currentFrameNumber >= ShowDummyAtFrame && currentFrameNumber < DummyPositions.Length)
            this.dummyTeslaCoil.gameObject.SetActive(true);
        else this.dummyTeslaCoil.gameObject.SetActive(false);
        if (dummyTeslaCoil.gameObject.activeSelf)
        {
            // The array index is counted from ShowDummyAtFrame; for example, ShowDummyAtFrame 2 at
            // frame 3 uses entry 1. The rotation is mirrored by the sign of the x scale.
            dummyTeslaCoil.transform.localPosition = DummyPositions[currentFrameNumber - ShowDummyAtFrame] + DummyOffset;
            dummyTeslaCoil.transform.rotation = transform.rotation * Quaternion.Euler(0, 0, Mathf.Sign(transform.localScale.x) * DummyRotations[currentFrameNumber - ShowDummyAtFrame]);
        }
    }

    public override void UpdateSim(Fix simDeltaTime)
    {
        if (playerPhysics.IsGrounded())
        {
            // A grounded player gets a zero-input Move each tick so it stays on the platform
            // during the ability.
            playerPhysics.Move(Vec2.zero, simDeltaTime, true);
        }
    }
}
