/*
 * Each frame, enables the button, its image and any animator only while an ad is ready. The
 * components are fetched on first use and cached.
 */
using UnityEngine;

public class UnityAdDisable : MonoBehaviour {

	AdvancedButton _b;
	UnityEngine.UI.Image _i;
	Animator _a;
	AdvancedButton b {
		get{
			if(_b == null)
				_b = GetComponent<AdvancedButton>();
			return _b;
		} set{_b = value;}
	}
	UnityEngine.UI.Image i {
		get{
			if(_i == null)
				_i = GetComponent<UnityEngine.UI.Image>();
				return _i;
		} set{_i = value;}
	}
	Animator a {
		get{
			if(_a == null)
				_a = GetComponent<Animator>();
			return _a;
		} set{_a = value;}
	}
	void Update ()
	{
		b.enabled = UnityAdsManager.I.isUnityAdsReady();
		i.enabled = UnityAdsManager.I.isUnityAdsReady();
		if(a != null)
			a.enabled = UnityAdsManager.I.isUnityAdsReady();
	}
}
