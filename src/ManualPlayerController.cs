/*
 * Feeds a player's input from inspector fields. Each frame it forces the buttons, the stick and
 * the w, a, s and d flags onto the player with PlayerId, converting the x and y values to fixed
 * point and packing them into a stick angle byte.
 */
using BoplFixedMath;
public class ManualPlayerController : UnityEngine.MonoBehaviour {

    public int PlayerId = 1;

    public bool jump = false;
    public bool Ability1 = false;
    public bool Ability2 = false;
    public bool Ability3 = false;

    [UnityEngine.Range(-1,1)]
    public float xInput = 0;
    [UnityEngine.Range(-1,1)]
    public float yInput = 0;

    public bool Start = false;
    public bool Select = false;

    public bool w, a, s, d = false;

    public bool RESET_EVERY_FRAME = false;

    private Player player = null;

    void Awake()
    {
        if(player == null) player = PlayerHandler.Get().GetPlayer(PlayerId);
    }

    void Update() {
        // The lookup is retried every Update, so a player registered after Awake is still picked
        // up.
        if (player == null) player = PlayerHandler.Get().GetPlayer(PlayerId);
        
        if (player != null) {
            player.ForceSetInputProfile(Start, Select, jump, Ability1,Ability2,Ability3, Player.InputProfile.JoyStickAngleByteFromVector(new Vec2((BoplFixedMath.Fix)xInput, (BoplFixedMath.Fix)yInput)), w, a, s, d);
        }

        // When set, buttons and stick clear after being sent, which makes each tick a single-frame
        // press; w, a, s and d are not reset.
        if (RESET_EVERY_FRAME) {
            ResetProperties();
        }
    }

    void ResetProperties() {
        jump = false;
        Ability1 = false;
        Ability2 = false;
        Ability3 = false;

        xInput = 0;
        yInput = 0;

        Select = false;
        Start = false;
    }

}
