/*
 * Moves a tutorial hand cursor between two anchored positions. It either makes one fast pass and
 * then hides, or loops slowly from start to end, and it holds still while the game is paused or
 * the UI is animating.
 */
using UnityEngine;

public class CursorScript : MonoBehaviour {
	public Vector3 _start;
	public Vector3 _end;
	float _d;
	bool _once;
	bool _playing;
	RectTransform _rt;
	RectTransform rt
	{
		get{
			if (_rt == null)
				_rt = GetComponent<RectTransform> ();
			return _rt;
		}
	}
	UI __ui;
	UI _ui
	{
		get{
			if (__ui == null)
				__ui = FindObjectOfType<UI> ();
			return __ui;
		}
	}

	public void DisplayHandOnce(Vector2 _s, Vector2 _e) {
		rt.anchoredPosition = _s;
		_start = _s;
		_end = _e;
		_d = 0f;
		_once = true;
		_playing = true;
	}

	public void DisplayHandLoop(Vector2 _s, Vector2 _e) {
		rt.anchoredPosition = _s;
		_start = _s;
		_end = _e;
		_d = 0f;
		_once = false;
		_playing = true;
	}

	void Update() {
		if (!_playing || GameScript.I.paused || _ui.inAnim)
			return;
		// A level without a tutorial (-1) hides the cursor, but the movement step below still runs
		// this frame.
		if (UIManager.Tuto.GetTutoLevel (Globals.I.LevelNum) == -1) {
			gameObject.SetActive (false);
		}
		// At 4.75 per second a single pass takes about 0.21 s, while a looping pass at 1.25 takes
		// 0.8 s before restarting from the start.
		_d+= Time.deltaTime * (_once ? 4.75f : 1.25f);
		rt.anchoredPosition = Vector2.Lerp(_start, _end, _d);
		if(_d > 1f)
			if (_once) {
				_playing = false;
				gameObject.SetActive (false);
			} else 
			{
				_d = 0f;
			}
	}
}
