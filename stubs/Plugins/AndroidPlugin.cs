// Stand-in for the Android plug-in's static entry points: the store check (never Amazon here), the
// ads banner header setting, and analytics dispatch (logged as a "track: …" line and kept in
// Tracked).
using System.Collections.Generic;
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
		public static readonly List<string> Tracked = new List<string>();
		public static void trackAndDispatch(string s) { Tracked.Add(s); Debug.Log("track: " + s); }
	}
}
