/*
 * On start, plays the named sound once through AudioManager, using the interrupting prefix variant
 * when playWithInterrupts is set. A null name plays nothing.
 */
using UnityEngine;

public class PlaySound : MonoBehaviour
{
    public string soundName;
    public bool playWithInterrupts;
    
    void Start()
    {
        if (soundName != null)
        {
            if (playWithInterrupts)
            {
                AudioManager.Get().PlayPrefixWithInterrupts(soundName);
            }
            else
            {
                AudioManager.Get().Play(soundName);
            }
        }
    }
}
