/// <summary>
/// Shared static flags for fade-in, interstitial and video ad state, plus the last interstitial
/// time.
/// </summary>
public class Globals {
	public Globals () { }
	public static bool FadeIn		=	false;
	public static bool ShowInterstitial				=	false;
	public static bool VideoAdShowing				=	false;
	/// <summary>
	/// Starts one hour before type initialization, so elapsed time since the last interstitial
	/// begins at one hour.
	/// </summary>
	public static System.DateTime LastInterstitial	=	System.DateTime.Now - System.TimeSpan.FromHours(1);

}
