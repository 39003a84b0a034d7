using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Advertisements;
using System.Linq;


/// <summary>
/// UI manager.
/// </summary>
public class UIManager : MonoBehaviour {

	// ***** SINGLETON ***** //
	private static UIManager _I = null;
	/// <summary>
	/// Found lazily with FindObjectOfType and cached; if no UIManager exists it returns null and
	/// searches again on the next access.
	/// </summary>
	public static UIManager I {
		get {
			if (_I == null) {
				_I = FindObjectOfType<UIManager>();
			}
			
			return _I;
		}
	}
		
	private UI _ui = null;
	/// <summary>
	/// Cached on first successful lookup, the same way as I.
	/// </summary>
	public UI ui {
		
		get {
			if (_ui == null) {
				_ui = FindObjectOfType<UI>();
			}
			
			return _ui;
		}
	}
		
	/// <summary>
	/// Panel now shown; GoTo, ActivateGoUI, ActivateBackUI and ReturnHome all rewrite it, and Back
	/// and CanPlayPlanetMusic read it.
	/// </summary>
	public GameObject currentUI;
	/// <summary>
	/// Panel restored by ActivateBackUI; GoToPrevious does not update it, so repeated back steps
	/// return to the same panel.
	/// </summary>
	private GameObject previousUI;

	public RefAudioClip MenuMusic;

	public bool reset;
	
	[Header("Menu UIs")]
	public GameObject HomeUI;
	public GameObject QuitUI;
	public GameObject ModeUI;
	public GameObject AchievementUI;
	public GameObject LevelUI;
	public GameObject LockedPack;
	public GameObject UnlockedPack;
	public GameObject SettingsUI;
	public GameObject PlayServicesUI;
    public GameObject JackpotUI;
    public GameObject BuyPopUp;
    public GameObject EndScreen;

	// pack ui
	[Header("Home")]
	public LevelButton[] levelButtons;
	public GameObject leftArrow;
	public GameObject rightArrow;
	public int current_pack;

	public Animator playAnim;
	public Animator logoAnim;
	
	[Header("Game UIs")]
	public GameObject ChallengeUIWithCoins;
	public GameObject ChallengeUIWithoutCoins;
	public GameObject ArcadeUI;
	public GameObject LostUI;
	public GameObject ArcadeLost;
	public GameObject ChallengLost;
	public GameObject WinUI;
	public GameObject PauseUI;
	public GameObject SolutionUI;
    public GameObject RetryButton;
    public GameObject MovesPopUp;
    public Text LeftMovesText;
    public GameObject ComboLabel;
    public Text ComboText;

	public GameObject TutoUI;

    private TutoScript _tuto = null;
    /// <summary>
    /// Reads TutoUI's TutoScript once and caches it; TutoUI must carry that component.
    /// </summary>
    public static TutoScript Tuto {
        get {
            if (I._tuto == null) {
                I._tuto = I.TutoUI.GetComponent<TutoScript>();
            }

            return I._tuto;
        }
    }


	// in game
	[Header("In Game")]
	public Text[] movesLabel;
	public Text toWinCoinsLabel;
	public Text scoreLabel;
	public Image timerFill;

	public Text lostScore;

	public Text wonCoinsAmount_Challenge;
	public Text wonCoinsAmount_Arcade;
	public Text coins_Challenge;
	public Text coins_Arcade;
	
	public GameObject level_pause;

	[Header("Solution")]
	public GameObject solAvailable;
	public GameObject solNonAvailable;
	public GameObject solAlreadyUnlocked;

	public GameObject unityAdsBtn;
	public GameObject NOKunityAdsBtn;

	public bool FromFirstPlay;

	private bool retryWasActive;

    /// <summary>
    /// True on the level, achievement or jackpot menu, or while any in-game HUD is active.
    /// </summary>
    public static bool CanPlayPlanetMusic {
        get {
            bool res = I.currentUI == I.LevelUI
				|| I.currentUI == I.AchievementUI
				|| I.currentUI == I.JackpotUI
				|| I.ArcadeUI.activeSelf
				|| I.ChallengeUIWithCoins.activeSelf
				|| I.ChallengeUIWithoutCoins.activeSelf;

            return res;
        }
    }

    void Start () {
		// debugging purposes
		if (DebugConfig.QuickLoad) {
			Globals.I.LevelNum = 0;

			I.HomeUI.SetActive(false);
			AnimationManager.I.HomeToGame();
			AnimationManager.I.SkipAnim();
			GameScript.StartChallenge(false);

			return;
		}

		// The first pack is always unlocked, whatever the saved data says.
		Globals.I.unlocked_packed[0] = true;
		
		HomeUI.SetActive(true);
		currentUI = HomeUI;
		// QuitUI as the previous panel means going back from home opens the quit screen through
		// ActivateBackUI.
		previousUI = QuitUI;
		// Integer division by 20 maps the last unlocked level to a pack index, capped at the last
		// pack: lastUnlocked 45 gives pack 2 unless maxPack is 2 or less.
		current_pack = Mathf.Min(Globals.I.lastUnlocked.val/20, Globals.I.maxPack-1);
		rightArrow.SetActive(current_pack < Globals.I.maxPack-1 && current_pack < Globals.I.maxPack-1);

		// When the rating prompt is enabled, every tenth home start shows it and resets the
		// counter.
		if (Globals.I.showAsk4Rate.val) {
			Globals.I.countHome.val++;
			if (Globals.I.countHome.val >= 10) {
				FindObjectOfType<Ask4RateScript>().Show();
				Globals.I.countHome.val = 0;
			}
		}

		// analytics
		Track("home");
	}

	public void ResetCurrentPack() {
		current_pack = Mathf.Min(Globals.I.lastUnlocked.val/20, Globals.I.maxPack-1);
	}

	public void StopMusic() {
		SoundEventManager.I.StopLoop(MenuMusic, -1f);
	}

	public void StartMusic() {
		// Starts the menu loop only if it is not already playing, so calling this repeatedly does
		// not restart the track.
		if (!SoundEventManager.I.findcfg(MenuMusic).isPlaying) {
			SoundEventManager.I.PlayLoop(MenuMusic,0,0);
		}
	}
	
	public void GoTo(GameObject go) {
		previousUI = currentUI;
		currentUI = go;
		
		// The old panel is hidden immediately, while the new one appears only when ActivateGoUI
		// runs one second later.
		previousUI.SetActive(false);

		// first play
		if (currentUI == ModeUI && Globals.I.lastUnlocked.val == 0) {
			Globals.I.mode = Enums.Mode.CLASSIC;
			Globals.I.LevelNum = 0;
			AnimationManager.I.HomeToGame();
			FromFirstPlay = true;
			StopMusic();
			return;
		}
		else if (currentUI == ModeUI && Globals.I.lastUnlocked.val < 6) {
			// With fewer than six levels unlocked the mode screen is replaced: coming from home
			// opens the level list, from anywhere else it opens home.
			currentUI = previousUI == HomeUI ? LevelUI : HomeUI;
		}

		// ActivateGoUI reads currentUI when it fires, so whatever currentUI holds one second later
		// is the panel shown.
		Invoke("ActivateGoUI",1);
	}

	public void ActivateGoUI() {
		currentUI.SetActive(true);
	}

	public void GoToPrevious() {
		currentUI.SetActive(false);
		Invoke("ActivateBackUI",1);
	}

	public void Back() {
		// Ignored while a transition animation runs; the current panel must carry a BackButton
		// whose vnt event decides where back goes.
		if (AnimationManager.I.animating) return;

		currentUI.GetComponent<BackButton>().vnt.Invoke();
	}

	public void ActivateBackUI() {
		previousUI.SetActive(true);
		currentUI = previousUI;
	}

	public void NextPack() {
		// No bound check here, so it must only be called while a next pack exists; the right arrow
		// stays visible only when the current pack is below the last and unlocked.
		current_pack++;

		AnimationManager.I.NextPlanet(Globals.I.unlocked_packed[current_pack],true);
		leftArrow.SetActive((current_pack > 0));
		
		rightArrow.SetActive((current_pack < Globals.I.maxPack - 1 && Globals.I.unlocked_packed[current_pack]));
	}


	public void PreviousPack() {
		// Stops at pack 0 so the index never goes negative.
		if (current_pack == 0) return;

		current_pack--;

		AnimationManager.I.PreviousPlanet();
		leftArrow.SetActive((current_pack > 0));
		rightArrow.SetActive((current_pack < Globals.I.maxPack - 1 && Globals.I.unlocked_packed[current_pack]));
	}
	
	public void ShowGameServices() {
		PlayServicesUI.SetActive(true);
	}

	public void HideGameServices() {
		PlayServicesUI.SetActive(false);
	}

    public void ShowBuyPopUp() {
        BuyPopUp.SetActive(true);
    }

    public void CloseBuyPopUp() {
        BuyPopUp.SetActive(false);
    }

	void Update() {
	}

	public static void Init() {
		I.HomeUI.SetActive(false);
		I.LevelUI.SetActive(false);
		I.ModeUI.SetActive(false);
		// The challenge HUD has two variants chosen by Globals.UseCoins; arcade uses its own HUD
		// and all result and pause overlays start hidden.
		I.ChallengeUIWithCoins.SetActive(Globals.I.mode == Enums.Mode.CLASSIC && Globals.UseCoins);
		I.ChallengeUIWithoutCoins.SetActive(Globals.I.mode == Enums.Mode.CLASSIC && !Globals.UseCoins);
		I.ArcadeUI.SetActive(Globals.I.mode == Enums.Mode.ARCADE);
		I.WinUI.SetActive(false);
		I.LostUI.SetActive(false);
		I.ArcadeLost.SetActive(false);
		I.ChallengLost.SetActive(false);
		I.PauseUI.SetActive(false);
	}

	public static void SetMoves(int i, int m) {
		// Arcade has no move counter, so nothing changes there; the second argument is not read.
		if (Globals.I.mode == Enums.Mode.ARCADE) return;

		foreach (Text t in I.movesLabel) {
			t.text = i.ToString();
			// Labels switch to a warning color once one move or fewer remains.
			t.color = i > 1 ? Color.white : new Color(0.9411765f,0.40784314f,0.40784314f);
		}
	}

	public static void SetToWinCoins(int i) {
		if (I.toWinCoinsLabel) {
			I.toWinCoinsLabel.text = i.ToString();
		}
	}

	public static void SetTimer(float t,float m) {
		TimeSpan ts = TimeSpan.FromSeconds(t);

		// The fill shows elapsed time as a fraction: t 15 of m 60 gives 0.75.
		I.timerFill.fillAmount = 1.0f - (t/m);
	}

	public static void SetScore(int s) {
		if (Globals.I.mode == Enums.Mode.CLASSIC) return;

		I.scoreLabel.text = s.ToString();
	}

	public static void Win(int s) {
		// The current music config is stored in GameScript.soundt before the music stops; Pause
		// later restarts music from that field.
		GameScript.I.soundt = AnimationManager.I.Getcfg();
		AnimationManager.I.StopMusic();
		SoundEventManager.I.Play(AudioCollection.I.jingle_victory, 0f);

		if (I.ChallengeUIWithCoins.activeSelf) I.ChallengeUIWithCoins.SetActive(false);
		if (I.ChallengeUIWithoutCoins.activeSelf) I.ChallengeUIWithoutCoins.SetActive(false);
		if (I.ArcadeUI.activeSelf) I.ArcadeUI.SetActive(false);
		
		I.StartCoroutine(I.PlayBubble());

		I.WinUI.SetActive(true);

		if (Globals.UseCoins) {
			// Coin rewards are shown only from level 6 on; earlier levels hide the reward box.
			if (Globals.I.LevelNum < 6) {
				I.wonCoinsAmount_Challenge.transform.parent.gameObject.SetActive(false);
			} else {
				I.wonCoinsAmount_Challenge.transform.parent.gameObject.SetActive(true);
                I.wonCoinsAmount_Challenge.text = "+" + s.ToString();
				I.wonCoinsAmount_Challenge.GetComponent<AnimCoins>().Launch();
				I.StartCoroutine(Globals.LerpCoins(Globals.I.coins.val, s, I.coins_Challenge, 3.0f));
			}
		}
	}

	public IEnumerator PlayBubble() {
		// Random.Range with ints excludes the upper bound, so 2 or 3 distinct bubble sounds play
		// in total: one before the loop and count-1 inside it.
		int count = UnityEngine.Random.Range(2,4);
		int i = 1;

		List<int> used = new List<int>();

		yield return new WaitForSeconds(0.1f);

		int r = UnityEngine.Random.Range(0,AudioCollection.I.BubbleBlast.Length);
		SoundEventManager.I.Play(AudioCollection.I.BubbleBlast[r], 0f);
		used.Add(r);

		yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f,0.5f));

		while (i++ < count) {
			// Redraws until an unused index appears, so BubbleBlast needs at least count entries
			// or this loop never ends.
			do {
				r = UnityEngine.Random.Range(0,AudioCollection.I.BubbleBlast.Length);
			} while (used.Contains(r));
			SoundEventManager.I.Play(AudioCollection.I.BubbleBlast[r], 0f);
			used.Add(r);
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f,0.5f));
		}
	}

	public static void LostChallenge(int score = 0) {
		GameScript.I.soundt = AnimationManager.I.Getcfg();
		AnimationManager.I.StopMusic();
		SoundEventManager.I.Play(AudioCollection.I.jingle_defeat, 0f);

		if (I.ChallengeUIWithCoins.activeSelf) I.ChallengeUIWithCoins.SetActive(false);
		if (I.ChallengeUIWithoutCoins.activeSelf) I.ChallengeUIWithoutCoins.SetActive(false);
		
		I.LostUI.SetActive(true);
		
		// Shows the raw score number; LostArcade writes a formatted text to the same label
		// instead.
		I.lostScore.text = score.ToString();

		I.ArcadeLost.SetActive(Globals.I.mode == Enums.Mode.ARCADE);
		I.ChallengLost.SetActive(Globals.I.mode == Enums.Mode.CLASSIC);
	}

	public static void LostArcade(int score) {
		bool newRecord = false;
		
		GameScript.I.soundt = AnimationManager.I.Getcfg();
		AnimationManager.I.StopMusic();
		SoundEventManager.I.Play(AudioCollection.I.jingle_defeat, 0f);

		I.ArcadeUI.SetActive(false);
		
		I.LostUI.SetActive(true);
		

		// Only a strictly higher score counts as a new record; the best score is then stored as
		// the maximum, e.g. best 100 and score 120 store 120 and print the new-record line, while
		// score 80 prints the best-score line with 100.
		if (score > Globals.I.arcade_BestScore.val) {
			// NEW RECORD !
			newRecord = true;
		}

		Globals.I.arcade_BestScore.val = Mathf.Max(score,Globals.I.arcade_BestScore.val);
		string txt = TextManager.translate["res_score"] + ": " + score.ToString();
		txt += "\n" + (newRecord ? TextManager.translate["res_new_record"] : TextManager.translate["res_bestscore"] + (newRecord ? string.Empty : ": " + Globals.I.arcade_BestScore.val));
		I.lostScore.text = txt;

		I.ArcadeLost.SetActive(Globals.I.mode == Enums.Mode.ARCADE);
		I.ChallengLost.SetActive(Globals.I.mode == Enums.Mode.CLASSIC);

		// In arcade the final score is also the coin amount shown and animated.
		if (Globals.UseCoins) {
            I.wonCoinsAmount_Arcade.text = "+" + score.ToString();
			I.wonCoinsAmount_Arcade.GetComponent<AnimCoins>().Launch();
			I.StartCoroutine(Globals.LerpCoins(Globals.I.coins.val, score, I.coins_Arcade, 3.0f));
		}
	}

	public static void Pause(bool p) {
		I.PauseUI.SetActive(p);
		// The retry button's state is saved only when pausing, then hidden, so unpausing can bring
		// it back as it was.
		if (p) I.retryWasActive = I.RetryButton.activeSelf;
		if (p) I.RetryButton.SetActive(false);

		// Read on both pause and resume; on resume the music restarts with the config just read.
		GameScript.I.soundt = AnimationManager.I.Getcfg();
		if (p) AnimationManager.I.StopMusic();
		else AnimationManager.I.StartMusic(GameScript.I.soundt);

		if (Globals.I.mode == Enums.Mode.ARCADE) {
			I.level_pause.SetActive(false);
			I.ArcadeUI.SetActive(!p);
		}
		else {
			I.level_pause.SetActive(true);
			I.ChallengeUIWithCoins.SetActive(Globals.I.mode == Enums.Mode.CLASSIC && Globals.UseCoins && !p);
			I.ChallengeUIWithoutCoins.SetActive(Globals.I.mode == Enums.Mode.CLASSIC && !Globals.UseCoins && !p);

			// A retry button that was visible before the pause reappears one second after
			// resuming, through InvokeRetry.
			if (I.retryWasActive && !p) {
				I.Invoke("InvokeRetry", 1.0f);
			}

			int currentTuto = UIManager.Tuto.GetTutoLevel(Globals.I.LevelNum);
		}

		// analytics
		GameScript.I.mode.Track(p ? "pause" : "unpause", string.Empty);
	}

	public void InvokeRetry() {
		I.ActivateRetry(true);
	}

    public void ShowHintMove() {
        MovesPopUp.SetActive(true);
        Invoke("HideHintMove", 3.0f);
    }

    public void UpdateTextHintMove() {
        // Fills the localized template by replacing %1s with the first moves label's current text.
        LeftMovesText.text = TextManager.translate["res_leftMoves"].Replace("%1s", movesLabel[0].text);
    }

    public void HideHintMove() {
        MovesPopUp.SetActive(false);
    }

	public void ShowSolution() {
		// Refused while a hint plays, the mode is locked, or the level is ending.
		if (GameScript.I.hintPlaying || GameScript.I.mode.locked || GameScript.I.mode.GoingToWinOrLost()) return;

		SolutionUI.SetActive(true);
		// analytics
		GameScript.I.mode.Track("hint", string.Empty);

		if (Globals.I.askedSolution[Globals.I.LevelNum]) {
			solAlreadyUnlocked.SetActive(true);
			solAvailable.SetActive(false);
			solNonAvailable.SetActive(false);
		}
		else {
			// A free solution is offered once an hour: if the last one was 40 minutes ago, the
			// unavailable panel shows instead, with an ad button whose variant depends on ad
			// readiness.
			TimeSpan ts = DateTime.Now - Globals.I.lastSolution.val;
			solAvailable.SetActive(ts >= (new TimeSpan(1,0,0)));
			solNonAvailable.SetActive(ts < (new TimeSpan(1,0,0)));

			if (solNonAvailable.activeSelf) {
				unityAdsBtn.SetActive(UnityAdsManager.I.isUnityAdsReady());
				NOKunityAdsBtn.SetActive(!UnityAdsManager.I.isUnityAdsReady());
			}

			solAlreadyUnlocked.SetActive(false);
		}
	}

	public void CloseSolution() {
		// Tracks a refusal when the selected button's name contains No; a selected object must
		// exist at this point.
		if (EventSystem.current.currentSelectedGameObject.name.Contains("No")) {
			GameScript.I.mode.Track("hint/no", string.Empty);
		}

		SolutionUI.SetActive(false);
		solAvailable.SetActive(false);
		solNonAvailable.SetActive(false);
		solAlreadyUnlocked.SetActive(false);
		
		unityAdsBtn.SetActive(false);
		NOKunityAdsBtn.SetActive(false);
	}

	public void ReturnHome() {
		FromFirstPlay = false;
		Tuto.HideHand();

		if (Globals.I.mode == Enums.Mode.ARCADE) AnimationManager.I.ArcadeToHome();
		else AnimationManager.I.GameToHome();

		AnimationManager.I.ResetPlanet();

		// analytics
		GameScript.I.mode.Track("pause_home", string.Empty);

		GameScript.I.started = false;
		GameScript.I.DeleteAllSquares();

		// The active overlay becomes currentUI so GoTo hides it and records it as the previous
		// panel; the loss overlay's arcade and challenge parts are cleared first.
		if (PauseUI.activeSelf) currentUI = PauseUI;
		else if (WinUI.activeSelf) currentUI = WinUI;
		else if (LostUI.activeSelf) {
			ArcadeLost.SetActive(false);
			ChallengLost.SetActive(false);
			currentUI = LostUI;
		}
        else if (EndScreen.activeSelf) {
            currentUI = EndScreen;
        }
		
		GoTo(HomeUI);
	}

    public void ShowCombo(string key) {
        ComboLabel.SetActive(true);
        ComboText.text = TextManager.translate[key];
        // The combo label hides itself after 0.6 seconds.
        Invoke("DesactivateCombo", 0.6f);
    }

    public void DesactivateCombo() {
        ComboLabel.SetActive(false);
    }

    public void ActivateRetry(bool a) {
        RetryButton.SetActive(a);
    }

	public bool IsUIOpen() {
		return PauseUI.activeSelf || SolutionUI.activeSelf || WinUI.activeSelf || LostUI.activeSelf || UnityAdsManager.I.PopUp.activeSelf || TutoUI.activeSelf;
	}

	public void ShowPub(GameObject pub) {
		// No ad appears while the rating prompt's panel is visible.
		if (FindObjectOfType<Ask4RateScript>().animPanel.activeSelf) return;

		pub.GetComponent<AdsSprite>().enabled = true;
		pub.GetComponent<Image>().enabled = true;
	}

	public void HidePub(GameObject pub) {
		// Only objects with an AdsSprite are changed, so other objects pass through untouched.
		if (pub.GetComponent<AdsSprite>()) {
			pub.GetComponent<AdsSprite>().enabled = false;
			pub.GetComponent<Image>().enabled = false;
		}
	}

	public void ShowPub(int pub) {
		if (FindObjectOfType<Ask4RateScript>().animPanel.activeSelf) return;

		// The int overloads pass the ad slot to the native plugin instead of toggling scene
		// components.
		PluginScript.Instance.showPub(pub, 0, 0);
	}

	public void HidePub(int pub) {
		PluginScript.Instance.hidePub(pub);
	}

	public void ActivateAnimatorPlay(bool p) {
		playAnim.enabled = p;
	}

	public void Track(string s) {
		PluginScript.Instance.track(s);
	}
}
