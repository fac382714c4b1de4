/*
 * One cell of the ability grid, made of an icon, a border whose colour the grid sets, and a lock
 * overlay. The grid instantiates the cell, then Init gives it its index and locked state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AbilityGridEntry : MonoBehaviour
{
    [HideInInspector]
    public RectTransform rectTrans;
    [SerializeField]
    Image iconRenderer;
    [SerializeField]
    Image borderRenderer;
    AbilityGrid abilityGrid;
    int index;
    [SerializeField]
    Image lockRenderer;

    public void Init(AbilityGrid grid, int index, bool isLocked)
    {
        this.index = index;
        abilityGrid = grid;
        lockRenderer.enabled = isLocked;
    }
    /// <summary>
    /// Applied only for keyboard-and-mouse use, so these calls never move the cursor that the
    /// grid's Update drives.
    /// </summary>
    public void Select()
    {
        if (abilityGrid.csb.UseskeyboardMouse)
            abilityGrid.SelectedIcon = index;
    }

    /// <summary>
    /// Setting the index before CloseGrid makes the grid report this cell's sprite index.
    /// </summary>
    public void Click()
    {
        if (abilityGrid.csb.UseskeyboardMouse)
        {
            abilityGrid.SelectedIcon = index;
            abilityGrid.CloseGrid();
        }
    }


    public void SetColor(Color c)
    {
        borderRenderer.color = c;
    }

    public Color GetColor() {  return borderRenderer.color; }

    private void Awake()
    {
        rectTrans = GetComponent<RectTransform>();
    }

    public void SetSprite(Sprite sprite)
    {
        iconRenderer.sprite = sprite;
    }
}
