// Stand-in for the Unity Ads service (UnityEngine.Advertisements): no ad is fetched or shown. It is
// ready once initialized, unless the driver says otherwise, and Show hands the result the driver
// set (Finished unless set otherwise) to ShowOptions.resultCallback.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		static bool initialized;
		/// <summary>Driver settings: whether an ad is ready, and the result the next shows report.</summary>
		public static bool Ready = true;
		public static ShowResult Result = ShowResult.Finished;
		public static int ShowCount;

		public static bool isSupported { get { return true; } }
		public static void Initialize(string gameId, bool testMode) { initialized = true; }
		public static bool IsReady() { return initialized && Ready; }
		public static void Show(string zoneId) { Show(zoneId, null); }
		public static void Show(string zoneId, ShowOptions options)
		{
			ShowCount++;
			Debug.Log("ad shown: " + zoneId + " -> " + Result);
			if (options != null && options.resultCallback != null) options.resultCallback(Result);
		}
	}
}
