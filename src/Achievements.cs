/*
 * Fills in one achievement entry of the list and counts completed achievements that are not yet
 * claimed. Shortly after being enabled, AchievementScript builds its title and description from
 * translated templates and then shows a progress, redeem or redeemed panel, chosen by progress
 * against maximum and the redeemed flag in Globals. CloseReedem marks the entry redeemed, adds
 * coins when they are in use, re-initialises every entry and asks AchievementScroll to sort again.
 * AchievNotificationCounter shows the count of completed, unredeemed achievements on enable and
 * hides itself when that count is zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

#region Toast

public class AchievNotificationCounter : MonoBehaviour
{
    #region Fields
    public AchievementScript[] achievs;

    Text _t;
    Image __i;
    #endregion

    #region Properties
    Text t
    {
        get
        {
            if (_t == null)
            {_t = GetComponent<Text>();}
            return _t;
        }
    }

    /// <summary>
    /// Image on this object or a parent, found on first use.
    /// </summary>
    Image _i
    {
        get
        {
            if (__i == null)
            {__i = GetComponentInParent<Image>();}
            return __i;
        }
    }
    #endregion

    #region Methods
    void OnEnable()
    {
        // Every enable takes the array from the scene's AchievementScroll, overwriting any value
        // set in the inspector.
        achievs = FindObjectOfType<AchievementScroll>().achievments;

        // Enabled first, so a non-zero count shows even if an earlier enable hid them.
        t.enabled = true;
        _i.enabled = true;

        int counter = 0;
        for (int i = 0; i < achievs.Length; ++i)
        {
            AchievmentPlayerPref.ObservableRoot r = AchievmentPlayerPref.shared.getAchiev(achievs[i].achiev);
            if (r.getval() >= r.maximum)
            {
                if (!Globals.I.reedemed_achievement[i])
                {counter += 1;}
            }
        }
        if (counter == 0)
        {
            t.enabled = false;
            _i.enabled = false;
        }
        // The text is set even when hidden; a count of 0 still fills %1s with "0".
        t.text = TextManager.translate["res_new"].Replace("%1s", counter.ToString());

    }

    /// <summary>
    /// Marks every completed achievement as redeemed, by array position; no coins are added and no
    /// entry panel is refreshed here.
    /// </summary>
    public void SetRead()
    {
        for (int i = 0; i < achievs.Length; ++i)
        {
            AchievmentPlayerPref.ObservableRoot r = AchievmentPlayerPref.shared.getAchiev(achievs[i].achiev);
            if (r.getval() >= r.maximum)
            {
                if (!Globals.I.reedemed_achievement[i])
                {
                    Globals.I.reedemed_achievement[i] = true;
                }
            }

        }
    }
    #endregion
}
#endregion

public class AchievementScript : MonoBehaviour
{
    #region Fields
    /// <summary>
    /// Slot of this entry in Globals' redeemed flags.
    /// </summary>
    public int index;
    public string TitleAchiev;
    public string DescAchiev;
    public int reward;

    //label
    public Text title;
    public Text desc;
    public string per1s, per2s;
    public bool oneShot;
    public bool add_number;
    public int number;

    [Space(20)]
    public GameObject toast;
    public Text titleToast;
    public Text coinsToast;
    public AdvancedButton toastButton;

    [achievment]
    public string achiev;
    AchievmentPlayerPref.ObservableRoot _achiev;

    public GameObject ProgressPanel;
    public GameObject ReedemPanel;
    public GameObject ReedemedPanel;
    public Text[] coinsLabel;

    public Image fillProgress;
    public Text percentage;
    public Text todo;

    public bool hidden;

    static bool alreadyInit;
    #endregion

    #region Methods
    void OnEnable()
    {
        // Called by name after 0.1 s, so renaming Init would stop it running with no compile
        // error.
        Invoke("Init", 0.1f);
    }

    public void Init()
    {
        // All three panels start active, so the branches below only turn off the ones not wanted.
        ProgressPanel.SetActive(true);
        ReedemedPanel.SetActive(true);
        ReedemPanel.SetActive(true);

        _achiev = AchievmentPlayerPref.shared.getAchiev(achiev);

        // Overwritten from the tracked achievement on every Init, so an inspector value doesn't
        // last.
        oneShot = !_achiev.incremental;

        desc.text = TextManager.translate[DescAchiev];

        foreach (var l in coinsLabel)
        {
            if (l != null)
            {l.text = "+" + reward;}
        }

        title.text = TextManager.translate[TitleAchiev];

        // A parameter containing "res" is translated as a key, and any other value is put in as it
        // is; only the title gets the number prefix.
        if (per1s.Contains("res"))
            title.text = title.text.Replace("%1s", TextManager.translate[per1s]);
        else
            title.text = title.text.Replace("%1s", per1s);
        if (per2s.Contains("res"))
            title.text = title.text.Replace("%2s", TextManager.translate[per2s]);
        else
            title.text = title.text.Replace("%2s", per2s);
        if (add_number)
            title.text = number + " " + title.text;

        if (per1s.Contains("res"))
            desc.text = desc.text.Replace("%1s", TextManager.translate[per1s]);
        else
            desc.text = desc.text.Replace("%1s", per1s);
        if (per2s.Contains("res"))
            desc.text = desc.text.Replace("%2s", TextManager.translate[per2s]);
        else
            desc.text = desc.text.Replace("%2s", per2s);

        // With getval 10 and maximum 10 the entry is complete: if it is redeemed or coins are off,
        // only ReedemedPanel stays; otherwise only ReedemPanel.
        if (_achiev.getval() >= _achiev.maximum)
        {
            // achievement already reedemed

            if (Globals.I.reedemed_achievement[index] || !Globals.UseCoins)
            {
                ProgressPanel.SetActive(false);
                ReedemPanel.SetActive(false);
            }
            else
            {
                ProgressPanel.SetActive(false);
                ReedemedPanel.SetActive(false);
            }
        }
        else
        {
            if (!hidden)
            {
                ReedemedPanel.SetActive(false);
                ReedemPanel.SetActive(false);

                // progress Text or progress bar
                if (oneShot)
                {todo.gameObject.SetActive(true);}
                else
                {
                    // Incremental entries show a bar and a floored percentage: 7 of 9 gives 0.777,
                    // shown as "77%".
                    fillProgress.transform.parent.gameObject.SetActive(true);
                    fillProgress.fillAmount = (_achiev.incremental) ? (float)_achiev.getval() / _achiev.maximum : 0;
                    percentage.text = (Mathf.FloorToInt((fillProgress.fillAmount) * 100)) + "%";
                }
            }
            else
            {
                // A hidden, unfinished entry turns itself off; CloseReedem turns every entry on
                // again and calls Init, which hides it again.
                alreadyInit = false;
                gameObject.SetActive(false);
            }
        }

        alreadyInit = true;
    }

    /// <summary>
    /// Gives the title with the same substitutions as Init, or an empty string before translations
    /// are loaded.
    /// </summary>
    public string GetName()
    {
        if (TextManager.translate == null) return string.Empty;
        string n = TextManager.translate[TitleAchiev];
        n = n.Replace("%1s", (per1s.Contains("res")) ? TextManager.translate[per1s] : per1s);
        n = n.Replace("%2s", (per2s.Contains("res")) ? TextManager.translate[per2s] : per2s);
        if (add_number)
            n = number + " " + n;
        return n;
    }

    public void Reedem()
    {
        CloseReedem();
    }

    /// <summary>
    /// The redeemed flag is set before the entries are re-initialised, so this entry's Init picks
    /// the redeemed panel.
    /// </summary>
    public void CloseReedem()
    {
        toast.SetActive(false);
        Globals.I.reedemed_achievement[index] = true;
        ReedemPanel.SetActive(false);
        ReedemedPanel.SetActive(true);
        if (Globals.UseCoins)
            Globals.I.coins.val += reward;
        // Every entry is turned on and re-initialised so its panels match the new state, then the
        // list is sorted again.
        var scroll = FindObjectOfType<AchievementScroll>();
        foreach (var a in scroll.achievments)
        {
            a.gameObject.SetActive(true);
            a.Init();
        }
        AchievementScroll.I.Sort();
    }

    #endregion
}
