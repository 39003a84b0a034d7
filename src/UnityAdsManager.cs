/*
 * Offers rewarded ads in exchange for in-game help or coins and routes the outcome back to the
 * game. Each AskFor method opens the popup, records the request in asked, starts waitfortext to
 * fill the texts, and rebinds videoOK and videoNOK; SeeForSolution and AskForUnlockPack skip the
 * popup and go straight to Yes. Yes shows the ad with continueAds as its callback, which runs
 * videoOK on a finished view and No(false), hence videoNOK, on a skip or failure. pieces_count,
 * shared by the coin requests, No and AddCoins, sets the coin reward.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UnityEngine.Events;

public class UnityAdsManager : MonoBehaviour
{
    public Text label;
    public GameScript gs;
    public GameObject PopUp;
    public GameObject LightBG;
    public GameObject DarkBG;
    public Text Title;
    public Text NoButton;

    public enum AskFor
    {
        CANCELMOVE,
        SUPPRESSLINE,
        ONEMOREMOVE,
        COINS,
        MORECOINS,
        UNLOCKPACK,
        SEESOLUTION
    }

    public AskFor asked;

    /// <summary>
    /// Each request rebinds these, so only the latest request's handlers run; starting from an
    /// empty delegate means invoking them never hits null.
    /// </summary>
    private event System.Action videoOK = delegate () { };
    private event System.Action videoNOK = delegate () { };
    private int videoAvailable = 3;
    #region Singleton

    static UnityAdsManager _I;

    /// <summary>
    /// Looks the component up in the scene on first use and caches it; if none exists it stays null
    /// and the search repeats on the next access.
    /// </summary>
    public static UnityAdsManager I
    {
        get
        {
            if (_I == null)
            {
                _I = FindObjectOfType<UnityAdsManager>();
            }
            return _I;
        }
    }

    #endregion
    public void initUnityAds(bool test)
    {
        if (Advertisement.isSupported)
        {
            Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", test);
        }
    }


    void Start()
    {
        gs = FindObjectOfType<GameScript>();
        initUnityAds(false);
    }

    /// <summary>
    /// Coin reward tier, 0 to 3. It refills to 3 after a cooldown, drops by one each time coins are
    /// offered, and goes back up by one on refusal; waitfortext maps 3 to 100, 2 to 70, and
    /// anything lower to 30, and AddCoins, which runs after the drop, pays the tier it was offered
    /// at.
    /// </summary>
    private int pieces_count = 0;

    /// <summary>
    /// True only when an ad is ready and videoAvailable is above zero.
    /// </summary>
    public bool isUnityAdsReady()
    {
        return Advertisement.IsReady() && videoAvailable > 0;
    }

    public void AskForCancelLastMove()
    {
        PopUp.SetActive(true);
        LightBG.SetActive(true);
        asked = AskFor.CANCELMOVE;
        StartCoroutine(waitfortext());
        // Resetting before += drops the previous request's handlers so they do not stack; videoNOK
        // is replaced outright by the assignment that follows its reset.
        videoOK = () => { };
        videoOK += gs.CancelMove;
        videoNOK = () => { };
        videoNOK = gs.Lost;
        NoButton.text = TextManager.translate["res_gameover"];
        GameScript.I.mode.Track("video/move", "");
    }

    public void AskForSuppressLastTwo(int s)
    {
        PopUp.SetActive(true);
        LightBG.SetActive(true);
        asked = AskFor.SUPPRESSLINE;
        StartCoroutine(waitfortext());
        videoOK = () => { };
        videoOK += gs.SuppressLastRow;
        videoNOK = () => { };
        videoNOK = gs.ArcadeLost;
        NoButton.text = TextManager.translate["res_gameover"];
        GameScript.I.mode.Track("video", "");
    }


    public void AskForOneMoreMove()
    {
        PopUp.SetActive(true);
        LightBG.SetActive(true);
        asked = AskFor.ONEMOREMOVE;
        StartCoroutine(waitfortext());
        videoOK = () => { };
        videoOK += gs.AddMove;
        videoNOK = () => { };
        videoNOK = gs.Lost;
        NoButton.text = TextManager.translate["res_gameover"];
        GameScript.I.mode.Track("video/invalid", "");
    }

    public void AskForSolution()
    {
        PopUp.SetActive(true);
        LightBG.SetActive(true);
        asked = AskFor.SEESOLUTION;
        StartCoroutine(waitfortext());
        videoOK = () => { };
        videoOK += () => { gs.AskHint(true); };
        videoNOK = () => { };
        videoNOK = gs.Lost;
        NoButton.text = TextManager.translate["res_gameover"];
        GameScript.I.mode.Track("video", "");
    }

    /// <summary>
    /// Skips the popup and plays the ad at once; a skipped or failed ad calls
    /// UIManager.I.CloseSolution rather than gs.Lost.
    /// </summary>
    public void SeeForSolution()
    {
        asked = AskFor.SEESOLUTION;
        videoOK = () => { };
        videoOK += () => { gs.AskHint(true); };
        videoNOK = () => { };
        videoNOK = UIManager.I.CloseSolution;
        GameScript.I.mode.Track("video", "");
        Yes();
    }

    public void AskForCoins()
    {
        // The tier refills to 3 only once 24 hours have passed since last_full, which is stamped
        // when a full-tier offer is made, so the next refill counts from that offer.
        if (System.DateTime.Now - Globals.I.last_full.val >= new System.TimeSpan(24, 0, 0))
            pieces_count = 3;

        PopUp.SetActive(true);
        DarkBG.SetActive(true);
        asked = AskFor.COINS;
        // waitfortext runs up to its first yield inside StartCoroutine, so it reads the tier
        // before the decrement below.
        StartCoroutine(waitfortext());
        videoOK = () => { };
        videoOK += AddCoins;
        videoNOK = () => { };
        NoButton.text = TextManager.translate["res_quit_no"];

        if (pieces_count == 3)
            Globals.I.last_full.val = System.DateTime.Now;

        // Example: the first offer after the cooldown shows 100 and drops the tier to 2; refusing
        // brings it back to 3. At 0 the tier stays 0, and every offer shows and pays 30 until the
        // next refill.
        pieces_count = Mathf.Max(pieces_count - 1, 0);
    }

    public void AskForMoreCoins()
    {
        // Same flow as AskForCoins, with a three-minute cooldown on the shared last_full stamp; a
        // completed video also opens the buy popup.
        if (System.DateTime.Now - Globals.I.last_full.val >= new System.TimeSpan(0, 3, 0))
            pieces_count = 3;

        PopUp.SetActive(true);
        DarkBG.SetActive(true);
        asked = AskFor.MORECOINS;
        StartCoroutine(waitfortext());
        videoOK = () => { };
        videoOK += AddCoins;
        videoOK += UIManager.I.ShowBuyPopUp;
        videoNOK = () => { };
        NoButton.text = TextManager.translate["res_quit_no"];
        if (pieces_count == 3)
            Globals.I.last_full.val = System.DateTime.Now;

        pieces_count = Mathf.Max(pieces_count - 1, 0);
    }

    public void AskForUnlockPack()
    {
        // No popup or text: the ad plays at once, and a completed view runs
        // AnimationManager.I.BuyPack while a refusal runs nothing.
        asked = AskFor.UNLOCKPACK;
        videoOK = () => { };
        videoOK += AnimationManager.I.BuyPack;
        videoNOK = () => { };
        NoButton.text = TextManager.translate["res_quit_no"];
        Yes();
    }

    /// <summary>
    /// Runs the refusal handler, closes the popup and returns the coin tier taken by the offer,
    /// capped at 3. continueAds passes false because it tracks the outcome itself.
    /// </summary>
    public void No(bool track)
    {
        videoNOK.Invoke();
        ClosePopUp();

        if (asked == AskFor.COINS || asked == AskFor.MORECOINS)
            pieces_count = Mathf.Min(pieces_count + 1, 3);

        if (!track) return;

        if (asked == AskFor.ONEMOREMOVE)
            GameScript.I.mode.Track("video/invalid/no", "");
        else if (asked == AskFor.CANCELMOVE)
            GameScript.I.mode.Track("video/move/no", "");
        else if (asked == AskFor.SEESOLUTION)
            GameScript.I.mode.Track("video/solution/no", "");
        else if (asked == AskFor.SUPPRESSLINE)
            GameScript.I.mode.Track("video/no", "");
    }

    public void Yes()
    {
        Level temp = Globals.I.level;
        // The flag is set before the ad starts; the popup and both backgrounds close at once,
        // without waiting for the result callback.
        GameScript.I.mode.backFromunityAds = true;
        Advertisement.Show("rewardedVideoZone", new ShowOptions { resultCallback = continueAds });
        ClosePopUp();
        LightBG.SetActive(false);
        DarkBG.SetActive(false);

        if (asked == AskFor.ONEMOREMOVE)
            GameScript.I.mode.Track("video/invalid/yes", "");
        else if (asked == AskFor.CANCELMOVE)
            GameScript.I.mode.Track("video/move/yes", "");
        else if (asked == AskFor.SEESOLUTION)
            GameScript.I.mode.Track("video/solution/yes", "");
        else if (asked == AskFor.SUPPRESSLINE)
            GameScript.I.mode.Track("video/yes", "");
    }

    public void AddCoins()
    {
        if (pieces_count == 2)
            Globals.I.coins.val += 100;
        else if (pieces_count == 1)
            Globals.I.coins.val += 70;
        else
            Globals.I.coins.val += 30;
    }

    /// <summary>
    /// Analytics events go out only for the four gameplay requests; coin and pack requests are
    /// never tracked here. Finished runs the success handlers, while Skipped and Failed fall back
    /// to No without tracking a refusal.
    /// </summary>
    public void continueAds(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                if (asked == AskFor.ONEMOREMOVE)
                    GameScript.I.mode.Track("video/invalid/finished", "");
                else if (asked == AskFor.CANCELMOVE)
                    GameScript.I.mode.Track("video/move/finished", "");
                else if (asked == AskFor.SEESOLUTION)
                    GameScript.I.mode.Track("video/solution/finished", "");
                else if (asked == AskFor.SUPPRESSLINE)
                    GameScript.I.mode.Track("video/finished", "");
                videoOK();
                break;

            case ShowResult.Skipped:
                if (asked == AskFor.ONEMOREMOVE)
                    GameScript.I.mode.Track("video/invalid/canceled", "");
                else if (asked == AskFor.CANCELMOVE)
                    GameScript.I.mode.Track("video/move/canceled", "");
                else if (asked == AskFor.SEESOLUTION)
                    GameScript.I.mode.Track("video/solution/canceled", "");
                else if (asked == AskFor.SUPPRESSLINE)
                    GameScript.I.mode.Track("video/canceled", "");
                No(false);
                break;

            // Here the refusal handler runs before the failure is tracked, the reverse of the
            // Skipped order.
            case ShowResult.Failed:
                No(false);
                if (asked == AskFor.ONEMOREMOVE)
                    GameScript.I.mode.Track("video/invalid/failed", "");
                else if (asked == AskFor.CANCELMOVE)
                    GameScript.I.mode.Track("video/move/failed", "");
                else if (asked == AskFor.SEESOLUTION)
                    GameScript.I.mode.Track("video/solution/failed", "");
                else if (asked == AskFor.SUPPRESSLINE)
                    GameScript.I.mode.Track("video/failed", "");
                break;
        }
    }

    public void ClosePopUp()
    {
        PopUp.SetActive(false);

    }

    /// <summary>
    /// amount is computed before the yield, at StartCoroutine time; the short wait comes before the
    /// title and label are written through the singleton.
    /// </summary>
    IEnumerator waitfortext()
    {
        int amount;
        if (pieces_count == 3)
            amount = 100;
        else if (pieces_count == 2)
            amount = 70;
        else
            amount = 30;
        yield return new WaitForSeconds(0.01f);

        switch (I.asked)
        {
            case AskFor.CANCELMOVE:
                I.Title.text = TextManager.translate["res_oops"];
                I.label.text = TextManager.translate["res_cancel_last_move"];
                break;
            case AskFor.ONEMOREMOVE:
                I.Title.text = TextManager.translate["res_oops"];
                I.label.text = TextManager.translate["res_one_more_move"].ToUpper();
                break;
            case AskFor.SUPPRESSLINE:
                I.Title.text = TextManager.translate["res_oops"];
                // The row count shown is fixed at 4.
                I.label.text = TextManager.translate["res_supress_last_row"].Replace("%1s", "4").ToUpper();
                break;
            case AskFor.COINS:
                I.Title.text = TextManager.translate["res_getmorecoins"];
                I.label.text = TextManager.translate["res_watch_video"].Replace("%1s", amount.ToString()).ToUpper();
                break;
            case AskFor.MORECOINS:
                I.Title.text = TextManager.translate["res_getmorecoins"];
                I.label.text = TextManager.translate["res_watch_video"].Replace("%1s", amount.ToString()).ToUpper();
                break;
            case AskFor.SEESOLUTION:
                I.Title.text = TextManager.translate["res_oops"];
                I.label.text = TextManager.translate["res_video_solution"];
                break;
        }
    }
}
