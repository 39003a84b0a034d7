using System;
using UnityEngine;

/// <summary>
/// An array of bools kept in one PlayerPrefs entry under key, one '0' or '1' a slot; a slot never
/// written reads false.
/// </summary>
[Serializable]
public class PlayerPreferenceArrayBoolPackaged
{
	public string key;

	public bool this[int i]
	{
		get
		{
			string s = PlayerPrefs.GetString(key, "");
			return i >= 0 && i < s.Length && s[i] == '1';
		}
		set
		{
			char[] s = PlayerPrefs.GetString(key, "").PadRight(i + 1, '0').ToCharArray();
			s[i] = value ? '1' : '0';
			PlayerPrefs.SetString(key, new string(s));
		}
	}
}
