// Stand-in for the plug-in's event hub: the game-services sign-in events, raised by the
// PluginScript stand-in when it signs the player in.
using System;

public class CollectionEventManager
{
	public static event Action eventGameServices_onSignInSucceeded;
	public static event Action eventGameServices_onSignInCanceled;
	public static event Action eventGameServices_onSignInFailed;

	/// <summary>Stand-in only: a new start of the program has no subscribers yet.</summary>
	public static void Reset()
	{
		eventGameServices_onSignInSucceeded = eventGameServices_onSignInCanceled = eventGameServices_onSignInFailed = null;
	}

	internal static void RaiseSignInSucceeded() { eventGameServices_onSignInSucceeded?.Invoke(); }
}
