/*
 * Drives the rate-the-app prompt. Start logs whether it appeared on the home screen or in game,
 * and in game it calls hidePub(1). Show activates the panel and fills in the app name a moment
 * later. Yes requests a rating and then closes. Close saves the never-again choice, calls
 * ReactivatePub when the win screen is up, and logs a refusal unless Yes was clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Ask4RateScript : MonoBehaviour {
	public Text AskText;
	public Toggle never;
	public GameObject animPanel;
	public Button.ButtonClickedEvent toDoClose;
	public enum enumAskButton {
		Yes = 0,
		No = 1,
		NeverAgain = 2,
		Close = 3,
		None = 4
	}

	bool clicked_yes;

	// Use this for initialization
	void Start () {		
		if (UIManager.I.currentUI == UIManager.I.HomeUI) {
			CommonAnalytics.ShowAsk4RateHome();
		} else {
			CommonAnalytics.ShowAsk4RateIngame();
            PluginScript.Instance.hidePub(1);
        }		
	}

	void UpdateText () {
		// Both casings of the placeholder become the translated app name, and the whole text is
		// upper-cased.
		AskText.text = AskText.text.Replace("%1s", TextManager.translate["app_name"]).ToUpper();
		AskText.text = AskText.text.Replace("%1S", TextManager.translate["app_name"]).ToUpper();
	}

	public void Show() { 
		animPanel.SetActive(true);
		Invoke("UpdateText", 0.01f);
	}

	public void YesClicked(){
		clicked_yes = true;
		CommonAnalytics.Ask4RateYes();
		PluginScript.Instance.rate();
		Close();
	}

	public void NeverAgainClicked(){
		SoundEventManager.I.Play(AudioCollection.I.sfx_menu_click);
	}

	public void Close(){
		// The flag is only ever cleared here: a checked never toggle clears it, and once false it
		// stays false.
		Globals.I.showAsk4Rate.val = !never.isOn && Globals.I.showAsk4Rate.val;

		animPanel.SetActive (false);
			
		if(UIManager.I.WinUI.activeSelf)
			Invoke("ReactivatePub", 1);

		if (!clicked_yes) {
			CommonAnalytics.Ask4RateNo();
			SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_menu_back);			
		}
	}
	void ReactivatePub() {
		PluginScript.Instance.showPub(1,0,0);
	}

	public void CallEnd() {
		toDoClose.Invoke();
	}

	void DestroyThis() {
		Destroy(gameObject);
	}

	void OnApplicationPause (bool pauseStatus) {
		// Close already ran from YesClicked, and clicked_yes is still set, so this second call
		// logs no refusal.
		if(clicked_yes) {
			Globals.I.showAsk4Rate.val = false;
			Close();
		}
	}
}
