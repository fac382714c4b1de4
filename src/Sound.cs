/*
 * A named clip's playback settings; its AudioSource field is hidden from the Inspector.
 */
using UnityEngine;

[System.Serializable]
public class Sound
{
	public string name;
	public AudioClip clip;
	public float volume = 1f;
	public float pitch = 1f;
	public bool loop;
	public bool fadeLoop;

	[HideInInspector]
	public AudioSource source;
}
