/*
 * Volume-setting hooks: an effects change calls ReInitializeSfx and plays arrowShoot, and a music
 * change updates the music master volume.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class AudioChanger : MonoBehaviour
{
    public void UpdateSfxVolume(){
        AudioManager.Get().ReInitializeSfx();
        AudioManager.Get().Play("arrowShoot");
    }

    public void UpdateMusicVolume()
    {
        AudioManager.Get().UpdateMusicMasterVolume();
    }
}
