// Stand-in for the plug-in's shared analytics events of the rating prompt: each is logged as a
// "track: …" line.
using UnityEngine;

public class CommonAnalytics
{
	public static void ShowAsk4RateHome() { Debug.Log("track: ask4rate/show/home"); }
	public static void ShowAsk4RateIngame() { Debug.Log("track: ask4rate/show/ingame"); }
	public static void Ask4RateYes() { Debug.Log("track: ask4rate/yes"); }
	public static void Ask4RateNo() { Debug.Log("track: ask4rate/no"); }
}
