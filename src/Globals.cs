/*
 * Singleton holding game state and persisted player preferences, including the coin balance and
 * achievement counters. Awake keeps the first instance and destroys later duplicates along with
 * their GameObjects. Start resets the current pack after cloud sync, refreshes coin labels on
 * every coin change and updates a streak of launch days. UpdateLabels animates each active coin
 * label from the last shown balance to the new one and adds the difference to the running total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class Globals : MonoBehaviour {
	public Enums.Mode mode;
	public Level level;

	public Text[] CoinsLabel;
	[SerializeField] bool use_coins;
	public int LevelNum;
	public int PackNum;
	public int maxLevel;
	public int maxPack;
	public bool isHalloween;
	public PlayerPreferenceDateTime last_full;

	[Header("ingame")]
	public PlayerPreferenceBool firstSignIn;
	public PlayerPreferenceBool showAsk4Rate;
	public PlayerPreferenceBool tutoArcade;
	public PlayerPreferenceBool skipAnims;
	public PlayerPreference countHome;
	public PlayerPreference countGame;
	public PlayerPreference currentPack;
	public PlayerPreferenceDateTime lastSolution;
	public PlayerPreferenceArrayBoolPackaged unlocked_packed;
	public PlayerPreferenceArrayBoolPackaged finished_level;
	public PlayerPreferenceFloat volume_music;
	public PlayerPreferenceFloat volume_sfx;

	///////////////////////
	// OLD ACHIEVEMENTS
	///////////////////////
	[Header("achievements incremental")]
	public PlayerPreference totalcoins;
	public PlayerPreference prevCoins;
	public PlayerPreference coins;
	public PlayerPreference lastUnlocked;
	public PlayerPreference arcade_BestScore;
	public PlayerPreference deleted_boxes_total;
	public PlayerPreference deleted_twostory_boxes;
	public PlayerPreferenceArrayIntPackaged deleted_boxes_color;
	public PlayerPreferenceArrayIntPackaged deleted_boxes_type;
	public PlayerPreference combo_total;
	public PlayerPreferenceArrayIntPackaged combo_5_more;
	public PlayerPreference arcade_line_count;
	public PlayerPreference solutions_used;
	public PlayerPreference retries_used;
	public PlayerPreference games;
	public PlayerPreference bought_packs;

	[Header("Achievements oneshot")]
	public PlayerPreferenceDateTime last_launch;
	public PlayerPreference dayinarow;
	public PlayerPreference social;
	public PlayerPreference share;
	public PlayerPreference moregames;
	public PlayerPreference newsletter;
	public PlayerPreference twosolutions_2hours;
	public PlayerPreference onlytotheright;
	public PlayerPreference eliminator;
	public PlayerPreference quick;
	public PlayerPreference alert;
	public PlayerPreference victorydance;
	public PlayerPreference replay;
	public PlayerPreference survivor;

	///////////////////////
	// NEW ACHIEVEMENTS
	///////////////////////

	public PlayerPreferenceArrayBoolPackaged reedemed_achievement;
	public PlayerPreferenceArrayBoolPackaged toreedem;
	public PlayerPreferenceArrayBoolPackaged askedSolution;
	
	///////////////////////
	 
	static Globals _I;
	public static Globals I
	{
		get {
			if(_I == null)
				_I = FindObjectOfType<Globals>();
			return _I;
		}
	}
	static int ninstance;
	void Awake()
	{
		// Every instance gets a numbered name, even a duplicate about to be destroyed, so the
		// counter counts Awake calls, not survivors.
		name = "Globals " + ++ninstance;
		if (_I != null && _I != this) {
			Destroy(this);
			Destroy (gameObject);
			return;
		}
		_I = this;
	}
	public void Start() {
		Cloud.I.OnSynchronized += UIManager.I.ResetCurrentPack;
		coins.addOnChange (UpdateLabels);
		// The streak grows only for a launch on a new calendar day within 24 hours of the last
		// one. Example: last launch 23:00, now 08:00 the next day, so it increments. A second
		// launch the same day leaves it unchanged, and a gap of 24 hours or more resets it to 0.
		if (DateTime.Now - last_launch.val < new TimeSpan (1, 0, 0, 0)) {
			if (DateTime.Now.DayOfYear != last_launch.val.DayOfYear) {
				dayinarow.val++;
			}
		} else {
			dayinarow.val = 0;
		}
		last_launch.val = DateTime.Now;
	}
	public void UpdateLabels() {
		if (!use_coins)
			return;
		foreach (Text c in CoinsLabel) {
			if(c.isActiveAndEnabled)
				StartCoroutine(LerpCoins(coins.val, coins.val-prevCoins.val, c, 0f));
		}
		// prevCoins holds the balance last shown, so the difference covers gains and spends alike;
		// spending 20 coins lowers totalcoins by 20.
		totalcoins.val += coins.val - prevCoins.val; 
		prevCoins.val = coins.val;
	}
	/// <summary>
	/// Shows toupdate - s at once, waits, then counts up to toupdate over about one second,
	/// rounding up each step. Example: toupdate 150, s 50 shows 100 and then climbs to 150.
	/// </summary>
	public static IEnumerator LerpCoins(int toupdate, int s, Text t, float waittime = 0f) {
		t.text = (toupdate-s).ToString ();
		if (waittime > 0f)
			yield return new WaitForSeconds (waittime);
		else 
			yield return new WaitForEndOfFrame ();
		// The loop sound starts only if the label is still active, but StopLoop runs at the end
		// either way.
		if (t.isActiveAndEnabled)
			SoundEventManager.I.PlayLoop (AudioCollection.I.sfx_coins);
		float _d = 0f;
		int previous = toupdate - s;
		while (_d < 1f) {
			_d += Time.deltaTime;
			t.text = Mathf.CeilToInt(Mathf.Lerp (previous, toupdate, _d)).ToString();
			yield return new WaitForFixedUpdate ();
		}
		SoundEventManager.I.StopLoop (AudioCollection.I.sfx_coins);
	}
	public static bool UseCoins{ get { return I.use_coins; } }
}
