/*
 * Runs a game session in either classic mode, using the Challenge component, or arcade mode, using
 * the Arcade component, through the shared AbstractMode reference. StartChallenge and StartArcade
 * first write the mode to Globals.I.mode, and NewGame then picks the matching component, so that
 * order is required. While neither over nor paused is set, Update forwards each frame to
 * mode.Loop. Win, Lost and ArcadeLost set over to stop the loop, update saved progress and coins
 * in Globals, and hand off to UIManager. The hint, pause and tutorial calls check the same
 * started, paused, over and hintPlaying flags.
 */
using UnityEngine;
using System;
using System.Collections;

using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Advertisements;

//Contrôle le déroulement de la partie
public class GameScript : MonoBehaviour
{
    static private GameScript _I;
    static public GameScript I
    {
        get
        { 
            if (_I == null)
                _I = FindObjectOfType<GameScript>();
            return _I;
        }
    }

    /// <summary>
    /// Set to the Challenge component in Start and replaced by NewGame according to Globals.I.mode.
    /// </summary>
    public AbstractMode mode;

    public bool started, paused, hintPlaying,skipped;
    /// <summary>
    /// Starts true so Update does not call mode.Loop before a game has begun.
    /// </summary>
    public bool over = true;

    public float soundt; //Timer lorsqu'on perd le son, retrouvé quand on change de niveau

    #region annonces de base

    // Use this for initialization
    public void Start()
    {
        mode = GetComponent<Challenge>();
    }

    #endregion

    /// <summary>
    /// The previous mode's level is cleared before NewGame builds a new one; s is kept in skipped
    /// until the next win, loss or restart.
    /// </summary>
    static public void StartChallenge(bool s = false)
    {
        Globals.I.mode = Enums.Mode.CLASSIC;
        if (I.mode != null)
            I.mode.ClearLevel();
        I.skipped = s;
        I.NewGame();
    }
    public void StartArcade()
    {
        Globals.I.mode = Enums.Mode.ARCADE;
        if (this.mode != null)
            mode.ClearLevel();
		AnimationManager.I.HomeToArcade();
		NewGame();
    }
    public void NewGame()
    {
        UIManager.Init();
        over = paused = false;
        started = true;
        // The ternary needs the casts because Challenge and Arcade are different types; both are
        // used as AbstractMode here.
        mode = Globals.I.mode == Enums.Mode.CLASSIC ? (AbstractMode)GetComponent<Challenge>() : (AbstractMode)GetComponent<Arcade>();
        mode.Init();
        // gs is assigned after Init returns, so Init cannot rely on it being set by this call.
        mode.gs = this;
    }
    public void NextLevel()
    {          
        Globals.I.LevelNum++;
        // Reaching maxLevel shows the win end screen and returns before any unlock or animation.
        if (Globals.I.LevelNum >= Globals.I.maxLevel)
        {
            UIManager.I.currentUI = UIManager.I.WinUI;
            UIManager.I.GoTo(UIManager.I.EndScreen);
            return;
        }

        //Nouvelle page
        if (Globals.I.LevelNum / 20 > UIManager.I.current_pack)
        {
            UIManager.I.current_pack++;
            Globals.I.unlocked_packed[UIManager.I.current_pack] = true;
            if (Globals.I.skipAnims.val)
                AnimationManager.I.SkipNextPlanetAnim();
            else
                StartCoroutine(CallNextPackAnim());
        }
        else
        {
            // Invoke finds the method by its string name, so renaming CallAnim breaks this call.
            Invoke("CallAnim", 1f);
        }
        UIManager.I.WinUI.SetActive(false);
        AnimationManager.I.StartMusic(soundt);
    }
    void CallAnim()
    {
        AnimationManager.I.LaunchNextAnim();
    }

    /// <summary>
    /// The steps are timed: 1.25 s before the camera moves, 1.5 s before the planet transition, and
    /// the transition's own duration before returning to the game view.
    /// </summary>
    IEnumerator CallNextPackAnim()
    {
        yield return new WaitForSeconds(1.25f);
        AnimationManager.I.mainCam.Move(new Vector3(0, 280f, 588.3f), Quaternion.Euler(new Vector3(16.7f, 180,0)), 60);
        yield return new WaitForSeconds(1.5f);
        AnimationManager.I.NextPlanet(true, false);
        yield return new WaitForSeconds(AnimationManager.I.PlanetTransition_Duration);
        AnimationManager.I.HomeToGame();
    }

    public void CenterCamera()
    {
        mode.CenterCamera();
    }
    public void ChangeFOV()
    {
        GetComponent<Challenge>().NewFOV();
    }

    public void Restart(bool fromGame)
    {
        mode.Restart(fromGame);
        over = paused = skipped = false;
        started = true;
        UIManager.Init();
    }


    void Update()
    {
        // While the win screen is shown, each click counts the BubbleBlast-tagged objects within
        // 70 screen pixels of the pointer into victorydance. Only clicks made while the counter is
        // still 0 count, but several nearby bubbles can each add 1 on the same click.
        if (over &&
            Input.GetMouseButtonDown(0) &&
            UIManager.I.WinUI.activeSelf &&             
            !AnimationManager.I.animating &&
            Globals.I.victorydance.val == 0)
        {
			// cancel if over UI button
			if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
				return;
            
			Vector2 inputV2 = Input.mousePosition;

			GameObject[] allBubbles = GameObject.FindGameObjectsWithTag("BubbleBlast");
            
            foreach (GameObject g in allBubbles) 
            {
                Vector2 bubblePosV2 = Camera.main.WorldToScreenPoint(g.transform.position);
				if (Vector2.Distance(bubblePosV2, inputV2) < 70f)
				{
					Globals.I.victorydance.val++;
				}
            }
        }
        if (this.over || this.paused)
            return;
        mode.Loop();
    }

    #region solution
    public void AskHint(bool fromVideo)
    {
        if (hintPlaying || paused)
            return;

        // Hints from a video skip the free-hint bookkeeping below.
        if (fromVideo)
        {
            StartCoroutine(HintRoutine());
            return;
        }

        //Solution gratuite
        Globals.I.askedSolution[Globals.I.LevelNum] = true;
        Globals.I.solutions_used.val++;

        // Counts a second free hint within two hours. For example, a hint 90 minutes after the
        // previous one increments the counter; one 3 hours later does not.
        if (DateTime.Now - Globals.I.lastSolution.val < new TimeSpan(2, 0, 0))
            Globals.I.twosolutions_2hours.val++; // for an achievement

        Globals.I.lastSolution.val = DateTime.Now;
        mode.Track("hint/yes", String.Empty);
        StartCoroutine(HintRoutine());
    }

    /// <summary>
    /// hintPlaying blocks further hints, pausing and interaction from before the 1 s delay until
    /// the mode's hint routine finishes.
    /// </summary>
    IEnumerator HintRoutine()
    {
        hintPlaying = true;
        yield return new WaitForSeconds(1f);
        yield return StartCoroutine(mode.hintRoutine());
        hintPlaying = false;
    }
    #endregion


    public void Win(bool fromsol, int coins)
    {
        // start transition
        Camera.main.GetComponent<LerpObject>().Move(60);

        // disable game
        over = true;

        AnimationManager.I.TriggerGetOut();

        // unlock levels
		Globals.I.lastUnlocked.val = Mathf.Max(Globals.I.lastUnlocked.val, Globals.I.LevelNum + 1);
		// True when lastUnlocked % 20 equals 19. For example, 39 unlocks the pack after the
		// current one.
		if((Globals.I.lastUnlocked.val)%20+1 == 20)
			Globals.I.unlocked_packed[UIManager.I.current_pack + 1] = true;

        // A win reached through a solution earns no coins and does not mark the level finished.
        if (Globals.UseCoins && !fromsol)
            Globals.I.coins.val += coins;

        this.skipped = false;
        started = false;

        if (!fromsol) 
        {
			Globals.I.finished_level[Globals.I.LevelNum] = true;
		}
        UIManager.Win(fromsol ?0 : coins);

        // After level 5, every fifth win shows the rate prompt and resets the count.
        if (Globals.I.showAsk4Rate.val && Globals.I.LevelNum > 5)
        {
            Globals.I.countGame.val++;
            if (Globals.I.countGame.val >= 5)
            {
                FindObjectOfType<Ask4RateScript>().Show();
                Globals.I.countGame.val = 0;
            }
        }
    }

    public void Lost()
    {
        //Challenge perdu
        over = true;
        this.skipped = false;
        started = false;
        UIManager.LostChallenge(0);
		UIManager.I.ActivateRetry(false);
    }
    /// <summary>
    /// The arcade score is added directly as coins when coins are enabled, and the arcade alert is
    /// turned off.
    /// </summary>
    public void ArcadeLost()
    {
        //Arcade perdu
        over = true;
        started = false;
        int coins = GetComponent<Arcade>().GetScore();
		GetComponent<Arcade>().alert = false;

        if (Globals.UseCoins)
            Globals.I.coins.val += coins;
        UIManager.LostArcade(coins);
    }

    public void Pause(bool p)
    {
        //NE PAS PAUSE SI PAS COMMENCÉ OU UI OUVERT
        if (!started || ((!paused && UIManager.I.IsUIOpen()) || hintPlaying || over || UnityAdsManager.I.PopUp.activeSelf))
            return;

        // Pausing is refused while the mode is about to win or lose; unpausing is not affected.
        if (this.mode != null && this.mode.GoingToWinOrLost() && p)
            return;

        paused = p;
        UIManager.Pause(paused);
        mode.Pause(paused);
        // In arcade mode the alert is saved to wasAlert and turned off during the pause, then
        // restored on resume.
        if (Globals.I.mode == Enums.Mode.ARCADE)
        {
            if (p)
            {
				wasAlert = GetComponent<Arcade>().alert;
				GetComponent<Arcade>().alert = false;
            }
            else
				GetComponent<Arcade>().alert = wasAlert;
        }
    }

    public bool CanInteract()
    {
        return !paused && !hintPlaying && !over && !UIManager.I.IsUIOpen();
    }
    public void CancelMove()
    {
        GetComponent<Challenge>().CancelAction();
    }
    public void AddMove()
    {
        GetComponent<Challenge>().AddMove();
    }
    public void SuppressLastRow()
    {
        GetComponent<Arcade>().DeleteLastRows();
    }

    public void DeleteAllSquares()
    {       
        mode.StopAllCoroutines();
        mode.ClearLevel();
    }

    IEnumerator recheckPause(bool s, float d = 0.5f)
    {
        yield return new WaitForSeconds(d);
        OnApplicationPause(s);
    }
    /// <summary>
    /// Unity passes true when the app loses focus and false when it returns. While the mode is
    /// locked with fewer than 6 cells, the same status is checked again every 0.5 s until that
    /// condition ends. A return that is not from an ad pauses the game. The ad flag is cleared only
    /// on return.
    /// </summary>
    void OnApplicationPause(bool statut)
    {
        if (mode == null)
            return;
        if (mode.locked && mode.cells.Count < 6)
        {
            StartCoroutine(recheckPause(statut, 0.5f));
            return;
        }
        if (!mode.backFromunityAds && !statut)
            Pause(true);
        if(mode.backFromunityAds){
            PluginScript.Instance.showPub(0,0,0);
        }

        if (!statut)
            mode.backFromunityAds = false;
    }

    public void PlayNextStepTuto()
    {
        // The tutorial is skipped entirely when DebugConfig.QuickLoad is set.
        if (!DebugConfig.QuickLoad)
            StartCoroutine(mode.PlayAutoTuto());
    }
    /// <summary>
    /// Keeps the arcade alert state between Pause(true) and Pause(false).
    /// </summary>
    private bool wasAlert = false;

    public void SwitchMesh()
    {
        mode.SwitchSquare();
    }



}
