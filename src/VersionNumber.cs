using UnityEngine;

/// <summary>
/// Shows the application version in a UI Text on start.
/// </summary>
public class VersionNumber : MonoBehaviour {

	// Use this for initialization
	void Start () {
		GetComponent<UnityEngine.UI.Text>().text = Application.version;
	}
}
