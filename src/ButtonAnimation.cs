/*
 * Switches an Animator between "Pressed", "Breathing" and "Normal" triggers in response to pointer
 * events and to the active flag. Setting active while enabled starts breathing after 0.1 s, or
 * sets Normal and turns the Animator off after 0.1 s; OnEnable makes the same choice. Presses are
 * ignored while an attached LevelButton is LOCKED.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonAnimation : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
	#region Fields
	LevelButton _b;

	bool _ac;

	bool on;

	public Animator a;
	#endregion

	#region Properties
	LevelButton b
	{
		get
		{
			if (_b == null)
			{_b = GetComponent<LevelButton>();}
			return _b;
		}
	}

	public bool active
	{
		get{ return _ac;}
		set
		{
			_ac = value;
			if (_ac == true && isActiveAndEnabled)
			{
				Invoke("Breathe", 0.1f);
			}
			else if (isActiveAndEnabled)
			{
				a.SetTrigger("Normal");
				Invoke("DisableAnim", 0.1f);
			}
		}
	}
	#endregion

	#region Methods
	void OnEnable()
	{
		if (active == true)
		{
			Invoke("Breathe", 0.1f);
		}
		else
		{
			a.SetTrigger("Normal");
			Invoke("DisableAnim", 0.1f);
		}
	}

	public void Breathe()
	{
		// active may be cleared during the 0.1 s delay, so it is checked again here.
		if (active == false) return;
		a.enabled = true;
		a.SetTrigger("Breathing");
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (b != null && b.state == LevelButton.ButtonState.LOCKED) return;
		on = true;
		a.enabled = true;
		a.SetTrigger("Pressed");
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (b != null && b.state == LevelButton.ButtonState.LOCKED) return;
		on = false;
		if (active)
		{
			a.SetTrigger("Breathing");
		}
		else
		{
			a.SetTrigger("Normal");
			Invoke("DisableAnim", 0.1f);
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		// on is set by a press here and cleared only on exit, so a release with no earlier press
		// does nothing.
		if (!on) return;
		if (b != null && b.state == LevelButton.ButtonState.LOCKED) return;
		a.enabled = false;
		a.SetTrigger("Pressed");
	}

	public void DisableAnim()
	{
		a.enabled = false;
	}
	#endregion
}
