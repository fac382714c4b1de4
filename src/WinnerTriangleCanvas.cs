/*
 * Keeps the most recently awakened instance in a static field; HasBeenSpawned checks that field
 * for null.
 */
using UnityEngine;

public class WinnerTriangleCanvas : MonoBehaviour
{
    public static bool HasBeenSpawned => instance != null;
    
    public static WinnerTriangleCanvas instance;

    public CharacterStatsList charStatsList = null;


    void Awake()
    {
        instance = this;
    }
}
