using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The achievements of the data file Resources/achievements (name, Globals counter, maximum,
/// incremental or oneshot), each watched through an ObservableRoot over its Globals counter.
/// </summary>
public class AchievmentPlayerPref
{
	/// <summary>
	/// One achievement: its counter's value, its maximum, and onComplete, raised once when a
	/// change brings the counter to the maximum.
	/// </summary>
	public class ObservableRoot
	{
		public int maximum;
		public bool incremental;
		public event Action onComplete = delegate () { };
		string counter;
		int index = -1;
		bool completed;

		public ObservableRoot(string _counter, int _maximum, bool _incremental)
		{
			maximum = _maximum;
			incremental = _incremental;
			counter = _counter;
			if (counter.EndsWith("]"))
			{
				index = int.Parse(counter.Substring(counter.IndexOf('[') + 1).TrimEnd(']'));
				counter = counter.Substring(0, counter.IndexOf('['));
			}
			completed = getval() >= maximum;
			object pref = Field();
			if (pref is PlayerPreference)
				((PlayerPreference)pref).addOnChange(Check);
			else
				((PlayerPreferenceArrayIntPackaged)pref).addOnChange(Check);
		}

		object Field()
		{
			return typeof(Globals).GetField(counter).GetValue(Globals.I);
		}

		public int getval()
		{
			object pref = Field();
			if (index >= 0)
				return ((PlayerPreferenceArrayIntPackaged)pref)[index];
			return ((PlayerPreference)pref).val;
		}

		void Check()
		{
			if (completed || getval() < maximum)
				return;
			completed = true;
			onComplete();
		}
	}

	static AchievmentPlayerPref _shared;
	Globals owner;
	Dictionary<string, string[]> definitions = new Dictionary<string, string[]>();
	Dictionary<string, ObservableRoot> roots = new Dictionary<string, ObservableRoot>();

	/// <summary>
	/// Made again when the scene's Globals changes, so the roots watch the counters in use.
	/// </summary>
	public static AchievmentPlayerPref shared
	{
		get
		{
			if (_shared == null || _shared.owner != Globals.I)
				_shared = new AchievmentPlayerPref();
			return _shared;
		}
	}

	AchievmentPlayerPref()
	{
		owner = Globals.I;
		TextAsset ta = (TextAsset)Resources.Load("achievements", typeof(TextAsset));
		foreach (string line in ta.text.Split('\n'))
		{
			string[] f = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (f.Length == 4 && !f[0].StartsWith("#"))
				definitions[f[0]] = f;
		}
	}

	public ObservableRoot getAchiev(string name)
	{
		ObservableRoot r;
		if (!roots.TryGetValue(name, out r))
		{
			string[] f = definitions[name];
			r = new ObservableRoot(f[1], int.Parse(f[2]), f[3] == "incremental");
			roots[name] = r;
		}
		return r;
	}
}
