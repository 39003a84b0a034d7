using UnityEngine;

/// <summary>
/// The UI root; inAnim is true while a UI transition plays.
/// </summary>
public class UI : MonoBehaviour
{
	public bool inAnim;
}
