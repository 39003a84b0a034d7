// Stand-in for the native plug-in bridge (PluginScript) that the game calls for analytics, ads
// banners, sign-in to the game services, sharing, rating and store links. Nothing leaves this
// machine: each call is logged, analytics events are kept in Tracked, and sign-in just marks the
// player signed in and raises CollectionEventManager's sign-in event.
using System.Collections.Generic;
using UnityEngine;

public class PluginAchievement
{
	public string idIOS;
}

public class PluginScript
{
	static PluginScript _instance;
	public static PluginScript Instance { get { return _instance ?? (_instance = new PluginScript()); } }
	/// <summary>Stand-in only: a new start of the program, signed out.</summary>
	public static void Reset() { _instance = null; }

	bool signedIn;
	public readonly List<string> Tracked = new List<string>();
	public readonly List<string> Calls = new List<string>();
	public string googlshare = "#puzzle";

	void Log(string call) { Calls.Add(call); Debug.Log("plugin: " + call); }

	public void track(string s) { Tracked.Add(s); Debug.Log("track: " + s); }
	public PluginAchievement GetAchievment(string name) { return new PluginAchievement { idIOS = name }; }
	public string getPName() { return "com.example.puzzle"; }
	public bool isSignedIn() { return signedIn; }
	public void GPGSLogin()
	{
		Log("GPGSLogin");
		signedIn = true;
		CollectionEventManager.RaiseSignInSucceeded();
	}
	public void GPGSLogout() { Log("GPGSLogout"); signedIn = false; }
	public void showPub(int a, int b, int c) { Log("showPub " + a); }
	public void hidePub(int a) { Log("hidePub " + a); }
	public void rate() { Log("rate"); }
	public void share(string msg, string title, string sub, string tag) { Log("share " + title + ": " + msg + " " + tag); }
	public void showAchievements() { Log("showAchievements"); }
	public void showLeaderboards() { Log("showLeaderboards"); }
	public void showMagmaFacebook() { Log("showFacebook"); }
	public void showMoreGames() { Log("showMoreGames"); }
	public void showOtherGames() { Log("showOtherGames"); }
	public void showPromo() { Log("showPromo"); }
}
