using System;
using UnityEngine;

/// <summary>
/// A float saved in PlayerPrefs under key, default until first written.
/// </summary>
[Serializable]
public class PlayerPreferenceFloat
{
	public string key;
	public float defaultValue;

	public float val
	{
		get { return PlayerPrefs.GetFloat(key, defaultValue); }
		set { PlayerPrefs.SetFloat(key, value); }
	}
}
