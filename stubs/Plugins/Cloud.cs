// Stand-in for the cloud-save service: there is no remote save here, so OnSynchronized is never
// raised.
using System;

public class Cloud
{
	static Cloud _i;
	public static Cloud I { get { return _i ?? (_i = new Cloud()); } }
	/// <summary>Stand-in only: a new start of the program has no subscribers yet.</summary>
	public static void Reset() { _i = null; }
	public event Action OnSynchronized;
}
