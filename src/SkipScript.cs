using UnityEngine;

/// <summary>
/// Caches its CanvasGroup and resets factor each time it is enabled.
/// </summary>
public class SkipScript : MonoBehaviour {

	CanvasGroup _cg;
	CanvasGroup cg {
		get{
			if(_cg == null)
				_cg = GetComponent<CanvasGroup>();
			return _cg;
		}
	}
	public AnimationCurve anim;

	void OnEnable()
	{
		factor = 0f;
	}
	float factor;
	// Update is called once per frame
	void Update () {
	}
}
