/*
 * Shows a grid of ability icons and turns keyboard or gamepad input into a highlighted choice.
 * Awake builds one AbilityGridEntry for each sprite of abilityIcons after the first, then sizes
 * and places them. Without the DLC, Awake locks the cells that lie past the demo list. Init opens
 * the grid at a sprite-list index, Update then moves the x/y cursor each frame, rescales the cells
 * and refreshes the label, and CloseGrid hands the chosen sprite-list index back to the
 * CharacterSelectBox. Grid index i pairs with sprite index i + 1 throughout.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;


public class AbilityGrid : MonoBehaviour
{

    public AbilityGridEntry entryPrefab;
    public NamedSpriteList abilityIcons;
    public NamedSpriteList abilityIcons_demo;
    NamedSpriteList selectedList;

    public int columns = 4;

    /// <summary>
    /// Multipliers on the scale that makes a cell exactly entrySize wide and high; selectedScale
    /// applies only to the highlighted cell.
    /// </summary>
    public float nonSelectedScale = 1.0f;
    public float selectedScale = 1.3f;
    RectTransform recTrans;
    AbilityGridEntry[] grid;
    [HideInInspector]
    public AnimateInOutUI animateUI;


    bool usesKeyboardAndMouse;
    Gamepad gamepad;

    /// <summary>
    /// startSelection is a sprite-list index, so 1 selects grid cell 0; the label and CloseGrid use
    /// the same +1 offset.
    /// </summary>
    public void Init(bool usesKeyboardAndMouse, Gamepad gamepad, int startSelection)
    {
        // Enabling the component lets Update run; Awake left it disabled.
        this.enabled = true;
        this.usesKeyboardAndMouse = usesKeyboardAndMouse;
        this.gamepad = gamepad;
        // Hidden here and re-evaluated by the next Update.
        notAvailableInDemo.enabled = false;
        animateUI.AnimateIn();
        SelectedIcon = startSelection - 1;
        text.text = LocalizedText.localizationTable.GetText(abilityIcons.sprites[SelectedIcon + 1].name.ToLower(), Settings.Get().Language);
        AudioManager.Get().Play("accept");
        // As the last sibling, the border is drawn above the cells that Awake instantiated as
        // children.
        borderImage.transform.SetAsLastSibling();
    }
    public void CloseGrid()
    {
        csb.CloseAbilityGrid(SelectedIcon + 1);
    }
    public RectTransform selectionCircle;
    public CharacterSelectBox csb;

    public TMPro.TextMeshProUGUI text;
    public Image borderImage;
    public Sprite LockSprite;
    public TMPro.TextMeshProUGUI notAvailableInDemo;
    bool isActive = false;

    int x = 0;
    int y = 0;

    /// <summary>
    /// Row-major index: with 4 columns, x = 2 and y = 1 give 6, and setting 6 gives back y = 1 and
    /// x = 2.
    /// </summary>
    public int SelectedIcon
    {
        get
        {
            return x + y * columns;
        }
        set
        {
            y = value / columns;
            x = value % columns;
        }
    }

    /// <summary>
    /// Cells in a row: full rows give columns and the last row gives the remainder. With 10 icons
    /// and 4 columns, row 1 has 6 left, so 4; row 2 has 2 left and 2 % 5 = 2. The modulo leaves any
    /// value from 0 to columns unchanged.
    /// </summary>
    private int columnsAtRow(int row)
    {
        int iconsLeft = grid.Length - (columns * row);
        if (iconsLeft > columns)
        {
            return columns;
        }
        else
        {
            return (iconsLeft) % (columns + 1);
        }
    }

    int rows;
    /// <summary>
    /// Rows that reach a column: all rows if the short last row extends past it, else one fewer.
    /// With 10 icons and 4 columns, column 1 has 3 rows and column 3 has 2.
    /// </summary>
    private int rowsAtColumn(int column)
    {
        if (columnsAtRow(rows - 1) > column) { return rows; }
        else return rows - 1;
    }


    private void Awake()
    {
        enabled = false;
        recTrans = GetComponent<RectTransform>();
        animateUI = GetComponent<AnimateInOutUI>();

        // Sprite 0 of abilityIcons gets no cell; every other sprite does.
        int icons = abilityIcons.sprites.Count - 1;

        grid = new AbilityGridEntry[icons];

        // For example, 10 icons over 4 columns make 3 rows, and the last row holds 2.
        rows = Mathf.CeilToInt(icons / (float)columns);



        float portionofColumbSides = 0.9f;
        float dif = recTrans.rect.height * portionofColumbSides;

        Vector2 offset = new Vector2(126f, -122f);

        float gridArea = recTrans.rect.width * dif;

        // Side of a square cell chosen so that columns × rows cells fill the width times 90% of
        // the height.
        entrySize = Mathf.Sqrt(gridArea / (columns * rows));

        int index = 0;
        // The outer bound allows one extra row, but the inner condition on index stops placement
        // once every cell exists.
        for (int row = 0; row <= rows; row++)
        {
            for (int column = 0; column < columns && index < grid.Length; index++, column++)
            {
                AbilityGridEntry entry = Instantiate(entryPrefab, transform);

                entry.SetSprite(abilityIcons.sprites[index + 1].sprite);
                // Cells go out from the rect's top-left corner, rightward by column and downward
                // by row, shifted by the fixed offset.
                entry.rectTrans.anchoredPosition = offset + new Vector2(column * entrySize - (recTrans.rect.width / 2), -row * entrySize + (recTrans.rect.height / 2));
                // Dividing by the prefab's own rect size makes the cell display at entrySize
                // before the multiplier.
                entry.rectTrans.localScale = nonSelectedScale * new Vector3(entrySize / entry.rectTrans.rect.width, (entrySize / entry.rectTrans.rect.height), 1.0f);
                grid[index] = entry;
            }
        }

        // With the DLC, every cell is open; without it, cells from the demo list's size minus one
        // onward are locked.
        NamedSpriteList abilities = SteamManager.instance.dlc.HasDLC() ? abilityIcons : abilityIcons_demo;

        for (int i = 0; i < grid.Length; i++)
        {
            // With a demo list of 5 sprites, cells 0 to 3 are open and cells 4 onward are locked.
            bool locked = i >= abilities.sprites.Count - 1;
            grid[i].SetSprite(abilityIcons.sprites[i + 1].sprite);
            grid[i].Init(this, i, locked);
        }
        text.font = LocalizedText.localizationTable.GetFont(Settings.Get().Language, false);
    }

    float entrySize;
    void Update()
    {
        // Row length and column height are taken at the old position, so a move wraps within the
        // row or column the cursor is leaving.
        int currentRowSize = columnsAtRow(y);
        int columnRows = rowsAtColumn(x);
        int xBefore = x;
        int yBefore = y;

        // Keyboard input wins when it is in use, and the gamepad is read only otherwise. Each
        // else-if chain applies at most one move per frame.
        if (usesKeyboardAndMouse)
        {
            Keyboard keyboard = Keyboard.current;
            if (keyboard.dKey.wasPressedThisFrame || keyboard.rightArrowKey.wasPressedThisFrame)
            {
                // Horizontal moves wrap within the row: in a 2-cell last row, moving right from x
                // = 1 goes to 0.
                x = (x + 1) % currentRowSize;
            }
            else if (keyboard.aKey.wasPressedThisFrame || keyboard.leftArrowKey.wasPressedThisFrame)
            {
                x = (x - 1 + currentRowSize) % currentRowSize;
            }
            else if (keyboard.wKey.wasPressedThisFrame || keyboard.upArrowKey.wasPressedThisFrame)
            {
                // Vertical moves wrap within the column's height, so the cursor never lands where
                // the short last row has no cell.
                y = (y - 1 + columnRows) % columnRows;
            }
            else if (keyboard.sKey.wasPressedThisFrame || keyboard.downArrowKey.wasPressedThisFrame)
            {
                y = (y + 1) % columnRows;
            }
        }
        else if (gamepad != null)
        {

            if (gamepad.dpad.right.wasPressedThisFrame || gamepad.leftStick.right.wasPressedThisFrame)
            {
                x = (x + 1) % currentRowSize;
            }
            else if (gamepad.dpad.left.wasPressedThisFrame || gamepad.leftStick.left.wasPressedThisFrame)
            {
                x = (x - 1 + currentRowSize) % currentRowSize;
            }
            else if (gamepad.dpad.up.wasPressedThisFrame || gamepad.leftStick.up.wasPressedThisFrame)
            {
                y = (y - 1 + columnRows) % columnRows;
            }
            else if (gamepad.dpad.down.wasPressedThisFrame || gamepad.leftStick.down.wasPressedThisFrame)
            {
                y = (y + 1) % columnRows;
            }
        }

        if (x != xBefore || y != yBefore)
        {
            AudioManager.Get().Play("navigateMenu");
        }


        text.text = LocalizedText.localizationTable.GetText(abilityIcons.sprites[SelectedIcon + 1].name.ToLower(), Settings.Get().Language);
        // Only cell 0 is compared; when it differs, every cell's border takes the grid border's
        // colour.
        if (grid[0].GetColor() != borderImage.color)
        {
            for (int i = 0; i < grid.Length; i++)
            {
                grid[i].SetColor(borderImage.color);
            }
        }

        // Every cell is reset each frame before the selected one is enlarged, so the previous
        // selection shrinks back.
        for (int i = 0; i < grid.Length; i++)
        {
            grid[i].rectTrans.localScale = nonSelectedScale * new Vector3(entrySize / grid[i].rectTrans.rect.width, (entrySize / grid[i].rectTrans.rect.height), 1.0f);
        }

        grid[SelectedIcon].rectTrans.localScale = (selectedScale) * new Vector3(entrySize / grid[SelectedIcon].rectTrans.rect.width, (entrySize / grid[SelectedIcon].rectTrans.rect.height), 1.0f);
        selectionCircle.anchoredPosition = grid[SelectedIcon].rectTrans.anchoredPosition;

        // Same threshold as the locking in Awake: without the DLC, an index above the demo count
        // minus 2 is a locked cell.
        notAvailableInDemo.enabled = SelectedIcon > abilityIcons_demo.sprites.Count - 2 && !SteamManager.instance.dlc.HasDLC();

    }

    /// <summary>
    /// Stops Update's input handling and plays the out animation; Init reverses both.
    /// </summary>
    public void DeInit()
    {
        this.enabled = false;
        animateUI.AnimateOut();
    }
}
