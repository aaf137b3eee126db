/*
 * Every frame, sets a child AudioSource's volume to the settings' SFX volume times its starting
 * volume.
 */
using UnityEngine;

public class AudioVolume : MonoBehaviour
{
	private AudioSource audio;
	private float defaultVolume;
	
	void Start ()
	{
		audio = GetComponentInChildren<AudioSource>();
		defaultVolume = audio.volume;
	}

	void OnEnable ()
	{
		
	}

	void Update ()
	{
		audio.volume = Settings.Instance.SFXVolume * defaultVolume;
	}
}
