using System;

/// <summary>
/// Names a PlayerPreference field of Globals; f is that field of Globals.I.
/// </summary>
[Serializable]
public class ScriptFieldPlayerPreference
{
	public string fieldName;

	public PlayerPreference f
	{
		get { return (PlayerPreference)typeof(Globals).GetField(fieldName).GetValue(Globals.I); }
	}
}
