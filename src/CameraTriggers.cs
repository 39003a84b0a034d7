/*
 * Hooks that pass camera events on to AnimationManager, GameScript or the fade object.
 */
using UnityEngine;

public class CameraTriggers : MonoBehaviour
{
	#region Fields
	public GameObject BGFade;
	#endregion

	#region Methods
	public void TriggerLook()
	{
		AnimationManager.I.TriggerLookAtUfo();
	}

	/// <summary>
	/// BGFade is hidden again by Defade, called by name 0.75 s later.
	/// </summary>
	public void TriggerFade()
	{
		BGFade.SetActive(true);
		Invoke("Defade", 0.75f);
	}

	public void Defade()
	{
		BGFade.SetActive(false);
	}

	/// <summary>
	/// The Exit trigger is set first, then the Animator is turned off.
	/// </summary>
	public void DisableAnimator()
	{
		GetComponent<Animator>().SetTrigger("Exit");
		GetComponent<Animator>().enabled = false;
	}

	public void TriggerMusic()
	{
		AnimationManager.I.StartMusic(0f);
	}

	public void UpdateFOV()
	{
		FindObjectOfType<GameScript>().ChangeFOV();
	}
	#endregion
}
