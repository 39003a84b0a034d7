/*
 * Shows a player preference's value on the attached Text each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class GetPreference : MonoBehaviour {
	public ScriptFieldPlayerPreference preference;

	Text _t;
	Text t {
		get {
			if (_t == null)
				_t = GetComponent<Text> ();
			return _t;
		}
	}

	void OnEnable () {
		t.text = preference.f.val.ToString ();
	}

}
