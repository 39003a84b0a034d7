/*
 * Logs the object's name each time this component is enabled or disabled.
 */
using UnityEngine;

public class testenable : MonoBehaviour
{
	void OnEnable()
	{
		Debug.Log(string.Format("==={0} has been enabled ===", name));
	}

	void OnDisable()
	{
		Debug.Log(string.Format("==={0} has been disabled ===", name));
	}
}
