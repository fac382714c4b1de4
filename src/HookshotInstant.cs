/*
 * Hookshot ability with two modes: the first use fires a hook and a rope, and later uses reel that
 * rope in. The ability keeps the RopeBody it fired and that rope's number. Reeling happens only
 * while the player's current rope still matches both of them and is enabled. When the check fails,
 * a new hook is fired. FireHook clears hasHadCooldownSet, and the ability's cooldown then stays at
 * zero until UpdateCooldowns sees that the rope is gone or belongs to someone else, at which point
 * it applies the full cooldown once.
 */
using BoplFixedMath;
using UnityEngine;

public class HookshotInstant : MonoUpdatable
{
    public Rope ropePrefab;
    public RopeHook hookPrefab;
    FixTransform fixTrans;
    InstantAbility instantAbility;
    PlayerInfo playerInfo;
    public LayerMask layermask;
    public static int player1Ropes;
    public BoplFixedMath.Fix hookSpawnOffset;
    public BoplFixedMath.Fix hookSpeed;
    public int framesBetweenReelIns;
    int framesSinceReelIn = 0;
    bool hasHadCooldownSet = false;

    public BoplFixedMath.Fix startingSegmentSeparation;
    public BoplFixedMath.Fix reeledInSegmentSeparation;
    public BoplFixedMath.Fix ReelInSpeed;
    public BoplFixedMath.Fix minimumSqrdRopeLength;
    public BoplFixedMath.Fix separationBeforeReelinDeletion;
    public BoplFixedMath.Fix cooldown;
    int tickWhenUsedLast;
    uint firedRopeNumber;
    RopeBody ropeBody;

    private void Awake()
    {
        fixTrans = GetComponent<FixTransform>();
        instantAbility = GetComponent<InstantAbility>();
    }

    public void UpdateCooldowns(PlayerBody body)
    {
        // When any link between the body's rope and this ability's rope is broken (missing,
        // disabled, another owner, or a different number), the cooldown is started, and only once
        // per fired hook.
        if (!hasHadCooldownSet && (body.ropeBody == null || !body.ropeBody.enabled || body.ropeBody.ownerId != instantAbility.GetPlayerId() || ropeBody == null || ropeBody.number != body.ropeBody.number))
        {
            hasHadCooldownSet = true;
            instantAbility?.SetCoolDown(cooldown);
        }
        else if (!hasHadCooldownSet)
        {
            // While the rope is still attached, the cooldown stays at zero so that repeated
            // presses can keep reeling in.
            instantAbility?.SetCoolDown(0);
        }
    }

    bool ReelInSegment(RopeBody ropeBody, bool topAttachment)
    {

        ropeBody.segmentSeparation -= ReelInSpeed;

        if (ropeBody.segmentSeparation < reeledInSegmentSeparation)
        {
            ropeBody.segmentSeparation = reeledInSegmentSeparation;
            return true;
        }

        return false;
    }

    public void UseAbility()
    {
        playerInfo = instantAbility.playerInfo;

        // If the player already has a spring/rope spawned, reel it in
        if (ropeBody != null && playerInfo.ropeBody != null
            && ropeBody.enabled && playerInfo.ropeBody.enabled
            && playerInfo.ropeBody.number == firedRopeNumber
            && ropeBody.ownerId == playerInfo.playerId)
        {
            // The reel sound plays only if more than 60 ticks have passed since the last use, so
            // holding the button doesn't retrigger it every tick.
            if (tickWhenUsedLast + 60 < Updater.SimulationTicks)
            {
                AudioManager.Get().Play("reelInFire");
            }
            tickWhenUsedLast = Updater.SimulationTicks;
            // If the player attached to the spring/rope is the top, use the top attachment
            int attachmentIndex = playerInfo.topAttachment ? ropeBody.segmentCount - 1 : 0;

            framesSinceReelIn++;

            // One reel step happens every framesBetweenReelIns uses. With a value of 3, the third
            // consecutive press reels and resets the counter.
            if (framesSinceReelIn >= framesBetweenReelIns)
            {
                // The reel amount is spread across segments so that total length shrinks at about
                // ReelInSpeed per step. Example: speed 1 over 4 segments takes 0.25 off each
                // separation, never going below reeledInSegmentSeparation.
                ropeBody.segmentSeparation = BoplFixedMath.Fix.Max(ropeBody.segmentSeparation - ReelInSpeed / ropeBody.segmentCount, reeledInSegmentSeparation);
                // Do not let this go below the reeled-in segment separation

                // Delete the rope if it gets close enough
                bool shouldDeleteRope = true;

                // shouldDeleteRope starts true, so the rope is kept while separation is at or
                // above the threshold. Below it, the result of ropeBody.ReelInSegment decides.
                if (ropeBody.segmentSeparation < separationBeforeReelinDeletion)
                {
                    shouldDeleteRope = ropeBody.ReelInSegment(8); // try to reel in one segment at a time, starting at the rope end
                }

                if (!shouldDeleteRope)
                {
                    // The boost is a 0.1-unit step from the player toward the attachment segment;
                    // NormalizedSafe handles the case where they overlap.
                    Vec2 boost = Vec2.NormalizedSafe(ropeBody.segment[attachmentIndex] - playerInfo.slimeController.body.position) * (BoplFixedMath.Fix)0.1;
                    if (!playerInfo.isGrounded)
                    {
                        // An airborne player is placed just past the attachment point. A grounded
                        // player stays where they are.
                        playerInfo.slimeController.body.position = ropeBody.segment[attachmentIndex] + boost;
                    }
                    ropeBody.enabled = false;
                    ropeBody.disabledThisFrame = true;
                    // Clearing the field makes the next UseAbility fire a new hook instead of
                    // reeling.
                    ropeBody = null;
                    AudioManager.Get().Play("hookshotLetGo");
                }

                framesSinceReelIn = 0;
            }
        }
        else // if the player does NOT already have a rope...
        {
            FireHook();
        }
    }

    private void FireHook() // spawn the rope(hook) and the rope(line), the rope, and then attach THE FREAKING ROPE
    {
        // Allows UpdateCooldowns to start the cooldown again once this rope ends.
        hasHadCooldownSet = false;

        Player player = PlayerHandler.Get().GetPlayer(playerInfo.playerId);

        AudioManager.Get().Play("hookshotFire");

        if (playerInfo.useRopeOnOtherPlayer)
        {
            // In this mode the rope runs from the other player's position, not from the user's.
            Vec2 pos = playerInfo.playerToUseRopeOn.fixTrans.position + player.AimVector() * hookSpawnOffset;

            Rope newRope = FixTransform.InstantiateFixed(ropePrefab, pos);
            RopeBody newRopeBody = newRope.Initialize(pos, playerInfo.playerToUseRopeOn.fixTrans.position, playerInfo.isGrounded, playerInfo.playerId, startingSegmentSeparation, playerInfo.playerMaterial);
            firedRopeNumber = newRopeBody.number;

            RopeHook newHook = FixTransform.InstantiateFixed(hookPrefab, pos);
            // The hook carries the target's id rather than the user's.
            int idOfPlayerToUseRopeOn = playerInfo.playerToUseRopeOn.fixTrans.GetComponent<IPlayerIdHolder>().GetPlayerId();

            // A zero aim vector would give the hook no speed, so it falls back to firing right.
            newHook.Initialize(newRopeBody, true, (Vec2.zero == player.AimVector() ? Vec2.right : player.AimVector()) * hookSpeed, newRope, idOfPlayerToUseRopeOn); // Make hook go in the direction the player is facing

            playerInfo.slimeController.body.selfImposedVelocity = Vec2.zero;
            PlayerBody playerBodyToConnectTo = playerInfo.playerToUseRopeOn.fixTrans.GetComponent<PlayerBody>();
            if (playerBodyToConnectTo != null)
            {
                playerBodyToConnectTo.selfImposedVelocity = Vec2.zero;

                // Attaching null first detaches any rope the target already holds before the new
                // one is attached.
                playerBodyToConnectTo.AttachRope(null, false);
                playerBodyToConnectTo.AttachRope(newRopeBody, false);
            }
            else
            {
                var bouncyBallBody = playerInfo.playerToUseRopeOn.fixTrans.GetComponent<BounceBall>();
                bouncyBallBody?.AttachRope(null, false);
                bouncyBallBody?.AttachRope(newRopeBody, false);
            }


            // The ropeBody field is not set in this branch, so the cooldown starts at once and the
            // next use fires again rather than reeling.
            hasHadCooldownSet = true;
            instantAbility?.SetCoolDown(cooldown);

            return;
        }
        else
        {
            Vec2 pos = fixTrans.position + player.AimVector() * hookSpawnOffset;

            Rope newRope = FixTransform.InstantiateFixed(ropePrefab, pos);
            RopeBody newRopeBody = newRope.Initialize(pos, playerInfo.slimeController.body.position, playerInfo.isGrounded, playerInfo.playerId, startingSegmentSeparation, playerInfo.playerMaterial);
            firedRopeNumber = newRopeBody.number;

            RopeHook newHook = FixTransform.InstantiateFixed(hookPrefab, pos);
            newHook.Initialize(newRopeBody, true, (Vec2.zero == player.AimVector() ? Vec2.right : player.AimVector()) * hookSpeed, newRope, playerInfo.playerId); // Make hook go in the direction the player is facing

            playerInfo.slimeController.body.selfImposedVelocity = Vec2.zero;
            playerInfo.slimeController.body.AttachRope(null, false);
            playerInfo.slimeController.body.AttachRope(newRopeBody, false);
            // This stored rope is what UseAbility and UpdateCooldowns compare against the player's
            // current rope.
            ropeBody = newRopeBody;
        }
    }

    public override void Init() { }

    public override void UpdateSim(BoplFixedMath.Fix SimDeltaTime) { }
}
