using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An array of ints kept in one PlayerPrefs entry under key, comma separated; a slot never written
/// reads 0.
/// </summary>
[Serializable]
public class PlayerPreferenceArrayIntPackaged
{
	public string key;
	List<Action> onChange = new List<Action>();

	List<int> Load()
	{
		List<int> values = new List<int>();
		string s = PlayerPrefs.GetString(key, "");
		if (s.Length > 0)
			foreach (string v in s.Split(','))
				values.Add(int.Parse(v));
		return values;
	}

	public int this[int i]
	{
		get
		{
			List<int> values = Load();
			return i < values.Count ? values[i] : 0;
		}
		set
		{
			List<int> values = Load();
			while (values.Count <= i)
				values.Add(0);
			values[i] = value;
			PlayerPrefs.SetString(key, string.Join(",", values));
			foreach (Action a in onChange.ToArray())
				a();
		}
	}

	public void addOnChange(Action a)
	{
		onChange.Add(a);
	}
}
