using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// What the back key does on a screen: UIManager.Back invokes the current screen's vnt.
/// </summary>
public class BackButton : MonoBehaviour
{
	public UnityEvent vnt;
}
