using System;
using UnityEngine;
using UnityEngine.UI;

public class PlayerStateMeter : MonoBehaviour {

    private Text text;
    private SlimeController playerController;

    // Use this for initialization
    void Start () {
        text = GetComponent<Text>();
        // Binds to the first SlimeController found at start. A controller created later is never
        // picked up.
        playerController = (SlimeController) FindObjectOfType(typeof(SlimeController));
	}
	
	// Update is called once per frame
	void Update () {
	    if (playerController != null)
        text.text = playerController.getCurrentState().ToString().ToUpper();
    }
}
