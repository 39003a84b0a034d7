using System;
using UnityEngine;

/// <summary>
/// A date and time saved in PlayerPrefs under key as its ticks; DateTime.MinValue until first
/// written.
/// </summary>
[Serializable]
public class PlayerPreferenceDateTime
{
	public string key;

	public DateTime val
	{
		get
		{
			long ticks;
			return long.TryParse(PlayerPrefs.GetString(key, ""), out ticks) ? new DateTime(ticks) : DateTime.MinValue;
		}
		set { PlayerPrefs.SetString(key, value.Ticks.ToString()); }
	}
}
