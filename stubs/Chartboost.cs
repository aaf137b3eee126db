// Stand-in for the Chartboost ads SDK (ChartboostSDK), an ad service: interstitials readied per location and
// shown as a short video, each step printed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK
{
    public class CBLocation
    {
        public static readonly CBLocation HomeScreen = new CBLocation("Home Screen");
        public static readonly CBLocation GameScreen = new CBLocation("Game Screen");

        readonly string name;

        CBLocation(string name) => this.name = name;

        public override string ToString() => name;
    }

    public enum CBImpressionError { NoAdFound }

    public static class Chartboost
    {
        /// <summary>How long a shown video plays before it is dismissed.</summary>
        public const float VideoSeconds = 3f;

        static readonly HashSet<CBLocation> ready = new HashSet<CBLocation>();

        public static event Action<CBLocation> didDismissInterstitial;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
        public static event Action<CBLocation> willDisplayVideo;

        /// <summary>
        /// Here the ad is ready at once and loading never fails, unlike Chartboost, which fetches
        /// it over the network and can report didFailToLoadInterstitial.
        /// </summary>
        public static void cacheInterstitial(CBLocation location)
        {
            Debug.Log("Chartboost: interstitial ready at " + location);
            ready.Add(location);
        }

        public static bool hasInterstitial(CBLocation location)
        {
            Debug.Log("Chartboost: interstitial ready at " + location + "? " + ready.Contains(location));
            return ready.Contains(location);
        }

        public static void showInterstitial(CBLocation location)
        {
            if (!ready.Remove(location))
            {
                Debug.Log("Chartboost: no interstitial to show at " + location);
                didFailToLoadInterstitial?.Invoke(location, CBImpressionError.NoAdFound);
                return;
            }
            Debug.Log("Chartboost: video ad shown at " + location);
            willDisplayVideo?.Invoke(location);
            Engine.After(VideoSeconds, () =>
            {
                Debug.Log("Chartboost: video ad dismissed at " + location);
                didDismissInterstitial?.Invoke(location);
            });
        }
    }
}
