/*
 * Turns a horizontal swipe of more than 50 pixels into pack navigation: a rightward swipe goes
 * back, and a leftward swipe advances.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelSelectorSlide : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

	Vector3 begin_pos,end_pos;

	public void OnPointerDown(PointerEventData eventData)
	{
		begin_pos = eventData.position;
	}
	public void OnPointerUp(PointerEventData eventData)
	{
		if(AnimationManager.I.animating)return;
		end_pos = eventData.position;
		if(Mathf.Abs(end_pos.x - begin_pos.x)>50)
		{
			SoundEventManager.I.Play(AudioCollection.I.sfx_menu_slide);
			if(begin_pos.x < end_pos.x)
			{
				UIManager.I.PreviousPack();
			} else {
				// Advancing is limited to one pack past lastUnlocked/20 and stays below maxPack;
				// lastUnlocked 45 gives 2, so packs up to 3 can be reached.
				if(UIManager.I.current_pack+1 <= (Globals.I.lastUnlocked.val / 20)+1
				   && UIManager.I.current_pack+1 < Globals.I.maxPack)
					UIManager.I.NextPack();
			}
		}
	}
}
