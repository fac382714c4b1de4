/*
 * A menu item holding a language menu reference, with empty `Awake`, `Update` and `Init`.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Steamworks;

public class ModeSelector : MonoBehaviour, IMenuItem {
    public MainMenu languageMenu;

    public bool InputActive { get; set; }

    void Awake() {
    }

    void Update() {
    }

    public void Init() {
    }
}
