// Stand-in for the Android plug-in's static entry points: the store check (never Amazon here), the
// ads banner header setting, and analytics dispatch (logged as a "track: …" line).
using UnityEngine;

namespace AndroidPlugin
{
	public static class Core
	{
		public static bool IsAmazon() { return false; }
	}

	public static class Adskit
	{
		public static bool UseHeader;
	}

	public static class Analytics
	{
		public static void trackAndDispatch(string s) { Debug.Log("track: " + s); }
	}
}
