/*
 * Keeps a single AudioManager that owns one AudioSource per configured Sound, plus an intro source
 * and a loop source for music. Effects are found by name with a linear search. Each play bumps a
 * per-sound counter, which InterruptableAudio handles check to tell whether their play is still
 * the latest. Looping effects must be requested every frame through PlayOrContinueLoop, and
 * LateUpdate starts, fades or stops them from that flag. Music volume eases back toward the
 * settings level unless FadeOutMusicTick asked for a fade that frame, and each song's loop is
 * scheduled to begin when its intro ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Handle returned by PlayInterruptable: index is the slot in AudioManager.sounds, and timesPlayed
/// is the play count captured when the sound started. An unknown name yields a null source and -1
/// values.
/// </summary>
public struct InterruptableAudio
{
	public AudioSource source;
	public int timesPlayed;
	public int index;

	public InterruptableAudio(AudioSource source, int numberOfTimesPlayed, int index)
	{
		this.source = source;
		this.timesPlayed = numberOfTimesPlayed;
		this.index = index;
	}

	public void TryPause(bool pause)
	{
		// Acts only while the count is unchanged. For example, a handle holding 3 does nothing
		// once another play has raised the count to 4. The null check short-circuits first, so a
		// -1 index is never read.
		if (source != null && this.timesPlayed == AudioManager.Get().TimesSoundsPlayed(this))
		{
			if (pause)
			{
				source.Pause();
			}
			else
			{
				source.UnPause();
			}
		}
	}
}

public class AudioManager : MonoBehaviour
{
	public Settings settings;
    public float originalMasterVolume = 1;
	/// <summary>
	/// Settings volumes are scaled by 0.1, so a setting of 7 gives 0.7.
	/// </summary>
	public float originalMusicVolume {get=>settings.MusicVolume*0.1f;}
	public float sfxVolume {get=>settings.SfxVolume*0.1f;}
	private float currentMasterVolume;
	private float currentMusicVolume;

	public float musicVolumeMultiplier = 0.3f;


	public float MusicRecoveryPerSecond01 = 0.3f;

    /// <summary>
    /// Holds the strongest fade requested since the last Update, which applies it and resets it to
    /// zero.
    /// </summary>
    private float musicFadeThisFrame;

    /// <summary>
    /// Parallel to sounds by index; isSoundLooping is set by PlayOrContinueLoop and cleared in
    /// every LateUpdate.
    /// </summary>
    private int[] timesSoundPlayed;
    private bool[] isSoundLooping;

    public Sound[] sounds;
    public Song[] songs;
    public Song menuSong;

    public Song[] test_songs;

    public float suddenDeathSpeedUp = 0.2f;

    static AudioManager instance;

	public bool realTimeUpdateVolumes_testOnly = false;

    System.Random seed;

    AudioSource musicPlayer;
    AudioSource introMusicPlayer;

    bool inMenus;
    int currentSongIndex;
    /// <summary>
    /// Accumulated in Update and compared in OnMatchStarted with the intro plus loop length to
    /// decide when to change songs.
    /// </summary>
    float timeSpentOnThisSong;

    float currentClipPitch;

	public int TimesSoundsPlayed(InterruptableAudio interruptableAudio)
	{
		return timesSoundPlayed[interruptableAudio.index];
	}

	void Update()
    {
        // Without a fade, volume eases toward the target with Lerp factor MusicRecoveryPerSecond01
        // * deltaTime, e.g. 0.3 * 1/60 = 0.005 of the gap per frame. A fade of strength 0.5 drops
        // it by 0.5 per second, clamped to 0..target.
        if (musicFadeThisFrame == 0)
            currentMusicVolume = Mathf.Lerp(currentMusicVolume, originalMusicVolume, MusicRecoveryPerSecond01 * Time.deltaTime);
        else
        {
            currentMusicVolume = Mathf.Clamp(currentMusicVolume - musicFadeThisFrame * Time.deltaTime, 0, originalMusicVolume);
            musicFadeThisFrame = 0;
        }

		musicPlayer.volume = currentMusicVolume * currentMasterVolume*musicVolumeMultiplier;
        introMusicPlayer.volume = currentMusicVolume * currentMasterVolume*musicVolumeMultiplier;

        timeSpentOnThisSong += Time.deltaTime;
		if(realTimeUpdateVolumes_testOnly)
		{
			for (int i = 0; i < sounds.Length; i++)
			{
				sounds[i].source.volume = sounds[i].volume * currentMasterVolume * sfxVolume;
			}
		}

    }

	/// <summary>
	/// Runs after every Update, so loop requests made this frame are seen before the flag is
	/// cleared. A loop sound therefore stops unless PlayOrContinueLoop is called again on each
	/// following frame.
	/// </summary>
	private void LateUpdate()
	{
		for (int i = 0; i < isSoundLooping.Length; i++)
		{
			var volume = sounds[i].volume * currentMasterVolume * sfxVolume;
			if (sounds[i].loop)
			{
				// Play does not set the volume here, so a fading loop that was faded to 0 and
				// stopped restarts silent and climbs back.
				if (isSoundLooping[i] && !sounds[i].source.isPlaying)
				{
					sounds[i].source.Play();
					
				}
				else if (isSoundLooping[i] && sounds[i].source.isPlaying)
				{
					if (sounds[i].fadeLoop)
					{
						// Fading loops gain their full volume per second and so reach it in one
						// second. The matching fade-out below takes the same time before the
						// source is stopped at 0.
						sounds[i].source.volume = Mathf.Min(sounds[i].source.volume + Time.deltaTime * volume, volume);

					}
					else
					{
						sounds[i].source.volume = volume;
					}
				}
				else if (!isSoundLooping[i] && sounds[i].source.isPlaying)
				{
					if (sounds[i].source.volume <= 0)
					{
						sounds[i].source.Stop();

					}
					else if (sounds[i].fadeLoop)
					{
						sounds[i].source.volume = Mathf.Max(sounds[i].source.volume - Time.deltaTime * volume, 0);

					}
					else
					{
						sounds[i].source.Stop();
					}
				}
				isSoundLooping[i] = false;
			}
		}
	}

	public void FadeOutMusicTick(float str01)
    {
        musicFadeThisFrame = Mathf.Max(str01, musicFadeThisFrame);
    }

    public static AudioManager Get()
    {
        if (instance == null)
        {
            Debug.LogError("Attempted to access AudioManager before it has been initialized. Do not call Get() in awake");
        }
        return instance;
    }

	public void UpdateMusicMasterVolume()
	{
		currentMasterVolume = originalMasterVolume;
		currentMusicVolume = originalMusicVolume;
	}

	void Awake()
    {
		UpdateMusicMasterVolume();
		// Marks the object persistent before the singleton check. A second manager destroys its
		// own object and returns before creating any sources.
		DontDestroyOnLoad(gameObject);
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        seed = new System.Random();

        instance = this;
        timesSoundPlayed = new int[sounds.Length];
        isSoundLooping = new bool[sounds.Length];
        for (int i = 0; i < sounds.Length; i++)
        {
            sounds[i].source = gameObject.AddComponent<AudioSource>();
        }
        ReInitializeSfx();
        #region music_initialization
        introMusicPlayer = gameObject.AddComponent<AudioSource>();
        musicPlayer = gameObject.AddComponent<AudioSource>(); //Add these to the end so they end up after sounds when searching through components
        #endregion //music_initialization
    }

    public void ReInitializeSfx()
    {
        for (int i = 0; i < sounds.Length; i++)
        {
            sounds[i].source.clip = sounds[i].clip;
            // Uses the master and sfx volume at this moment, so later settings changes reach these
            // sources only when this runs again. The exceptions are loops adjusted in LateUpdate
            // and the per-frame test refresh.
            sounds[i].source.volume = sounds[i].volume * currentMasterVolume * sfxVolume;
            sounds[i].source.pitch = sounds[i].pitch;
            sounds[i].source.loop = sounds[i].loop;
        }
    }

    public AudioSource Play(string name, float delay)
    {
        for (int i = 0; i < sounds.Length; i++)
        {
            if (sounds[i].name != null && sounds[i].name.Equals(name))
            {
				// Restores the base pitch so a random offset from an earlier
				// PlayWithRandomPitchVariation does not carry over. The first matching name wins,
				// and the count rises even for a delayed start.
				sounds[i].source.pitch = sounds[i].pitch;
                sounds[i].source.PlayDelayed(delay);
                timesSoundPlayed[i]++;
                return sounds[i].source;
            }
        }
        Debug.LogWarning("Could not play non-existent sound " + name);
        return null;
    }

    public AudioSource Play(string name, float delay, float pitchVariation)
    {
        for (int i = 0; i < sounds.Length; i++)
        {
            if (sounds[i].name != null && sounds[i].name.Equals(name))
            {
                // NextDouble in [0,1) maps to an offset in [-variation, +variation). For example,
                // variation 0.2 and NextDouble 0.75 give base pitch + 0.1.
                sounds[i].source.pitch = sounds[i].pitch + (((float)seed.NextDouble() - 0.5f) * 2f * pitchVariation);
                sounds[i].source.PlayDelayed(delay);
                timesSoundPlayed[i]++;
                return sounds[i].source;
            }
        }
        Debug.LogWarning("Could not play non-existent sound " + name);
        return null;
    }

    public void PlayOrContinueLoop(string name, bool unused = false)
    {
        for (int i = 0; i < sounds.Length; i++)
        {
            if (sounds[i].name != null && sounds[i].name.Equals(name))
            {
                // Only raises the flag; LateUpdate does the playing and volume work, and only for
                // sounds marked loop.
                isSoundLooping[i] = true;
                return;
            }
        }
        Debug.LogWarning("Could not play non-existent sound " + name);
    }

    public InterruptableAudio PlayInterruptable(string name)
    {
        for (int i = 0; i < sounds.Length; i++)
        {
            if (sounds[i].name != null && sounds[i].name.Equals(name))
            {
                // Restarts from the beginning with no delay. The count rises before the handle
                // copies it, so the handle holds the new value.
                sounds[i].source.Play();
                timesSoundPlayed[i]++;
                return new InterruptableAudio(sounds[i].source, timesSoundPlayed[i], i);
            }
        }
        Debug.LogWarning("Could not play non-existent sound " + name);
        return new InterruptableAudio(null, -1, -1);
    }

    public void Play(string name, bool unused = false)
    {
        Play(name, 0f);
    }

    public void PlayWithRandomPitchVariation(string name, float variation = 0.2f)
    {
        Play(name, 0f, variation);
    }

    #region Music
    public void OnEnteredMenus()
    {
        // Starts menu music only on the switch into menus, so repeated calls leave it playing.
        if (!inMenus)
        {
            StartMenuMusic();
            inMenus = true;
        }
    }

    public void OnMatchStarted()
    {
        // Coming from menus always starts song 0. Between matches the current song continues until
        // it has run longer than its intro plus loop; a 20 s intro and a 90 s loop advance on the
        // first match start after 110 s, wrapping to the first song.
        if (inMenus)
        {
            currentSongIndex = 0;
            timeSpentOnThisSong = 0;
            inMenus = false;
            StartMusic(currentSongIndex);
        }
        else
        {
            Song[] songs = (test_songs == null || test_songs.Length == 0) ? this.songs : this.test_songs;

            //Check if the current song has ended, then advance to the next
            if (timeSpentOnThisSong > songs[currentSongIndex].intro.length + songs[currentSongIndex].songLoop.length)
            {
                currentSongIndex = (currentSongIndex + 1) % songs.Length;
                timeSpentOnThisSong = 0;
                StartMusic(currentSongIndex);
            }
        }
    }

    public void OnMatchEnded(bool isDraw)
    {
        if (isDraw)
        {
            musicPlayer.Stop();
            // Makes the next OnMatchStarted treat the song as over and move on.
            timeSpentOnThisSong = 10000000;
        }
		stopSuddenDeathShift();
	}

    private void StartMenuMusic()
    {
        musicPlayer.Stop();
        introMusicPlayer.Stop();

        Song song = menuSong;
        currentClipPitch = song.pitch;

        //Play the looping part of the song
        musicPlayer.clip = song.songLoop;
        musicPlayer.volume = currentMusicVolume * currentMasterVolume*musicVolumeMultiplier;
        musicPlayer.pitch = song.pitch;
        musicPlayer.loop = true;
        // The loop waits for introLength when it is positive, otherwise for the intro clip's own
        // length. For example, 0 and a 12.5 s clip start the loop after 12.5 s while the intro
        // source plays now.
        musicPlayer.PlayDelayed((song.introLength > 0) ? song.introLength : song.intro.length);

        //Play the intro
        introMusicPlayer.clip = song.intro;
        introMusicPlayer.volume = currentMusicVolume * currentMasterVolume*musicVolumeMultiplier;
        introMusicPlayer.pitch = song.pitch;
        introMusicPlayer.loop = false;
        introMusicPlayer.Play();
    }

    private void StartMusic(int songIndex)
    {
        musicPlayer.Stop();
        introMusicPlayer.Stop();

        Song[] songs = (test_songs == null || test_songs.Length == 0) ? this.songs : this.test_songs; 

        Song song = songs[songIndex];
        currentClipPitch = song.pitch;

        //Play the looping part of the song
        musicPlayer.clip = song.songLoop;
        musicPlayer.volume = currentMusicVolume * currentMasterVolume*musicVolumeMultiplier;
        musicPlayer.pitch = song.pitch;
        musicPlayer.loop = true;
        musicPlayer.PlayDelayed((song.introLength > 0) ? song.introLength : song.intro.length);

        //Play the intro
        introMusicPlayer.clip = song.intro;
        introMusicPlayer.volume = currentMusicVolume * currentMasterVolume*musicVolumeMultiplier;
        introMusicPlayer.pitch = song.pitch;
        introMusicPlayer.loop = false;
        introMusicPlayer.Play();
    }

    public void suddenDeathMusicShift()
    {
        // Adds suddenDeathSpeedUp to the base pitch, e.g. 1.0 + 0.2 = 1.2; stopSuddenDeathShift,
        // also called from OnMatchEnded, puts it back.
        musicPlayer.pitch = currentClipPitch + suddenDeathSpeedUp;
        introMusicPlayer.pitch = currentClipPitch + suddenDeathSpeedUp;
    }

    public void stopSuddenDeathShift()
    {
        musicPlayer.pitch = currentClipPitch;
        introMusicPlayer.pitch = currentClipPitch;
    }

    public void StopMusic()
    {
        musicPlayer.Stop();
        introMusicPlayer.Stop();
    }

    public void PauseMusic()
    {
        musicPlayer.Pause();
        introMusicPlayer.Pause();
    }

    public void UnPauseMusic()
    {
        musicPlayer.UnPause();
        introMusicPlayer.UnPause();
    }
    #endregion //Music

    /// <param name="prefix">Prefix for sound to play. Must not be a loop.</param>
    public void PlayRandomWithPrefix(string prefix, float delay = 0f)
    {
        // Candidates are non-loop sounds with the prefix that are not playing, and one is chosen
        // uniformly. When all are busy nothing plays and no warning is logged.
        var list = new List<int>();
        for (int i = 0; i < sounds.Length; i++)
        {
            if (sounds[i].name.StartsWith(prefix) && !sounds[i].source.isPlaying && !sounds[i].loop)
            {
                list.Add(i);
            }
        }

        if (list.Count == 0)
        {
            return;
        }
        var elementToSelect = seed.Next(0, list.Count);
        sounds[list[elementToSelect]].source.PlayDelayed(delay);
        timesSoundPlayed[list[elementToSelect]]++;
    }

    public void PlayPrefixWithInterrupts(string prefix)
    {
        // Unlike PlayRandomWithPrefix, this may choose a matching non-loop sound that is still
        // playing. The one picked by playback position is restarted from the start.
        int matchingSounds = 0;

        var idx = -1;
        float timeSoFar = 10000;
        for (int i = 0; i < sounds.Length; i++)
        {
            if (sounds[i].name.StartsWith(prefix) && !sounds[i].loop)
            {
                matchingSounds++;
                if ((sounds[i].source.time/sounds[i].source.clip.length) < timeSoFar)
                {
                    timeSoFar = sounds[i].source.time;
                    idx = i;
                }
            }
        }

        if (matchingSounds == 0)
        {
            Debug.LogWarning("Could not find sound with prefix: " + prefix);
            return;
        }

        timesSoundPlayed[idx]++;
        sounds[idx].source.Play();
    }

    public float suddenDeathMusicVolumeMultiplier = 1;
}
