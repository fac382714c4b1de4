/*
 * A Ready button inside a character-select box. Selecting it plays `HoverScaleAnim` and tints it
 * toward base plus hover color. Clicking it tints toward base plus click color and calls
 * `charSelectBox.OnEnterReady`. Input counts only in the select menu state: keyboard Enter while
 * selected, gamepad Start at any time, gamepad A while selected, or a pointer click from mouse
 * users.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class ReadyButton : SelectableMonoBehaviour, IPointerEnterHandler, IPointerClickHandler, IPointerExitHandler {

    public CharacterSelectBox charSelectBox;

    public Image buttonImage;

    public Color hoverColorAddition;
    public Color clickColorAddition;
    Color baseColor;
    Color targetColor;
    bool isSelected;

    public GameObject FakeArrows;

    public float fadeTime = 0.1f;
    /// <summary>
    /// Starts large so the first frames sample the curves far from a fresh interaction.
    /// </summary>
    float timeSinceInteracted = 10000;

    public AnimationCurve HoverScaleAnim;
    float baseScale;

    void Awake() {
        // The x scale is reused for both axes.
        baseScale = transform.localScale.x;
        baseColor = buttonImage.color;
        targetColor = baseColor;
        text.font = LocalizedText.localizationTable.GetFont(Settings.Get().Language, false);
    }

    public void SetBaseColor(Color color) {
        baseColor = color;
        targetColor = color;
    }

    // Update is called once per frame
    void Update() {
        if (isSelected) {
            transform.localScale = baseScale * Vector2.one * HoverScaleAnim.Evaluate(timeSinceInteracted);
        }
        else {
            // When deselected, the curve is read backward from its last key, so the grow plays in
            // reverse. With the last key at 0.2, 0.05 s after deselecting reads 0.15.
            transform.localScale = baseScale * Vector2.one * HoverScaleAnim.Evaluate(HoverScaleAnim.keys[HoverScaleAnim.keys.Length-1].time - timeSinceInteracted);
        }
        if (!buttonImage.color.Equals(targetColor)) {
            // The blend factor grows with time and, because `Lerp` clamps it, reaches the target
            // once `fadeTime` has passed.
            buttonImage.color = Color.Lerp(buttonImage.color, targetColor, timeSinceInteracted / fadeTime);
        }
        timeSinceInteracted += Time.deltaTime;

        // Animation keeps running in every state, but input is handled only in select.
        if(charSelectBox.menuState != CharSelectMenu.select) {
            return;
        }

        Keyboard k = Keyboard.current;
        Gamepad g = charSelectBox.currentGamePad;
        // Gamepad Start readies even when the button is not selected.
        if (
            (charSelectBox.UseskeyboardMouse && k.enterKey.wasPressedThisFrame && isSelected) ||
            (g != null && (g.startButton.wasPressedThisFrame || (g.aButton.wasPressedThisFrame && isSelected)))
            ) {
            OnClick();
        }
    }

    /// <summary>
    /// `Select` ignores its index.
    /// </summary>
    public override void Activate() {
        Select(0);
    }


    public override void DeActivate() {
        DeSelect();
    }

    void DeSelect() {
        timeSinceInteracted = 0;
        isSelected = false;
        targetColor = baseColor;
        FakeArrows.SetActive(false);
    }

    public override void Select(int index) {
        timeSinceInteracted = 0;
        isSelected = true;
        // The label is refreshed with the localized "ready!" text on every select.
        text.text = LocalizedText.localizationTable.GetText("ready!", Settings.Get().Language);
        targetColor = baseColor + hoverColorAddition;
        FakeArrows.SetActive(true);
    }

    void OnClick() {
        timeSinceInteracted = 0;
        targetColor = baseColor + clickColorAddition;
        charSelectBox.OnEnterReady();
        AudioManager.Get().Play("accept");
    }

    public void OnPointerClick(PointerEventData eventData) {
        if (charSelectBox.menuState == CharSelectMenu.select && charSelectBox.UseskeyboardMouse) {
            OnClick();
        }
    }

    public void OnPointerEnter(PointerEventData eventData) {
        if (charSelectBox.menuState == CharSelectMenu.select && charSelectBox.UseskeyboardMouse) {
            // Mouse hover goes through the box with index 6 instead of selecting locally.
            charSelectBox.SetSelected(6);
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        if (charSelectBox.menuState == CharSelectMenu.select && charSelectBox.UseskeyboardMouse) {
            DeSelect();
        }
    }
}
