/*
 * Plays the menu click sound whenever the pointer is released over this object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SliderSound : MonoBehaviour, IPointerUpHandler {

	public void OnPointerUp (PointerEventData eventData)
	{
		SoundEventManager.I.Play(AudioCollection.I.sfx_menu_click);
	}
}
