/*
 * Represents one level slot in a pack grid. Its level index comes from its sibling position and is
 * shown one-based. Setting state swaps the background sprite, lock icon, text outlines and
 * ButtonAnimation for locked, available or selected. Launch on a locked button plays a blocked
 * sound, shows a message and wobbles the lock; otherwise it sets classic mode, computes the global
 * level number and starts the home-to-game transition.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelButton : MonoBehaviour {
	public enum ButtonState
	{
		LOCKED,
		AVAILABLE,
		SELECTED,
	}
	[SerializeField]protected Image _Background;
	[SerializeField]protected Image _Locked;
	[SerializeField]protected Text _Level;
	/// <summary>
	/// Needs at least three sprites, indexed by state: 0 locked, 1 available, 2 selected.
	/// </summary>
	[SerializeField]protected Sprite[] Sprites;
	[SerializeField]protected Color _tcolor;

	public Image _Check;

	ButtonState _state;
	public AnimationCurve giggle_curve;

	public ButtonState state
	{
		get{
			return _state;
		}
		set{
			_state = value;
			switch (_state)
			{			
			// The locked case leaves the outlines as they were.
			case ButtonState.LOCKED:
				_Background.sprite = Sprites[0];
				_Level.enabled = false;
				_Locked.enabled = true;
				GetComponent<ButtonAnimation>().active = false;
				break;
			case ButtonState.AVAILABLE:
				_Background.sprite = Sprites[1];
				_Level.enabled = true;
				foreach (Outline o in outlines)
					o.enabled = false;
				_Locked.enabled = false;
				GetComponent<ButtonAnimation>().active = false;
				break;
			case ButtonState.SELECTED:
				_Background.sprite = Sprites[2];
				_Level.enabled = true;
				foreach (Outline o in outlines)
					o.enabled = true;
				_Locked.enabled = false;
				GetComponent<ButtonAnimation>().active = true;
				break;
			}
		}
	}

	int _l;

	public int level 
	{
		get{ return _l;}
		set{ 
			_l = value;
			_Level.text = (_l+1).ToString ();
		}
	}

	Outline[] o;
	/// <summary>
	/// The outlines are fetched from the level text once and cached.
	/// </summary>
	Outline[] outlines {
		get { 
			if (o == null) {
				o = _Level.GetComponents<Outline>();				
			}
			return o;
		}
	}

	// Use this for initialization
	void Start () {
		// Name and level both come from the sibling index, so child order must match level order:
		// the first child is level 0, labelled 1.
		name = transform.GetSiblingIndex().ToString();
		level = transform.GetSiblingIndex ();
	}

	void OnDisable () {
	}		

	public void Launch () {
		if (state == ButtonState.LOCKED) {
			SoundEventManager.I.Play(AudioCollection.I.sfx_menu_blocked);
			FindObjectOfType<AchievementScroll>().DisplayMessage("res_level_blocked");
			StartCoroutine(GiggleLock());
			return;
		}
		
		Globals.I.mode = Enums.Mode.CLASSIC;
		// Each pack holds 20 levels, so index 4 in pack 2 gives level number 44.
		Globals.I.LevelNum = level + UIManager.I.current_pack*20;
		
		AnimationManager.I.HomeToGame();
		
		UIManager.I.LevelUI.SetActive(false);	
	}
	IEnumerator GiggleLock() {
		Transform t = transform.GetChild(0);
		float _d = 0f;
		while (_d < 1f) {
			_d += Time.deltaTime;
			// Swings the first child between 15 and -15 degrees around z along giggle_curve for
			// about one second; the angle is set absolutely, so it ends wherever the curve ends.
			t.transform.eulerAngles = Vector3.Lerp(new Vector3(0,0,15), new Vector3(0,0,-15), giggle_curve.Evaluate(_d));
			yield return new WaitForEndOfFrame();
		}
	}

}
