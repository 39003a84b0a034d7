// Stand-in for the cloud-save service: there is no remote save here, so OnSynchronized is never
// raised by itself.
using System;

public class Cloud
{
	static Cloud _i;
	public static Cloud I { get { return _i ?? (_i = new Cloud()); } }
	public event Action OnSynchronized;
	public void Synchronize() { OnSynchronized?.Invoke(); }
}
