/*
 * Hooks that pass UFO events on to AnimationManager, FXManager, SoundEventManager and the tutorial
 * Challenge.
 */
using UnityEngine;

public class UfoTriggers : MonoBehaviour
{
	#region Methods
	public void TriggerSquares()
	{
		AnimationManager.I.TriggerSquareAnim();
	}

	public void TriggerLight()
	{
		FXManager.PlayLight(false);
	}

	public void TriggerLightNext()
	{
		FXManager.PlayLight(true);
	}

	public void TriggerSound()
	{
		// The volume multiplier is set before playing so this sound plays at 0.3 of its level.
		SoundEventManager.I.findcfg(AudioCollection.I.square_falling_light).globalMulVolume = 0.3f;
		SoundEventManager.I.Play(AudioCollection.I.square_falling_light, 0f);
	}

	public void GoBack()
	{
		AnimationManager.I.UFOAway();
	}

	public void Disable()
	{
		GetComponent<Animator>().enabled = false;
		// Turns off this Animator now and, 3.5 s later, asks AnimationManager to turn off its
		// animators.
		Invoke("Invocation", 3.5f);
	}

	void Invocation()
	{
		AnimationManager.I.DisableAnimators();
	}

	public void UpdateFOV()
	{
		FindObjectOfType<GameScript>().ChangeFOV();
	}

	public void CheckifTuto()
	{
		// The tutorial check runs only in TUTO mode.
		if (Globals.I.mode == Enums.Mode.TUTO)
		{FindObjectOfType<Challenge>().CheckTuto();}
	}
	#endregion
}
