/*
 * Turns menu stick input along one axis into a submit event on the attached Button, and can play a
 * navigation sound. When ControlledByAllPlayers is set, Awake subscribes OnMove to five shared
 * menu move actions, and every qualifying performed event fires. Otherwise Update polls the
 * InputUpdater given through SetInputUpdate and fires only when the push first crosses the
 * deadzone. In both modes, input that leans too far along the other axis is ignored.
 */
using BoplFixedMath;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class BindInputAxisToButton : MonoBehaviour {

    public bool reverseDirection;
    public bool horizontal = true;
    public bool playSound = true;
    private InputUpdater inputUpdater;
    public EventSystem eventSystem;

    [SerializeField]
    private bool ControlledByAllPlayers = true;

    private Button button;
    private bool clickedPrev;

    public void SetInputUpdate(InputUpdater inputUpdater){
        this.inputUpdater = inputUpdater;
    }

    void Awake(){
        button = GetComponent<Button>();
        if (ControlledByAllPlayers) {
            // Removing before adding leaves exactly one subscription per action, even if this
            // handler was already attached.
            MenuInputHandler.Instance.MenuMap.Move0.performed -= OnMove;
            MenuInputHandler.Instance.MenuMap.Move0.performed += OnMove;
            MenuInputHandler.Instance.MenuMap.Move1.performed -= OnMove;
            MenuInputHandler.Instance.MenuMap.Move1.performed += OnMove;
            MenuInputHandler.Instance.MenuMap.Move2.performed -= OnMove;
            MenuInputHandler.Instance.MenuMap.Move2.performed += OnMove;
            MenuInputHandler.Instance.MenuMap.Move3.performed -= OnMove;
            MenuInputHandler.Instance.MenuMap.Move3.performed += OnMove;
            MenuInputHandler.Instance.MenuMap.Move4.performed -= OnMove;
            MenuInputHandler.Instance.MenuMap.Move4.performed += OnMove;
        }
    }

    void OnDestroy() {
        if (ControlledByAllPlayers) {
            // Detaches from the shared singleton's actions so they stop calling into a destroyed
            // component.
            MenuInputHandler.Instance.MenuMap.Move0.performed -= OnMove;
            MenuInputHandler.Instance.MenuMap.Move1.performed -= OnMove;
            MenuInputHandler.Instance.MenuMap.Move2.performed -= OnMove;
            MenuInputHandler.Instance.MenuMap.Move3.performed -= OnMove;
            MenuInputHandler.Instance.MenuMap.Move4.performed -= OnMove;
        }
    }

    private void OnMove(InputAction.CallbackContext context) {
        // The action callbacks still arrive while the component is disabled, so this check makes
        // disabled instances ignore them.
        if(!enabled){
            return;
        }
        // With reverseDirection set, a reading of -0.8 becomes 0.8 after multiplying, so the
        // negative side triggers.
        float direction = reverseDirection ? -1 : 1;

        Vector2 stickdirection = context.ReadValue<Vector2>();

        float value = horizontal ? stickdirection.x : stickdirection.y;

        // Rejects diagonal input: for a horizontal binding, y = 0.9 returns here however large x
        // is.
        if (Mathf.Abs(horizontal ? stickdirection.y : stickdirection.x) > Constants.DEADZONE)
        {
            return;
        }
        // There is no edge detection here, so each performed callback above the deadzone submits
        // again.
        if (value * direction > Constants.DEADZONE) {
            ExecuteEvents.Execute(button.gameObject, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
            if(playSound){
                AudioManager.Get().Play("navigateMenu");
            }
        }
    }

    void Update(){
        if (!ControlledByAllPlayers) {
            if (inputUpdater != null)
            {
                if (!enabled)
                {
                    return;
                }
                float direction = reverseDirection ? -1 : 1;

                Vector2 stickdirection = inputUpdater.ControllerMoveVector();

                float value = horizontal ? stickdirection.x : stickdirection.y;

                if (Mathf.Abs(horizontal ? stickdirection.y : stickdirection.x) > Constants.DEADZONE)
                {
                    return;
                }
                bool clicked = value * direction > Constants.DEADZONE;
                // Submits only on the frame the stick goes from not pushed to pushed, so a held
                // stick fires once.
                if (clicked && !clickedPrev)
                {
                    ExecuteEvents.Execute(button.gameObject, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
                    if (playSound)
                    {
                        AudioManager.Get().Play("navigateMenu");
                    }
                }
                // The off-axis early return skips this line, so clickedPrev keeps its last value
                // through diagonal frames.
                clickedPrev = clicked;
            }
        }
    }
}
