/*
 * Shows Chartboost interstitial ads through one shared instance. Init must run first: it caches
 * the home and game-screen locations and registers callbacks. On dismiss or load failure, they
 * fade the FadeToWhite overlay to transparent, clear Globals.FadeIn and VideoAdShowing, and call
 * Jukebox.FadeVolume with 1, while a starting video calls it with 0.
 */
using UnityEngine;
using UnityEngine.UI;
using ChartboostSDK;

public class AdsManager
{
	private AdsManager ()
	{
		
	}

	private static readonly AdsManager instance = new AdsManager();

	public static AdsManager Instance
	{
		get 
		{
			return instance;
		}
	}
	
	public void Init ()
	{
		Chartboost.didDismissInterstitial += location => {
			Debug.Log ("did dismiss interstitial");
			LeanTween.alpha (GameObject.Find ("FadeToWhite").GetComponent<RectTransform> (), 0f, 0.2f);
			Globals.FadeIn = false;
			Globals.VideoAdShowing = false;
			GameObject.Find ("Jukebox").GetComponent<Jukebox> ().FadeVolume (1f, 0f);
		};
		
		Chartboost.didFailToLoadInterstitial += (location, error) => {
			Debug.Log ("failed to load interstitial");
			LeanTween.alpha (GameObject.Find ("FadeToWhite").GetComponent<RectTransform> (), 0f, 0.2f);
			Globals.FadeIn = false;
			Globals.VideoAdShowing = false;
			GameObject.Find ("Jukebox").GetComponent<Jukebox> ().FadeVolume (1f, 0f);
		};
		
		Chartboost.willDisplayVideo += location => {
			Debug.Log ("Will display video Ad");
			Globals.VideoAdShowing = true;
			GameObject.Find ("Jukebox").GetComponent<Jukebox> ().FadeVolume (0f, 0f);
		};
		
		Chartboost.cacheInterstitial (CBLocation.HomeScreen);
		Chartboost.cacheInterstitial (CBLocation.GameScreen);
	}
	
	public void ShowInterstitial ()
	{
		Debug.Log ("Show Interstitial? " + Globals.ShowInterstitial);
		
		// Shows an ad only when the one-shot flag is set, ads aren't hidden and a home-screen ad
		// is cached; otherwise the overlay fades here, since no dismiss callback will run.
		if (Globals.ShowInterstitial && !Settings.Instance.HideAds && Chartboost.hasInterstitial(CBLocation.HomeScreen)) {
			Debug.Log ("Show Interstitial");
			Globals.ShowInterstitial = false;
			Chartboost.showInterstitial (CBLocation.HomeScreen);
			// Re-caching after each show keeps an ad ready for the next call.
			Chartboost.cacheInterstitial (CBLocation.HomeScreen);
		}
		else {
			LeanTween.alpha (GameObject.Find ("FadeToWhite").GetComponent<RectTransform> (), 0f, 0.2f);
			Chartboost.cacheInterstitial (CBLocation.HomeScreen);
			Globals.FadeIn = false;
		}
	}
}
