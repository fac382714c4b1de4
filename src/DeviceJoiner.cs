/*
 * Tracks the input devices that players join with, for later lookup by the id of the player that
 * claimed them. Awake destroys every InputUpdater already in the scene, so the list holds only
 * devices that join afterwards. The join and leave callbacks from PlayerInputManager add and
 * remove entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class DeviceJoiner : MonoBehaviour
{
    private PlayerInputManager manager;

    [HideInInspector]
    public List<InputUpdater> InputDevices;

    private int inputDeviceIds;


    private void Awake()
    {
        manager = GetComponent<PlayerInputManager>();
        InputDevices = new List<InputUpdater>();


        InputUpdater[] allInputs = FindObjectsOfType<InputUpdater>();
        for (int i = 0; i < allInputs.Length; i++)
        {
            Destroy(allInputs[i].gameObject);
        }
    }

    public void OnPlayerJoined(PlayerInput playerInput)
    {
        InputDevices.Add(playerInput.GetComponent<InputUpdater>());
    }

    public void InitClaimedInputDevices()
    {
        for (int i = 0; i < InputDevices.Count; i++)
        {
            // Only claimed devices are initialised, each with its own claimer id.
            if (InputDevices[i].HasBeenClaimed())
            {
                InputDevices[i].Init(InputDevices[i].GetClaimerId());
            }
        }
    }

    public void OnPlayerLeft(PlayerInput playerInput)
    {
        InputDevices.Remove(playerInput.GetComponent<InputUpdater>());
    }

    /// <summary>
    /// Returns the first device claimed by this id, or null when none is.
    /// </summary>
    public InputUpdater GetInputDeviceWithId(int id)
    {   
        for (int i = 0; i < InputDevices.Count; i++)
        {
            if (InputDevices[i].GetClaimerId() == id)
            {
                return InputDevices[i];
            }
        }
        return null;
    }
}
