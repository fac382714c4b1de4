using UnityEngine;

[System.Serializable]
public class Song
{
	public AudioClip intro;
	public AudioClip songLoop;
	/// <summary>
	/// Seconds before the loop starts; 0 or less uses the intro clip's length.
	/// </summary>
	public float introLength;
	public float pitch = 1f;
}
