using UnityEngine;

/// <summary>
/// Plays the music on the AudioSource of the object named "Jukebox".
/// </summary>
public class Jukebox : MonoBehaviour
{
	public enum Tracks { Gameplay }

	public AudioClip Gameplay;

	private float fadeFrom;
	private float fadeTo;
	private float fadeTime;
	private float fadeElapsed;

	/// <summary>
	/// Starts the track's clip looping, unless it already plays.
	/// </summary>
	public void Play(Tracks track)
	{
		AudioClip clip = null;
		switch (track) {
		case Tracks.Gameplay:
			clip = Gameplay;
			break;
		}

		AudioSource source = GetComponent<AudioSource>();
		if (source.clip == clip && source.isPlaying) {
			return;
		}
		source.clip = clip;
		source.loop = true;
		source.Play();
	}

	/// <summary>
	/// Brings the volume to volume × the music volume over the given seconds; 0 s sets it at once.
	/// </summary>
	public void FadeVolume(float volume, float seconds)
	{
		AudioSource source = GetComponent<AudioSource>();
		fadeFrom = source.volume;
		fadeTo = volume * Settings.Instance.MusicVolume;
		fadeTime = seconds;
		fadeElapsed = 0;
		if (seconds <= 0) {
			source.volume = fadeTo;
		}
	}

	void Update()
	{
		if (fadeElapsed >= fadeTime) {
			return;
		}
		fadeElapsed = Mathf.Min(fadeTime, fadeElapsed + Time.deltaTime);
		GetComponent<AudioSource>().volume = fadeFrom + (fadeTo - fadeFrom) * fadeElapsed / fadeTime;
	}
}
