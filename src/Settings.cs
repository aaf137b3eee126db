/*
 * Holds the music and sound-effect volumes and the ads-hidden flag in one shared instance, which
 * Load and Save keep in PlayerPrefs.
 */
using UnityEngine;

public sealed class Settings
{
	public float MusicVolume;
	public float SFXVolume;
	public bool HideAds;

	private Settings ()
	{
		
	}

	private static readonly Settings instance = new Settings();

	public static Settings Instance
	{
		get 
		{
			return instance;
		}
	}

	public void Load()
	{
		if (PlayerPrefs.HasKey ("MusicVolume")) {
			this.MusicVolume = PlayerPrefs.GetFloat("MusicVolume");
		}
		else {
			this.MusicVolume = 1f;
		}

		if (PlayerPrefs.HasKey ("SFXVolume")) {
			this.SFXVolume = PlayerPrefs.GetFloat("SFXVolume");
		}
		else {
			this.SFXVolume = 1f;
		}

		// Only the key's presence counts, not its stored value; the volumes default to 1 when
		// absent.
		if (PlayerPrefs.HasKey ("HideAds")) {
			this.HideAds = true;
		}
		else {
			this.HideAds = false;
		}

		Debug.Log ("Settings loaded. Show ads = " + !this.HideAds);
	}

	public void Save()
	{
		PlayerPrefs.SetFloat("MusicVolume", this.MusicVolume);
		PlayerPrefs.SetFloat("SFXVolume", this.SFXVolume);

		// The key is written only when ads are hidden and is never removed, so once it is set,
		// Load reads true on every later run.
		if (this.HideAds) {
			PlayerPrefs.SetInt("HideAds", this.HideAds ? 1 : 0);
		}
	
		PlayerPrefs.Save();
	}
}
