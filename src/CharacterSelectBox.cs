/*
 * Runs one player's slot on the local character select screen as a state machine held in
 * menuState: join, select and ready, plus an abilityGrid sub-state and a trueReady state that this
 * class only steps back from. Static arrays and a flag, shared by every box, record which slots
 * are occupied, which device belongs to each slot and whether keyboard and mouse are taken. Each
 * LateUpdate first rebuilds playerInit from the rows in selectables, then reads keyboard or
 * gamepad input to move between rows, open or close the ability grid, step back a state or ask
 * CharacterSelectHandler to start. The ability count from Settings decides which of the three
 * ability rows are shown and where they sit.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class CharacterSelectBox : MonoBehaviour
{
    /// <summary>
    /// Shared by every box; a box releases it only when it returns to join while using keyboard and
    /// mouse, and CharacterSelectHandler lets Escape or Backspace leave the scene only while it is
    /// false.
    /// </summary>
    public static bool keyboardMouseIsOccupied = false;
    /// <summary>
    /// One flag per slot, indexed by RectangleIndex: set when a box enters select or restores a
    /// player, cleared on return to join. There are five entries, so RectangleIndex must stay in
    /// 0..4.
    /// </summary>
    public static bool[] occupiedRectangles = new bool[5];
    /// <summary>
    /// Gamepad device id per slot, reset to 0 when the slot returns to join; CharacterSelectHandler
    /// ignores back presses from gamepads whose id appears here.
    /// </summary>
    public static int[] deviceIds = new int[5];

    public PlayerInit playerInit;

    /// <summary>
    /// Rows of the vertical menu, top to bottom. Each row receives its list index minus two as its
    /// own index, so row 2 gets 0. Rows 2, 3 and 4 are cast to SelectAbility, and rows 0 and 6 park
    /// the arrows when selected.
    /// </summary>
    public List<SelectableMonoBehaviour> selectables;

    /// <summary>
    /// Indexed like selectables; only the x component is read, as each arrow's horizontal distance
    /// from the centre for that row.
    /// </summary>
    public List<Vector2> arrow_Separation_YPos;

    /// <summary>
    /// Indexed like selectables; the selected row's image is hidden and shown again when another
    /// row is selected. Entries may be null.
    /// </summary>
    public List<Image> imagesToDisable;

    public RectTransform arrows;
    public RectTransform arrowL;
    public RectTransform arrowR;
    public RectTransform joinColor;
    public RectTransform joinBorder;
    public RectTransform selectColor;
    public RectTransform selectBorder;
    public RectTransform readyColor;
    public RectTransform readyBorder;

    public TextMeshProUGUI readyPlayerNameText;

    /// <summary>
    /// Index into selectables of the current row; it is 0 until SetSelected changes it.
    /// </summary>
    private int selectedIndex;

    public CharSelectMenu menuState = CharSelectMenu.join;

    public bool UseskeyboardMouse;

    public int RectangleIndex;

    [HideInInspector]
    public Gamepad currentGamePad;
    public AnimateInOutUI animateJoin;
    public AnimateInOutUI animateSelect;
    public AnimateInOutUI animateReady;

    /// <summary>
    /// Y positions of rows 2, 3 and 4 as laid out in the scene, captured in Awake and restored when
    /// three abilities are used.
    /// </summary>
    private float[] originalAbilitySelectPos;
    /// <summary>
    /// Y positions for rows 2 and 3 when two abilities are used.
    /// </summary>
    public float[] AbilitySelectYPos2;
    /// <summary>
    /// Y position for row 2 when only one ability is used.
    /// </summary>
    public float AbilitySelectYPos1;
    public AnimateInOutUI[] animateSelectables;
    public AnimateInOutUI[] animateReadyBox;

    public Image rebindImageControllerImage;
    public Sprite controllerSprite;
    public Sprite keyboardMouseSprite;

    /// <summary>
    /// Ability row indices: row 2 (ab3Index) is always shown, row 3 is hidden with one ability, and
    /// row 4 is hidden with fewer than three.
    /// </summary>
    const int ab1Index = 0 + 4;
    const int ab2Index = 0 + 3;
    const int ab3Index = 0 + 2;

    /// <summary>
    /// Ability count last applied; Update compares Settings against it to detect a change.
    /// </summary>
    private int currentNumberOfAbilites;

    public AbilityGrid abilityGrid;

    /// <summary>
    /// Toggling the component also stops its Update and LateUpdate, so no input is read while
    /// disabled. Row 0 stays active, while every row from 1 on is shown or hidden.
    /// </summary>
    public void SetInputsEnabled(bool enabled){
        this.enabled = enabled;
       
        selectables[1].text.enabled = enabled;

        for (int i = 1; i < selectables.Count; i++)
        {
            selectables[i].gameObject.SetActive(enabled);
        }
        
    }

    void AdaptToNrOfAbilites(bool animate=false){
        // Without a Settings instance, three abilities are assumed.
        int nrOfAbilities = Settings.Get() == null? 3 : Settings.Get().NumberOfAbilities;
        currentNumberOfAbilites = nrOfAbilities;

        
        
        

        // The four checks leave each ability row either skipped, disabled and hidden, or the
        // reverse. Example with 2: row 4 is skipped and hidden, row 3 is enabled and shown, and
        // then rows 2 and 3 move to AbilitySelectYPos2[0] and [1].
        if (nrOfAbilities == 1)
        {
            selectables[ab2Index].Skip = true;
            ((SelectAbility)selectables[ab2Index]).DisableAbility();
            selectables[ab2Index].gameObject.SetActive(false);
        }
        if (nrOfAbilities <= 2)
        {
            selectables[ab1Index].Skip = true;
            ((SelectAbility)selectables[ab1Index]).DisableAbility();
            selectables[ab1Index].gameObject.SetActive(false);
        }
        if (nrOfAbilities >= 2)
        {
            selectables[ab2Index].Skip = false;
            ((SelectAbility)selectables[ab2Index]).EnableAbility();
            selectables[ab2Index].gameObject.SetActive(true);
        }
        if (nrOfAbilities == 3)
        {
            
            selectables[ab1Index].Skip = false;
            ((SelectAbility)selectables[ab1Index]).EnableAbility();
            selectables[ab1Index].gameObject.SetActive(true);
        }

        // Only the y position of the visible rows changes, and x is kept. A count outside 1 to 3
        // moves nothing.
        switch (nrOfAbilities)
        {
            case 1:
                var rt = selectables[ab3Index].GetComponent<RectTransform>();
                rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, AbilitySelectYPos1);

                break;
            case 2:
                var rt1 = selectables[ab3Index].GetComponent<RectTransform>();
                rt1.anchoredPosition = new Vector2(rt1.anchoredPosition.x, AbilitySelectYPos2[0]);
                var rt2 = selectables[ab2Index].GetComponent<RectTransform>();
                rt2.anchoredPosition = new Vector2(rt2.anchoredPosition.x, AbilitySelectYPos2[1]);

                break;
            case 3:
                var rt3 = selectables[ab3Index].GetComponent<RectTransform>();
                rt3.anchoredPosition = new Vector2(rt3.anchoredPosition.x, originalAbilitySelectPos[0]);
                var rt4 = selectables[ab2Index].GetComponent<RectTransform>();
                rt4.anchoredPosition = new Vector2(rt4.anchoredPosition.x, originalAbilitySelectPos[1]);
                var rt5 = selectables[ab1Index].GetComponent<RectTransform>();
                rt5.anchoredPosition = new Vector2(rt5.anchoredPosition.x, originalAbilitySelectPos[2]);
                break;
        }

        // When animating, every animateSelectables entry except the last is played in.
        if (animate)
        {
            // animate in the abilties
            for (int i = 0; i < animateSelectables.Length-1; i++)
            {
                animateSelectables[i].AnimateIn();
            }

            
        }
        // Re-applies the current row so that a row which just became Skip is left. Movement 0
        // searches backwards, so with row 4 selected and the count dropping to 2, selection lands
        // on row 3.
        Move(0);
    }

    /// <summary>
    /// Captures the scene-authored ability row heights before AdaptToNrOfAbilites moves them; in
    /// the other order, the moved positions would be stored and the three-ability layout could not
    /// be restored.
    /// </summary>
    void Awake()
    {

        originalAbilitySelectPos = new float[3];
        originalAbilitySelectPos[0] = selectables[0 + 2].GetComponent<RectTransform>().anchoredPosition.y;
        originalAbilitySelectPos[1] = selectables[0 + 3].GetComponent<RectTransform>().anchoredPosition.y;
        originalAbilitySelectPos[2] = selectables[0 + 4].GetComponent<RectTransform>().anchoredPosition.y;

        AdaptToNrOfAbilites();
        
        
       
    }

    
    /// <summary>
    /// The ready animations run only when coming from select; from any other state the box just
    /// switches to ready. The current row is deactivated and playerInit is refreshed.
    /// </summary>
    public void OnEnterReady() {
        if (menuState == CharSelectMenu.select) {
            animateSelect.AnimateOut();
            animateReady.AnimateIn();
           

            // READY color and texts
            foreach (var box in animateReadyBox)
            {
                box.AnimateIn();
            }
        }
        menuState = CharSelectMenu.ready;
        Deselect();
        UpdatePlayerInit();

       
    }

    /// <summary>
    /// Restores this box for an existing player. The input mode and the join panel's choice come
    /// from the player, the slot is marked occupied, and the select menu animates in with row 1
    /// selected. Each row then loads its part of the player's choices using its index minus two.
    /// </summary>
    internal void SetToPlayerChoices(Player player)
    {
        UseskeyboardMouse = player.UsesKeyboardAndMouse;

        joinColor.GetComponent<CharSelectClickToJoin>().LoadPlayerChoice(player);

        // set slot occupied
        occupiedRectangles[RectangleIndex] = true;

        // animate in
        foreach (var selectable in animateSelectables)
        {
            selectable.AnimateIn();
        }

       

        // select menu

        animateSelect.AnimateIn();
        animateJoin.AnimateOut();

        menuState = CharSelectMenu.select;


        SetSelected(1);

        UpdatePlayerInit();

        for (int i = 0; i < selectables.Count; i++)
        {
            selectables[i].SetToPlayerChoices(player, i-2);
        }


    }

    /// <summary>
    /// In join, the struct is reset to its default value. Otherwise the input mode and gamepad are
    /// copied, and each row writes its own part by reference; a row whose subclass does not
    /// override UpdatePlayerInit leaves it unchanged.
    /// </summary>
    public void UpdatePlayerInit() {
        if (menuState == CharSelectMenu.join)
        {
            playerInit = default;
            return;
        }


        playerInit.usesKeyboardMouse = UseskeyboardMouse;
        playerInit.inputDevice = currentGamePad;
        for (int i = 0; i < selectables.Count; i++)
        {
            selectables[i].UpdatePlayerInit(ref playerInit, i-2);
        }
    }

    /// <summary>
    /// Releases the keyboard claim only if this box held it, then frees the slot's device id and
    /// occupied flag. Reverse animations and the decline sound play only when leaving select, but
    /// the state becomes join in every case.
    /// </summary>
    public void OnEnterJoin()
    {
        if (UseskeyboardMouse)
        {
            keyboardMouseIsOccupied = false;
        }
        UseskeyboardMouse = false;
        deviceIds[RectangleIndex] = 0;
        occupiedRectangles[RectangleIndex] = false;

        if (menuState == CharSelectMenu.select)
        {
            animateSelect.AnimateIn_reverse();
            animateJoin.AnimateOut_reverse();
            AudioManager.Get().Play("decline");
        }
        
        menuState = CharSelectMenu.join;
        Deselect();
        UpdatePlayerInit();
    }
    /// <summary>
    /// From join, all ability rows and the select panel animate in. From ready or trueReady, the
    /// ready transition plays backwards without the last animateSelectables entry, with the decline
    /// sound. Either way row 1 becomes selected and the rebind icon matches the input mode.
    /// </summary>
    public void OnEnterSelect() {
        occupiedRectangles[RectangleIndex] = true;

        if (UseskeyboardMouse)
        {
            rebindImageControllerImage.sprite = keyboardMouseSprite;
        }
        else {
            rebindImageControllerImage.sprite = controllerSprite;
        }



        if (menuState == CharSelectMenu.join)
        {
            // animate in the abilties

            foreach (var selectable in animateSelectables)
            {
                selectable.AnimateIn();
            }
            animateSelect.AnimateIn();
            animateJoin.AnimateOut();

            
        }
        else {

            // animate in the abilties
            for (int i = 0; i < animateSelectables.Length-1; i++)
            {
                animateSelectables[i].AnimateIn();
            }


            animateSelect.AnimateOut_reverse();
            animateReady.AnimateIn_reverse();

            AudioManager.Get().Play("decline");

        }

        menuState = CharSelectMenu.select;
        SetSelected(1);
        UpdatePlayerInit();
    }

    /// <summary>
    /// Mouse clicks act only for a keyboard-and-mouse box in select, and forward to the current
    /// row's Move.
    /// </summary>
    public void ClickLeft()
    {
        if (menuState == CharSelectMenu.select && UseskeyboardMouse)
        {
            selectables[selectedIndex].Move(false);
        }
    }
    public void ClickRight()
    {
        if (menuState == CharSelectMenu.select && UseskeyboardMouse)
        {
            selectables[selectedIndex].Move(true);
        }
    }


    /// <summary>
    /// Hover selects a row only for a keyboard-and-mouse box in select, so the pointer never moves
    /// a gamepad box's selection.
    /// </summary>
    public void SetSelectedHover(int index)
    {
        
        if (menuState == CharSelectMenu.select && UseskeyboardMouse)
        {
            SetSelected(index);
        }

    }

    /// <summary>
    /// Selecting a Skip row does nothing. Otherwise the old row is deactivated and its image shown
    /// again, the new row is activated, given Select(-1) and its image hidden, and the arrows move
    /// to its height with its spacing. Rows 0 and 6 park the arrows at y = -1024. The index must be
    /// valid for selectables, imagesToDisable and arrow_Separation_YPos.
    /// </summary>
    public void SetSelected(int index) {

        if (selectables[index].Skip)return;
        

        selectables[selectedIndex]?.DeActivate();

        selectables[index]?.Activate();
        selectables[index].Select(-1);

        if (imagesToDisable[selectedIndex] != null)
        {
            imagesToDisable[selectedIndex].enabled = true;
        }
        if (imagesToDisable[index] != null)
        {
            imagesToDisable[index].enabled = false;
        }

        selectedIndex = index;

        // Move Selection box
        float y = selectables[index].GetComponent<RectTransform>().anchoredPosition.y;
        if (index == 0 || index == 6) {  // no join or ready
            y = -1024;
        }

        arrows.anchoredPosition = new Vector2(0, y);
        arrowL.anchoredPosition = new Vector2(-arrow_Separation_YPos[index].x, 0);
        arrowR.anchoredPosition = new Vector2(arrow_Separation_YPos[index].x, 0);
        
    }


    public void Deselect() {
        selectables[selectedIndex]?.DeActivate();
    }


    /// <summary>
    /// Steps with wrap-around, then keeps stepping the same way past Skip rows; movement 0 searches
    /// backwards. With 7 rows and row 0 selected, Move(-1) gives (0 - 1 + 7) % 7 = 6.
    /// </summary>
    void Move(int movement)
    {
        int currentindex = (selectedIndex + movement + selectables.Count) % selectables.Count;

        if (movement > 0)
        {
            while (selectables[currentindex].Skip)
            {
                currentindex = (currentindex + 1 + selectables.Count ) % selectables.Count;
            }
        }
        else {

            while (selectables[currentindex].Skip)
            {

                currentindex = (currentindex - 1 + selectables.Count) % selectables.Count;
            }
        }


        SetSelected(currentindex);

    }

    // Update is called once per frame
    void Update()
    {
        // update ability nr
        int currentAbilityNumbers = Settings.Get() == null? 3 : Settings.Get().NumberOfAbilities;

        // Settings is polled every frame, so changing the ability count while this screen is open
        // re-lays out the rows with animation.
        if (currentAbilityNumbers != currentNumberOfAbilites)
        {

            AdaptToNrOfAbilites(true);
        }
    }

    /// <summary>
    /// playerInit is rebuilt every frame, whatever the input. Input is read only once the box has
    /// keyboard and mouse or a gamepad. In select, up, down and confirm exclude each other within a
    /// frame. Confirm opens the ability grid on an ability row, and otherwise moves down except on
    /// row 0.
    /// </summary>
    private void LateUpdate()
    {
        var kb = Keyboard.current;


        // update input
        UpdatePlayerInit();

        if (UseskeyboardMouse || currentGamePad != null)
        {
            if (menuState == CharSelectMenu.select)
            {
                if ((UseskeyboardMouse && (kb.wKey.wasPressedThisFrame || kb.upArrowKey.wasPressedThisFrame)) ||
                        (currentGamePad != null && (currentGamePad.leftStick.up.wasPressedThisFrame || currentGamePad.dpad.up.wasPressedThisFrame)))
                {
                    Move(-1);


                }
                else if ((UseskeyboardMouse && (kb.sKey.wasPressedThisFrame || kb.downArrowKey.wasPressedThisFrame)) ||
                (currentGamePad != null && (currentGamePad.leftStick.down.wasPressedThisFrame || currentGamePad.dpad.down.wasPressedThisFrame)))
                {
                    Move(1);
                }
                else if ((UseskeyboardMouse && kb.enterKey.wasPressedThisFrame) ||
                  (currentGamePad != null && currentGamePad.aButton.wasPressedThisFrame))
                {
                    if (selectedIndex == ab1Index || selectedIndex == ab2Index || selectedIndex == ab3Index)
                    {
                        //press ability
                        var ab1 = (SelectAbility)selectables[selectedIndex];
                        ab1.PlayScaleAnimation();
                        abilityGrid.Init(UseskeyboardMouse, currentGamePad, ab1.SelectedIndex);
                        menuState = CharSelectMenu.abilityGrid;
                        // Returning keeps this confirm press from reaching the ability-grid check
                        // below, which would close the grid in the frame it opened. It also skips
                        // the back and start checks.
                        return;
                    }
                    else if (selectedIndex != 0)
                    {
                        Move(1);
                    }


                }
            }

            // goback menu
            if ((UseskeyboardMouse && (kb.escapeKey.wasPressedThisFrame || kb.backspaceKey.wasPressedThisFrame)) ||
                (currentGamePad != null && (currentGamePad.bButton.wasPressedThisFrame || currentGamePad.selectButton.wasPressedThisFrame)))
            {
                // Back steps one state back: select goes to join, ready goes to select, trueReady
                // cancels the online ready first, and abilityGrid closes the grid. Returning skips
                // the start checks for this frame.
                switch (menuState)
                {
                    case CharSelectMenu.select:
                        OnEnterJoin();
                        break;
                    case CharSelectMenu.ready:
                        OnEnterSelect();
                        break;
                    case CharSelectMenu.trueReady:
                        CharacterSelectHandler_online.CancelLocalReady();
                        OnEnterSelect();
                        break;
                    case CharSelectMenu.abilityGrid:
                        menuState = CharSelectMenu.select;
                        abilityGrid.DeInit();
                        AudioManager.Get().Play("decline");
                        break;
                }
                return;
            }



            // startgame (if ready)
            if (menuState == CharSelectMenu.ready && CharacterSelectHandler.startButtonAvailable)
            {
                // A start press counts only while CharacterSelectHandler shows the start button;
                // TryStartGame then applies the handler's own gate.
                if ((UseskeyboardMouse && kb.enterKey.wasPressedThisFrame) || (currentGamePad != null && (currentGamePad.aButton.wasPressedThisFrame || currentGamePad.startButton.wasPressedThisFrame)))
                {
                    CharacterSelectHandler.TryStartGame();

                }
            }
            else if (menuState == CharSelectMenu.trueReady && CharacterSelectHandler_online.startButtonAvailable)
            {
                if ((UseskeyboardMouse && kb.enterKey.wasPressedThisFrame) || (currentGamePad != null && (currentGamePad.aButton.wasPressedThisFrame || currentGamePad.startButton.wasPressedThisFrame)))
                {
                    CharacterSelectHandler_online.TryStartGame(true);
                }
            }
            // ability close
            else if (menuState == CharSelectMenu.abilityGrid)
            {
                if ((UseskeyboardMouse && kb.enterKey.wasPressedThisFrame) || (currentGamePad != null && (currentGamePad.startButton.wasPressedThisFrame || currentGamePad.aButton.wasPressedThisFrame)))
                {
                    // The grid's icon index is passed one higher. Example: with four demo sprites
                    // and no DLC, SelectedIcon 3 gives 4, which CloseAbilityGrid refuses.
                    CloseAbilityGrid(abilityGrid.SelectedIcon+1); 

                }
            }


        }
    }

    /// <summary>
    /// Without the DLC, a choice at or past the demo icon count is refused, and the box stays in
    /// abilityGrid with the grid open. Otherwise the choice goes to the current row, which must be
    /// a SelectAbility for the cast, and the box returns to select.
    /// </summary>
    public void CloseAbilityGrid(int abilityChoice) {

        // check ability is allowed in menus
        if (!SteamManager.instance.dlc.HasDLC() && abilityChoice >= abilityGrid.abilityIcons_demo.sprites.Count)
        {
            return;
        }
        

        // can use abilities

        selectables[selectedIndex].Select(abilityChoice);
        ((SelectAbility)selectables[selectedIndex]).PlayDelayedScaleAnimation(0.1f);
        abilityGrid.DeInit();
        menuState = CharSelectMenu.select;

        AudioManager.Get().Play("accept");
    }
    /// <summary>
    /// Mouse path into the grid; gamepad boxes are ignored here.
    /// </summary>
    public void ClickEnterAbilityGrid()
    {
        if (UseskeyboardMouse)
        {
            EnterAbilityGrid();
        }
    }
    /// <summary>
    /// Opens the grid from select on the current row, preselecting that row's ability; the row must
    /// be a SelectAbility or the cast throws. In any other state nothing happens.
    /// </summary>
    public void EnterAbilityGrid()
    {
        
        if (menuState == CharSelectMenu.select)
        {
            var ab1 = (SelectAbility)selectables[selectedIndex];

            ab1.PlayScaleAnimation();
            abilityGrid.Init(UseskeyboardMouse, currentGamePad, ab1.SelectedIndex);
            menuState = CharSelectMenu.abilityGrid;
            return;
        }
    }
}
