using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An int saved in PlayerPrefs under key, default until first written. Listeners added with
/// addOnChange run after every write.
/// </summary>
[Serializable]
public class PlayerPreference
{
	public string key;
	public int defaultValue;
	List<Action> onChange = new List<Action>();

	public int val
	{
		get { return PlayerPrefs.GetInt(key, defaultValue); }
		set
		{
			PlayerPrefs.SetInt(key, value);
			foreach (Action a in onChange.ToArray())
				a();
		}
	}

	public void addOnChange(Action a)
	{
		onChange.Add(a);
	}
}
