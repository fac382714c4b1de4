/*
 * Draws random abilities from a sprite list and, as an ability component, hands control straight
 * back: entering immediately exits the underlying Ability at the current position with zero
 * grounded speed. Spawnplayers calls the static picker to swap this placeholder for a concrete
 * ability.
 */
using BoplFixedMath;
using UnityEngine;

public partial class RandomAbility : MonoUpdatable, IAbilityComponent, IPlayerIdHolder
{
    public void ExitAbility(AbilityExitInfo info)
    {
        ability.ExitAbility(info);
    }

    public void OnScaleChanged(Fix scaleMultiplier)
    {
    }

    public NamedSpriteList abilityIcons;
    public NamedSpriteList abilityIcons_demo;

    private Ability ability;
    private FixTransform fixTrans;

    public static NamedSprite GetRandomAbilityPrefab(NamedSpriteList abilityIcons, NamedSpriteList abilityIcons_demo)
    {
        // The full list is used when the DLC is owned, otherwise the demo list; the first two
        // entries are never returned because the drawn index is offset by two.
        var tabilityIcons = SteamManager.instance.dlc.HasDLC() ? abilityIcons : abilityIcons_demo;
        var len = tabilityIcons.sprites.Count;
        len -= 2;
        var indx = Updater.RandomInt(0, len) + 2;
        return tabilityIcons.sprites[indx];
    }
    public static NamedSprite GetRandomAbilityPrefab(NamedSpriteList abilityIcons, NamedSpriteList abilityIcons_demo, Sprite notAllowedSprite)
    {
        var tabilityIcons = SteamManager.instance != null && SteamManager.instance.dlc.HasDLC() ? abilityIcons : abilityIcons_demo;
        // Slot of the excluded sprite among the drawable entries; a negative result, from a sprite
        // in the first two places or a negative IndexOf, becomes 100000 so no draw is shifted.
        var indx1 = tabilityIcons.IndexOf(notAllowedSprite) - 2;
        if (indx1 < 0)
        {
            indx1 = 100000;
        }
        var len = tabilityIcons.sprites.Count;
        len -= 2;
        var indx = Updater.RandomInt(0, len - 1);
        // Draws at or above the excluded slot move up one, wrapping with modulo len, which steps
        // over that slot: with six sprites len is 4, excluding index 3 gives slot 1, and a draw of
        // 1 becomes 2 and returns sprite 4.
        if (indx >= indx1)
        {
            indx = (indx + 1) % len;
        }
        indx += 2;
        return tabilityIcons.sprites[indx];
    }

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
        ability = GetComponent<Ability>();
        fixTrans = GetComponent<FixTransform>();
    }
    public void OnEnterAbility()
    {
        AbilityExitInfo exitInfo = new AbilityExitInfo()
        {
            groundedSpeed = 0,
            position = fixTrans.position
        };
        ExitAbility(exitInfo);
    }

    /// <summary>
    /// Ignored; the id is read from the Ability component.
    /// </summary>
    public void SetPlayerId(int id)
    {
    }

    public int GetPlayerId()
    {
        return ability.GetPlayerInfo().playerId;
    }

    public Material GetPlayerMaterial()
    {
        return ability.GetPlayerMaterial();
    }

    public override void Init()
    {
    }

    public override void UpdateSim(Fix SimDeltaTime)
    {
    }
}
