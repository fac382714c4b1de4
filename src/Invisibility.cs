/*
 * Makes the casting player invisible and sets sprite alpha from the player's timers.
 * CastInvisibility sets the flag, zeroes both timers and parks the ability on a 10000 cooldown.
 * OnInvisibiltyEnded later restores the configured cooldown.
 */
using UnityEngine;
public class Invisibility : MonoBehaviour {
    private Ability ability;
    private InstantAbility ia;
    /// <summary>
    /// Goes from 1 at time 0 to 0 at time 1, clamped outside that span.
    /// </summary>
    private static AnimationCurve fadeOutAnim = AnimationCurve.EaseInOut(0, 1, 1, 0);
    
    public BoplFixedMath.Fix cooldown;
    
    public const int duration = 5;
    void Awake() {
        ia = GetComponent<InstantAbility>();
    }
    public void CastInvisibility() {
        var instantAbility = ia;
        Player player = PlayerHandler.Get().GetPlayer(instantAbility.GetPlayerId());
        player.isInvisible = true;
        player.timeSpentInvisible = BoplFixedMath.Fix.Zero;
        player.timeSinceEnteredAbility = BoplFixedMath.Fix.Zero;
        // Keeps the ability unusable while invisible until OnInvisibiltyEnded replaces this value.
        instantAbility.SetCoolDown((BoplFixedMath.Fix)10000L);
    }
    public void OnInvisibiltyEnded() {
        // Skips the reset once the ability component is gone.
        if (ia != null && !ia.IsDestroyed) {
            ia.SetCoolDown(cooldown);
        }
    }
    public static void SetAlphaBasedOnPlayerInvisibiltyTime(Player player, SpriteRenderer spriteRen)
    {
        if(player == null)
        return;
        
        if (player.isInvisible) {
            if(spriteRen == null)
            return;
        
            float time = (Invisibility.duration-(float)player.timeSpentInvisible);
            
            float currAlpha;
            // During the last second alpha climbs back to 1; for example, timeSpentInvisible 4.5
            // gives time 0.5, which is about half opacity. Earlier, alpha fades to 0 over the
            // ability's first second.
            if(time <= 1.0f)
            currAlpha = fadeOutAnim.Evaluate(time);
            else
            currAlpha = fadeOutAnim.Evaluate((float)player.timeSinceEnteredAbility);
            if (GameLobby.isOnlineGame && player.IsLocalPlayer) {
                currAlpha = Mathf.Max(0.2f, currAlpha);
            }
            
            Color currColor = spriteRen.color;
            currColor.a = currAlpha;
            spriteRen.color = currColor;
        } else {
            if(spriteRen == null)
            return;
        
            Color currColor = spriteRen.color;
            currColor.a = 1f;
            spriteRen.color = currColor;
        }
    }
}
