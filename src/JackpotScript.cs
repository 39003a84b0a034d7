/*
 * Shows a shared jackpot pot and lets the player add coins to it. While the object is enabled, a
 * coroutine polls a remote value every five seconds and raises the pot to the larger of the local
 * and remote amounts. Each AddButton prices itself as a percentage of the current coin balance,
 * and AddMoney moves that price from coins into the pot, then reprices every button. Every
 * assignment to amount starts an animated count from the old value to the new one.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class AddButton {
	public Text priceT;
	public int percentage;
	[HideInInspector]public int price;
	public void Set() {
		// The price is the floor of percentage% of coins, so 25% of 130 coins is 32; a percentage
		// of 0 or less gives a fixed 10.
		price = percentage > 0 ? Mathf.FloorToInt (percentage * Globals.I.coins.val / 100f) : 10;
		priceT.text = price.ToString ();
	}
}
public class JackpotScript : MonoBehaviour {
	public AddButton[] Buttons;
	public AdvancedButton AddButton;
	public GameObject AddPopUp;
	public Text PotAmount;
	public Text tofade;
	public int _max;
	int _a;
	int amount { get { return _a; } 
		set {
			int prevAmount = _a;
			_a = value;
			StartCoroutine(LerpCoins(_a, _a-prevAmount, PotAmount, 0.5f));
		}
	}


	IEnumerator addRandomRoutine;

	void OnEnable () {
		// When _a is already 0, this starts LerpCoins with s of 0, which ends at once, so the line
		// below sets the label.
		amount = 0;
		PotAmount.text = "<color=#FEB7B6>" + amount.ToString () + "</color>/" + _max;
		addRandomRoutine = CheckJackpot();
		StartCoroutine (addRandomRoutine);
		// Adding needs more than 10 coins; exactly 10 leaves the button disabled and its label
		// faded to half alpha.
		AddButton.interactable = Globals.I.coins.val > 10;
		tofade.color = AddButton.interactable ? Color.white : new Color(1f, 1f, 1f, 0.5f);
	}
	void OnDisable () {
		// Stopping the stored routine ends polling; OnEnable creates a fresh one each time.
		StopCoroutine (addRandomRoutine);
	}

	public void OpenPopUp() {
		AddPopUp.SetActive (true);
		foreach (AddButton a in Buttons)
			a.Set ();
	}
	public void ClosePopUp() {
		AddPopUp.SetActive (false);
	}
	public void AddMoney (int bi) {
		amount += Buttons [bi].price;
		FunTracker.Track (Buttons [bi].price);
		Globals.I.coins.val -= Buttons [bi].price;
		foreach (AddButton a in Buttons)
			a.Set ();
		AddButton.interactable = Globals.I.coins.val > 10;
		tofade.color = AddButton.interactable ? Color.white : new Color(1f, 1f, 1f, 0.5f);
		ClosePopUp ();
	}

	IEnumerator CheckJackpot() {
		while (true) {
			WWW www = new WWW ("http://jackpot.gamestudio.example/cagnote/index.html");
			yield return www;
			int pot;
			if (string.IsNullOrEmpty (www.error) && int.TryParse (www.text, out pot))
				amount = Mathf.Max (amount, pot);
			yield return new WaitForSeconds (5);
		}
	}
	public IEnumerator LerpCoins(int toupdate, int s, Text t, float waittime = 0f) {
		// s is the change in the pot; with no change there is nothing to animate.
		if (s == 0) yield break;
		t.text = "<color=#FEB7B6>" + (toupdate-s).ToString () + "</color>/" + _max;
		if (waittime > 0f)
			yield return new WaitForSeconds (waittime);
		else 
			yield return new WaitForEndOfFrame ();
		SoundEventManager.I.PlayLoop (AudioCollection.I.sfx_coins);
		float _d = 0f;
		int previous = toupdate - s;
		
		while (_d < 1f) {
			_d += Time.deltaTime;
			t.text = "<color=#FEB7B6>" + Mathf.CeilToInt(Mathf.Lerp (previous, toupdate, _d)).ToString() + "</color>/" + _max;
			yield return new WaitForFixedUpdate ();
		}
		SoundEventManager.I.StopLoop (AudioCollection.I.sfx_coins);
	}

}
