/*
 * Runs one player's ability-select panel in the lobby: a character portrait with an arrow that,
 * when raised, slides a column of ability circles out and back. Init binds the panel to a player,
 * and SetPlayer can rebind it later because it reuses the images Init caches. Update reads
 * keyboard or gamepad input and queues a toggle in openCloseMenuNextFrame; openCloseMenu flips
 * isOpen on the following frame. UpdateAnimation turns two timers into poses: timeSinceOpenOrClose
 * drives the slide along OpenAnimation01, and timeSinceAbilitySelect drives the pulse and flash
 * along ScaleAnimation. In online games each toggle by a local player broadcasts its choices or a
 * not-ready state, while remote players' panels only show animated busy dots until they report
 * ready.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;


public class AbilitySelectController : MonoBehaviour, IAbilitySelectList
{
    /// <summary>
    /// Scales stick and d-pad y before the deadzone test in Update, so with 2 a push of 0.3 counts
    /// as 0.6.
    /// </summary>
    [SerializeField] private float arrowUpSensitivity = 2f;
    /// <summary>
    /// Alpha Init gives every character image; opening the panel raises them to 1.
    /// </summary>
    [SerializeField] private float inactiveAlpha = .7f;
    [SerializeField] private float YArrowOffset = 2;
    /// <summary>
    /// The raised arrow height is YArrowOffset plus NumberOfAbilities times this; with 2, 80 and
    /// three abilities the arrow sits 242 above YArrowOriginalHeight when fully open.
    /// </summary>
    [SerializeField] private float YArrowOffsetPerCircle = 80;
    /// <summary>
    /// Rest y of the busy dots, read in Awake from dots 0 to 2; Update indexes it once per dot, so
    /// dots must hold exactly three entries.
    /// </summary>
    private float[] originalDotHeights = new float[3];
    public float height = 10; //height to animate
    /// <summary>
    /// In Update each dot samples busyDotsAnimation this many seconds ahead of the dot before it.
    /// </summary>
    public float animationDuration = 1; //Duration of the animation in seconds

    [SerializeField] private RectTransform character;
    [SerializeField] private RectTransform arrow;
    [SerializeField] private MidGameAbilitySelect abilityCirclesParent;
    /// <summary>
    /// Filled by Init from the character's children, inactive ones included; index 2 takes the
    /// player's material, so SetPlayer and SetCharacterSprite need Init to have run.
    /// </summary>
    UnityEngine.UI.Image[] characterImages;
    /// <summary>
    /// Rest positions of the ability circles, captured in Init before they are collapsed;
    /// UpdateAnimation lerps toward these.
    /// </summary>
    Vector2[] abilityListOriginalPositions;
    Player player;
    [SerializeField] RectTransform rectTrans;
    public RectTransform trans => rectTrans;
    /// <summary>
    /// The arrow's closed y, captured in Init before any opening moves it.
    /// </summary>
    float YArrowOriginalHeight;
    /// <summary>
    /// Open progress curve sampled at timeSinceOpenOrClose; its last key sets the open length, and
    /// openCloseMenu also reads the key before it, so it needs at least two keys.
    /// </summary>
    [SerializeField] AnimationCurve OpenAnimation01;
    /// <summary>
    /// Circle scale over timeSinceAbilitySelect; any amount above 1 also becomes flash strength.
    /// </summary>
    [SerializeField] AnimationCurve ScaleAnimation;

    [SerializeField] TextMeshProUGUI ScoreText;

    RectTransform[] Selectors;
    [SerializeField] RectTransform busyDotsParent;
    [SerializeField] RectTransform[] dots;
    public AnimationCurve busyDotsAnimation;
    public TeamColors teamColors;

    private void Awake()
    {
        originalDotHeights[0] = dots[0].anchoredPosition.y;
        originalDotHeights[1] = dots[1].anchoredPosition.y;
        originalDotHeights[2] = dots[2].anchoredPosition.y;

    }

    /// <summary>
    /// Rebinds an initialised panel to a player and resets it to the closed look.
    /// </summary>
    public void SetPlayer(int id){
        player = PlayerHandler.Get().GetPlayer(id);

        // A remote player's busy dots take the fill colour of their lobby team, found by matching
        // steamId in the connected list; with no match the dots keep their colour.
        if (!player.IsLocalPlayer){
            var players = SteamManager.instance.connectedPlayers;
            for(int i = 0; i < players.Count; i++){
                if (players[i].id == player.steamId){
                    for (int j = 0; j < dots.Length; j++){dots[j].GetComponent<UnityEngine.UI.Image>().color = teamColors.teamColors[(int)players[i].lobby_team].fill;}
                    break;
                }
            }
        }

        this.characterImages[2].material = player.Color;
        abilityCirclesParent.SetPlayer(player.Id);
        ScoreText.text = player.GamesWon.ToString();
        player.HasAbilitySelectOpenend = false;

        // Both side arrows go to the collapsed circle height, the same y Init uses.
        abilityCirclesParent.ArrowL.anchoredPosition = new Vector2(abilityCirclesParent.ArrowL.anchoredPosition.x, abilityCirclesParent.TotalYOffset());
        abilityCirclesParent.ArrowR.anchoredPosition = new Vector2(abilityCirclesParent.ArrowL.anchoredPosition.x, abilityCirclesParent.TotalYOffset());

        abilityCirclesParent.gameObject.SetActive(false);
        busyDotsParent.gameObject.SetActive(false);

        // Remote players in online games get no arrow; their Update only animates the busy dots.
        if (GameLobby.isOnlineGame && !player.IsLocalPlayer){
            arrow.gameObject.SetActive(false);
        }
        else{
            arrow.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Snaps to the resting closed pose: a huge timeSinceAbilitySelect puts ScaleAnimation past its
    /// last key, so the pulse and flash are over, and a zero open timer collapses the circles and
    /// arrow. The single UpdateAnimation call applies this at once and, when the panel is closed,
    /// also clears HasAbilitySelectOpenend.
    /// </summary>
    public void FinishAnimation()
    {
        this.timeSinceAbilitySelect = 1000000;
        this.timeSinceOpenOrClose = 0;
        this.UpdateAnimation();
    }


    //We clicked a button with a different character icon
    public void SetCharacterSprite(Sprite sprite)
    {
        characterImages[2].sprite = sprite;
    }

    

    /// <summary>
    /// First-time setup that must run before SetPlayer, SetCharacterSprite or any Update, because
    /// it caches the images, the rest positions and the arrow's closed height.
    /// </summary>
    public void Init(int playerId)
    {
        player = PlayerHandler.Get().GetPlayer(playerId);
        player.HasAbilitySelectOpenend = false;

        RectTransform[] list = this.abilityCirclesParent.Circles;

        abilityListOriginalPositions = new Vector2[list.Length];
        // Collapsed spot shared by every circle, straight up by the parent's total offset; a t of
        // 0 in UpdateAnimation places them here.
        Vector2 offset = Vector2.up * abilityCirclesParent.TotalYOffset();

        characterImages = this.character.GetComponentsInChildren<UnityEngine.UI.Image>(true);
        this.characterImages[2].material = player.Color;

        for (int i = 0; i < this.characterImages.Length; i++)
        {
            this.characterImages[i].color = new Color(this.characterImages[i].color.r, this.characterImages[i].color.g, this.characterImages[i].color.b, this.inactiveAlpha);
        }

        YArrowOriginalHeight = arrow.anchoredPosition.y;

        // Rest positions are saved before each circle is moved, or the collapsed offset would be
        // recorded as the rest spot.
        for (int i = 0; i < list.Length; i++)
        {
            abilityListOriginalPositions[i] = list[i].anchoredPosition;
            list[i].anchoredPosition = offset;
        }

        this.abilityCirclesParent.SetPlayer(player.Id);
        //$make it so you can flash them!
        Material materialInstance = UnityEngine.Object.Instantiate(this.abilityCirclesParent.CircleImages[0].material);
        for (int i = 0; i < this.abilityCirclesParent.CircleImages.Length; i++)
        {
            this.abilityCirclesParent.CircleImages[i].material = materialInstance;
        }
        for (int i = 0; i < this.abilityCirclesParent.ArrowImages.Length; i++)
        {
            this.abilityCirclesParent.ArrowImages[i].material = materialInstance;
        }

        abilityCirclesParent.ArrowL.anchoredPosition = new Vector2(abilityCirclesParent.ArrowL.anchoredPosition.x, abilityCirclesParent.TotalYOffset());
        abilityCirclesParent.ArrowR.anchoredPosition = new Vector2(abilityCirclesParent.ArrowL.anchoredPosition.x, abilityCirclesParent.TotalYOffset());

        abilityCirclesParent.gameObject.SetActive(false);
        busyDotsParent.gameObject.SetActive(false);

        if (GameLobby.isOnlineGame && !player.IsLocalPlayer)
        {
            arrow.gameObject.SetActive(false);
        }
        else
        {
            arrow.gameObject.SetActive(true);
        }


    }


    /// <summary>
    /// Starts closed, with the pulse timer far past ScaleAnimation's end so nothing flashes on the
    /// first frame.
    /// </summary>
    private void Start()
    {
        this.abilityCirclesParent.enabled = false;
        this.isOpen = false;
        this.timeSinceOpenOrClose = 0;
        this.timeSinceAbilitySelect = 100000;
        this.openCloseMenuNextFrame = false;
    }





    /// <summary>
    /// Seconds since the last OnEnable; Update ignores input until this exceeds
    /// DelayBeforeInputIsTaken.
    /// </summary>
    float timeSinceEnabled;
    [SerializeField] float DelayBeforeInputIsTaken = 5;

    /// <summary>
    /// A click on the arrow counts only for keyboard-and-mouse players; the toggle runs at the top
    /// of the next Update.
    /// </summary>
    public void ClickArrow(){if (this.player.UsesKeyboardAndMouse){this.openCloseMenuNextFrame = true;}}
    /// <summary>
    /// Toggles the panel, then broadcasts the new state.
    /// </summary>
    private void openCloseMenu()
    {
        if (isOpen)
        {
            // On close, if the open timer has passed the curve's second-to-last key it jumps to
            // the last key, so the close plays from the fully open pose; earlier it reverses from
            // where it is. With keys at 0, 0.4 and 0.5, a timer of 0.45 becomes 0.5 while 0.3
            // stays.
            var keys = OpenAnimation01.keys;
            float max = keys[keys.Length - 1].time;
            float min = keys[keys.Length - 2].time;

            isOpen = false;
            // Restarts the ScaleAnimation pulse and flash from time 0.
            this.timeSinceAbilitySelect = 0;

            if (this.timeSinceOpenOrClose >= min)
                this.timeSinceOpenOrClose = max;

            AudioManager.Get().Play("selectAbilities");
            // Disabling the circles component also turns on the arrow flapping in UpdateAnimation.
            this.abilityCirclesParent.enabled = false;
        }
        else
        {
            // ClickedUp stays set for gamepad players until the stick drops back, so a stick still
            // held up cannot reopen the panel right after it closes; keyboard players clear it
            // every Update.
            ClickedUp = true;
            for (int i = 0; i < this.characterImages.Length; i++)
            {
                //$increase their appearance
                this.characterImages[i].color = new Color(this.characterImages[i].color.r, this.characterImages[i].color.g, this.characterImages[i].color.b, 1);
            }
            

            abilityCirclesParent.gameObject.SetActive(true);

            // UpdateAnimation recomputes the arrow's y from YArrowOriginalHeight every frame and
            // lerps toward this same raised height.
            arrow.anchoredPosition += Vector2.up * (this.YArrowOffset + (Settings.Get().NumberOfAbilities * this.YArrowOffsetPerCircle));

            isOpen = true;
            player.HasAbilitySelectOpenend = true;
            abilityCirclesParent.enabled = true;
        }

        this.UpdateReadyAndAbilityChoices();
    }

    /// <summary>
    /// Online and local only. A closed panel sends each of the first three abilities as its index
    /// in AbilityIcons, with 0 for empty slots, so two abilities at icons 4 and 7 send (4, 7, 0);
    /// an open panel reports not ready.
    /// </summary>
    private void UpdateReadyAndAbilityChoices(){
        if (GameLobby.isOnlineGame)
        {
            if (player != null && player.IsLocalPlayer)
            {
                if (!this.isOpen){
                    var choices = new List<int>();

                    var count = 0;

                    if (player.Abilities.Count > 0) {
                        count = abilityCirclesParent.AbilityIcons.IndexOf(player.Abilities[0].name);
                        choices.Add(count);
                    }
                    else
                    {
                        choices.Add(0);
                    }

                    if (player.Abilities.Count > 1) {
                        count = abilityCirclesParent.AbilityIcons.IndexOf(player.Abilities[1].name);
                        choices.Add(count);
                    }
                    else
                    {
                        choices.Add(0);
                    }

                    if (player.Abilities.Count > 2) {
                        count = abilityCirclesParent.AbilityIcons.IndexOf(player.Abilities[2].name);
                        choices.Add(count);
                    }
                    else
                    {
                        choices.Add(0);
                    }

                    SteamManager.instance.BroadcastAbilityChoiceUpdate(choices[0], choices[1], choices[2]);
                }else{
                    SteamManager.instance.BroadcastNoLongerReady();
                }
            }
        }
    }

    private void Update()
    {
        // Score text is parsed and rewritten only when GamesWon differs, so the text must already
        // hold an integer, as SetPlayer writes it.
        if (int.Parse(this.ScoreText.text) != player.GamesWon){
            ScoreText.text = player.GamesWon.ToString();
        }

        //If this is an enemy
        if (!player.IsLocalPlayer && GameLobby.isOnlineGame){
            // Busy dots show while the matching lobby entry is not ready and hide once it is;
            // their state changes only on a mismatch.
            var players = SteamManager.instance.connectedPlayers;
            for(int i = 0; i < players.Count; i++){
                if (players[i].id == player.steamId){
                    if (players[i].lobby_isReady && busyDotsParent.gameObject.activeSelf){busyDotsParent.gameObject.SetActive(false);}
                    else if (!players[i].lobby_isReady && !busyDotsParent.gameObject.activeSelf){busyDotsParent.gameObject.SetActive(true);}
                }
            }

            for (int i = 0; i < this.dots.Length; i++)
            {
                // Each dot samples the curve shifted by i times animationDuration, which gives the
                // wave its phase; unscaledTime keeps it moving when timeScale is 0.
                float y = this.busyDotsAnimation.Evaluate(Time.unscaledTime + i * this.animationDuration) * this.height;
                this.dots[i].anchoredPosition = new Vector2(this.dots[i].anchoredPosition.x, originalDotHeights[i] + y);
            }
            // Remote panels skip input and the open and close animation entirely.
            return;
        }

        // Toggles queued by input or ClickArrow run here, one frame after they were requested.
        if (openCloseMenuNextFrame)
            this.openCloseMenu();
        openCloseMenuNextFrame = false;

        //For control, can move up or down with the joystick or arrows, can press enter to close it and pick the abilities
        bool clickF =  false;
        bool clickR =  false;
        bool clickL =  false;
        bool goBack = false;
        bool confirm = false;
        bool open = false; bool close = false;

        if (player.UsesKeyboardAndMouse)
        {
            var keyboard = Keyboard.current;

            confirm = keyboard.enterKey.wasPressedThisFrame || keyboard.spaceKey.wasPressedThisFrame;
            goBack = keyboard.escapeKey.wasPressedThisFrame;
            open = keyboard.upArrowKey.wasPressedThisFrame || keyboard.wKey.wasPressedThisFrame;
            close = keyboard.downArrowKey.wasPressedThisFrame || keyboard.sKey.wasPressedThisFrame; //You can press this to go back down

            // Keyboard players never keep the latch, and their Up key reacts only to a fresh
            // press.
            ClickedUp = false;
        }
        else
        {
            // inputDevice is cast straight to Gamepad; an unusable pad gives no input this frame.
            var g = ((Gamepad)player.inputDevice); 
            if (InputSystemExtensions.IsUsable_(g))
            {
                confirm = g.startButton.wasPressedThisFrame;
                clickF = g.buttonSouth.wasPressedThisFrame;
                clickR = g.buttonEast.wasPressedThisFrame;
                goBack = g.selectButton.wasPressedThisFrame;

                Vector2 joystick = g.leftStick.ReadValue();

                Vector2 direction = g.leftStick.ReadValue();
                Vector2 arrows = g.dpad.ReadValue();

                open = false;
                // Stick or d-pad pushed up past the deadzone, after sensitivity scaling, asks to
                // open.
                open = open || (direction.y * arrowUpSensitivity > Constants.DEADZONE);
                open = open || (joystick.y * arrowUpSensitivity > Constants.DEADZONE);
                open = open || (arrows.y * arrowUpSensitivity > Constants.DEADZONE);
                
                close = false;
                // close is true whenever the unscaled stick y is below the deadzone, resting
                // included; its job is to clear ClickedUp once the stick is released.
                close = close || (direction.y < Constants.DEADZONE);
            }else{
                confirm = false;
                clickF = false;
                clickR = false;
                goBack = false;
                open = false;
                close = false;
            }
        }
        
        //prevent button holding from inadvertinely closing
        if (this.timeSinceEnabled > this.DelayBeforeInputIsTaken)
        {
            // Branches are exclusive and checked in order: open when closed and not latched, else
            // release the latch, else close on any confirm, pick or back press while open.
            if (!isOpen && open && !ClickedUp)
            {
                this.openCloseMenuNextFrame = true;
            }
            else if (this.ClickedUp && close)
            {
                ClickedUp = false;
            }
            else if (isOpen && (confirm || clickF || clickR || goBack))
            {
                this.openCloseMenuNextFrame = true;
            }
        }

        UpdateAnimation();

        // The pulse timer grows without limit; only its position against ScaleAnimation's keys
        // matters.
        timeSinceAbilitySelect += Time.deltaTime;
        this.timeSinceEnabled += Time.deltaTime;
    }

    /// <summary>
    /// Latch set when the panel opens; Update clears it.
    /// </summary>
    bool ClickedUp = false;
    bool isOpen = false;
    /// <summary>
    /// Runs from 0 when closed to OpenAnimation01's last key time when open.
    /// </summary>
    float timeSinceOpenOrClose = 0;
    float timeSinceAbilitySelect = 0;

    /// <summary>
    /// Deferred toggle request, consumed at the top of Update.
    /// </summary>
    bool openCloseMenuNextFrame = false;

    /// <summary>
    /// Applies both timers to the arrow, circles and side arrows, then steps the open timer.
    /// </summary>
    private void UpdateAnimation()
    {
        var keys = OpenAnimation01.keys;
        float max = keys[keys.Length - 1].time;
        float t = OpenAnimation01.Evaluate(timeSinceOpenOrClose);
        float noAbilityYPos = YArrowOriginalHeight + (this.YArrowOffset + (Settings.Get().NumberOfAbilities * this.YArrowOffsetPerCircle));
        // A t of 0 puts the arrow at its closed height and 1 at the raised height; curve values
        // above 1 overshoot past it.
        arrow.anchoredPosition = new Vector2(arrow.anchoredPosition.x, YArrowOriginalHeight * (1 - t) + (noAbilityYPos) * t); 

        Vector2 offset = Vector2.up * abilityCirclesParent.TotalYOffset();

        for (int i = 0; i < abilityCirclesParent.Circles.Length; i++)
        {
            float delay = 0;
            // delay is 0, so every circle shares the arrow's t.
            t = OpenAnimation01.Evaluate(timeSinceOpenOrClose - delay); 
            abilityCirclesParent.Circles[i].anchoredPosition = (1 - t) * offset + t * abilityListOriginalPositions[i];
        }

        //Sync arrows
        abilityCirclesParent.SyncArrowPositionToCurrentYPos();

        // Stepped after posing, so the pose shown lags the timer by one frame; the timer is
        // clamped between 0 and the last key.
        if (isOpen)
            timeSinceOpenOrClose = Mathf.Min(max, timeSinceOpenOrClose + Time.deltaTime);
        else
            timeSinceOpenOrClose = Mathf.Max(0, timeSinceOpenOrClose - Time.deltaTime);

        float scale = ScaleAnimation.Evaluate(timeSinceAbilitySelect);
        for (int i = 0; i < abilityCirclesParent.Circles.Length; i++)
        {
            abilityCirclesParent.Circles[i].localScale = Vector3.one * scale;
        }
        // Flash strength is whatever scale exceeds 1: a scale of 1.3 gives 0.3, and a scale at or
        // below 1 gives 0; one write reaches all images through the shared material.
        abilityCirclesParent.CircleImages[0].material.SetFloat("_FlashBlend", Mathf.Clamp01(scale - 1));

        //Flap the arrows
        if (abilityCirclesParent.enabled == false){
            // While closed, the side arrows are resynced and then pushed out along ArrowMovementX
            // at three times the pulse time, 1.5 units per curve unit. The main arrow bobs at
            // twice that time, and its y is recomputed at the top of the next call.
            abilityCirclesParent.SyncArrowPositionToCurrentYPos();
            abilityCirclesParent.ArrowR.anchoredPosition += Vector2.right * abilityCirclesParent.ArrowMovementX.Evaluate(timeSinceAbilitySelect * 3) * 1.5f;
            abilityCirclesParent.ArrowL.anchoredPosition += Vector2.left * abilityCirclesParent.ArrowMovementX.Evaluate(timeSinceAbilitySelect * 3) * 1.5f;
            
            arrow.anchoredPosition += Vector2.up * abilityCirclesParent.ArrowMovementX.Evaluate(timeSinceAbilitySelect * 2);
        }

        // HasAbilitySelectOpenend stays true after closing until the pulse passes ScaleAnimation's
        // last key.
        if (this.isOpen == false && this.timeSinceAbilitySelect > this.ScaleAnimation.keys[this.ScaleAnimation.keys.Length - 1].time){
            this.player.HasAbilitySelectOpenend = false;
        }
    }

    public void OnEnable()
    {
        // Every enable restarts the input delay.
        timeSinceEnabled = 0;

        if (GameLobby.isOnlineGame){
            // On re-enable in online games, an open panel is closed, which also broadcasts the
            // current choices; otherwise a pending toggle is dropped and the current ready state
            // is sent again.
            if (isOpen){
                this.openCloseMenu();
                isOpen = false;
                openCloseMenuNextFrame = false;
            }else{
                openCloseMenuNextFrame = false;
                // player stays null until Init or SetPlayer runs, and UpdateReadyAndAbilityChoices
                // checks for that, since Unity can call OnEnable first.
                this.UpdateReadyAndAbilityChoices();
            }
        }

    }

    public int GetPlayerId(){
        return this.player.Id;
    }
}
