using UnityEngine;

/// <summary>
/// The danger line of the arcade board; alert is on while the stack is above it.
/// </summary>
public class ArcadeLine : MonoBehaviour
{
	public bool alert;
}
