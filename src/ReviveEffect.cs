/*
 * Plays a wisp animation, then fires one ReviveParticle from its own position toward each revival
 * target and destroys itself when the shoot animation finishes; with no targets it destroys itself
 * right after the wisp. The owning player and the revival list come only from Init, which must run
 * before anything else here, since it also fetches the animator and transform.
 */
using BoplFixedMath;
using System.Collections.Generic;
using UnityEngine;

public partial class ReviveEffect : MonoUpdatable, IPlayerIdHolder
{
    public struct SlimeControllerRevival
    {
        public SlimeController sm;
        public RevivePositionIndicator reviveIndicator;
    }

    [SerializeField] private AnimationData animData;
    [SerializeField] private ReviveParticle Particle;
    private SpriteAnimator spriteAnim;

    private List<SlimeControllerRevival> playersToRevive;

    private FixTransform fixTrans;

    public SlimeController emptyPlayerPrefab;
    public GameObject[] AbilityReadyIndicators;

    public TeamColors teamColors;

    private Player player;

    public void Init(Player player, List<SlimeControllerRevival> playersToRevive)
    {
        spriteAnim = GetComponent<SpriteAnimator>();
        fixTrans = GetComponent<FixTransform>();

        this.player = player;
        this.playersToRevive = playersToRevive;

        spriteAnim.beginAnimThenDoAction(animData.GetAnimation("wisp"), () => { Shoot(); });
    }

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
    }

    private void Shoot()
    {
        if (playersToRevive == null || playersToRevive.Count == 0)
        {
            SelfDestruct();
        }
        else
        {
            for (int i = 0; i < playersToRevive.Count; i++)
            {
                // A target at the effect's own position gives a zero direction, and the rotation
                // is then left as it was. The effect is turned on each pass, so it ends facing the
                // last target.
                Vec2 dir = Vec2.NormalizedSafe(playersToRevive[i].reviveIndicator.GetPos() - fixTrans.position);
                ReviveParticle rp = FixTransform.InstantiateFixed<ReviveParticle>(Particle, fixTrans.position);
                if (dir != Vec2.zero)
                {
                    rp.GetComponent<FixTransform>().right = dir;
                    fixTrans.right = dir;
                }

                // The loop index is passed as the particle's clone id.
                rp.InitRevive(playersToRevive[i].reviveIndicator, playersToRevive[i].sm, i);
            }

            spriteAnim.beginAnimThenDoAction(animData.GetAnimation("shoot"), () => { SelfDestruct(); });
        }
    }

    private void SelfDestruct()
    {
        Updater.DestroyFix(gameObject);
    }

    public void SetPlayerId(int id)
    {
        // The owner is fixed by Init, so setting it is refused with an exception.
        throw new System.Exception("cannot set this player");
    }

    public int GetPlayerId()
    {
        return player.Id;
    }

    public Material GetPlayerMaterial()
    {
        return player.Color;
    }

    public override void Init()
    {
    }

    public override void UpdateSim(Fix SimDeltaTime)
    {
    }
}
