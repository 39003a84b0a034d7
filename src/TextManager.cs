using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The texts of the game by key, read on first use from Resources/strings, one "key=text" a line;
/// "\n" in a text is a line break.
/// </summary>
public class TextManager
{
	static Dictionary<string, string> _translate;

	public static Dictionary<string, string> translate
	{
		get
		{
			if (_translate == null)
			{
				_translate = new Dictionary<string, string>();
				TextAsset ta = (TextAsset)Resources.Load("strings", typeof(TextAsset));
				foreach (string line in ta.text.Split('\n'))
				{
					int eq = line.IndexOf('=');
					if (eq > 0)
						_translate[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).TrimEnd('\r').Replace("\\n", "\n");
				}
			}
			return _translate;
		}
	}
}
