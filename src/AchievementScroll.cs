/*
 * Shows a banner when an achievement is unlocked and keeps the achievement list ordered on screen.
 * Start subscribes each listed achievement's onComplete to DisplayAchiev and an unlock tracking
 * call, then sorts once. DisplayAchiev shows ASPan with a translated message, or queues the entry
 * while the panel is already showing; CheckRecall later replays the oldest queued entry. SetPer1,
 * SetPer2 and AddNumberBeforeKey stage values that the next SetKey puts into a translated string
 * and then clears. AnimCoins fades a text out while moving it up.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class AchievementScroll: MonoBehaviour
{
	#region Field
    public GameObject ASPan;

    #region singleton
    /// <summary>
    /// Cached instance, filled lazily by I.
    /// </summary>
    static AchievementScroll _I;
    #endregion

    Text _t;
    bool playing;
    float _d;
    List<string[]> queue;
    Vector3 from, to;
    string tempKey, tempPerc1s, tempPerc2s;
    bool add_number;
    int number;

    public AchievementScript[] achievments;
    #endregion

    #region Properties

    #region singleton
    /// <summary>
    /// Searches the scene only while the cache is null, and returns null if no AchievementScroll
    /// exists.
    /// </summary>
    public static AchievementScroll I
    {
        get
        {
            if (_I == null)
            {
                _I = FindObjectOfType <AchievementScroll>();
            }
            return _I;
        }
    }
    #endregion
    /// <summary>
    /// Found on this object or a child on first use, then cached.
    /// </summary>
    Text t
    {
        get
        {
            if (_t == null)
            {_t = GetComponentInChildren<Text>();}
            return _t;
        }
    }
    #endregion

    #region Methods
    void Start()
    {
        queue = new List<string[]>();

        // init positions
        from = new Vector3(-653.8173f, 421.136f, 0);
        to = new Vector3(-116.3173f, 421.136f, 0);

        tempPerc1s = string.Empty;
        tempPerc2s = string.Empty;

        foreach (AchievementScript a in achievments)
        {
            // Each lambda captures its own copy, so every handler reports its own achievement.
            AchievementScript _a = a;
            // On completion the entry's translated name is shown, and an unlock path built from
            // the achievement's idIOS is tracked.
            AchievmentPlayerPref.shared.getAchiev(_a.achiev).onComplete += () => { DisplayAchiev(_a.GetName(), _a.achiev);
                PluginScript.Instance.track("achievements/unlock/" + PluginScript.Instance.GetAchievment(_a.achiev).idIOS); };
        }

        // Only an initial order; CloseReedem calls Sort again after a redemption.
        Sort();
    }

    /// <summary>
    /// Sorts a copy of the array and writes the result back as sibling indices, so only the
    /// on-screen order changes and achievments keeps its order.
    /// </summary>
    public void Sort()
    {
        List<AchievementScript> temp = new List<AchievementScript>(achievments);

        temp.Sort(delegate (AchievementScript a, AchievementScript b)
        {
            AchievmentPlayerPref.ObservableRoot r = AchievmentPlayerPref.shared.getAchiev(a.achiev);
            AchievmentPlayerPref.ObservableRoot r2 = AchievmentPlayerPref.shared.getAchiev(b.achiev);

            // Completed but unredeemed entries go first, completed and redeemed ones last, and
            // unfinished ones in between; two completed unredeemed entries fall through to the
            // final return 0.
            if (r.getval() >= r.maximum)
            {
                if (Globals.I.reedemed_achievement[a.index])
                {
                    if (Globals.I.reedemed_achievement[b.index])
                    {return 0;}
                    else
                    {return 1;}
                }
                else
                {
                    if (r2.getval() < r2.maximum || Globals.I.reedemed_achievement[b.index])
                    {return -1;}
                }
            }
            else
            {
                if (r2.getval() >= r2.maximum)
                {
                    if (Globals.I.reedemed_achievement[b.index])
                    {
                        if (Globals.I.reedemed_achievement[a.index])
                        {return 0;}
                        else
                        {return -1;}
                    }
                    else
                    {
                        if (r.getval() < r.maximum || Globals.I.reedemed_achievement[a.index])
                        {return 1;}
                    }
                }
                else
                {
                    //compare Progress

                    if (r.incremental && !r2.incremental)
                    {
                        // An incremental entry with no progress goes after a one-shot entry; with
                        // any progress it goes before.
                        if (r.getval() <= 0)
                            return 1;
                        else
                            return -1;
                    }
                    if (r2.incremental && !r.incremental)
                    {
                        if (r2.getval() <= 0)
                            return -1;
                        else
                            return 1;
                    }
                    if (r.incremental && r2.incremental)
                    {
                        // Progress as a fraction of maximum, negated for descending order: 3/10 =
                        // 0.3 against 1/5 = 0.2 gives CompareTo 1, negated to -1, so the first
                        // entry comes first.
                        float valA = (float)r.getval() / r.maximum;
                        float valB = (float)r2.getval() / r2.maximum;
                        return -valA.CompareTo(valB);
                    }
                    return 0;
                }
            }
            return 0;
        }
        );
        for (int i = 0; i < temp.Count; ++i)
        {
            // Setting indices in ascending order puts each entry at position i under its parent.
            temp[i].transform.SetSiblingIndex(i);
        }
    }
    /// <summary>
    /// Translates s and fills %1s and %2s with the staged values, translating a value that contains
    /// "res" as a key itself, then adds the staged number in front. Resetting the staged values
    /// afterwards makes them apply to a single call; the result is kept in tempKey.
    /// </summary>
    public void SetKey(string s)
    {
        tempKey = s;
        // set with percentages values
        tempKey = TextManager.translate[tempKey].Replace("%1s", (tempPerc1s.Contains("res")) ? TextManager.translate[tempPerc1s] : tempPerc1s);
        tempKey = tempKey.Replace("%2s", (tempPerc2s.Contains("res")) ? TextManager.translate[tempPerc2s] : tempPerc2s);
        // add number
        if (add_number)
            tempKey = number + " " + tempKey;
        // reset
        tempPerc1s = string.Empty;
        tempPerc2s = string.Empty;
        add_number = false;
    }

    public void SetPer1(string s)
    {
        tempPerc1s = s;
    }

    public void SetPer2(string s)
    {
        tempPerc2s = s;
    }

    /// <summary>
    /// Applied by the next SetKey only.
    /// </summary>
    public void AddNumberBeforeKey(int n)
    {
        add_number = true;
        number = n;
    }

    /// <summary>
    /// Finds the position of a in achievments. Marking toreedem at that position means each
    /// achievement is shown at most once, and a queued entry whose flag was set in the meantime is
    /// dropped when replayed.
    /// </summary>
    public void DisplayAchiev(string key, string a)
    {
		int index = 0;
		for (int i = 0; i < achievments.Length; ++i)
		{
			if (achievments[i].achiev == a)
			{index = i;}
		}
		if (Globals.I.toreedem[index]) return;
        // While the banner is visible, the new unlock waits in the queue instead of replacing the
        // text.
        if ( ASPan.activeSelf)
        {
            queue.Add(new[] { key, a });
        }
        else
        {
            Globals.I.toreedem[index] = true;
            ASPan.SetActive(true);
            t.text = TextManager.translate["res_AchievementUnlock"].Replace("%1s", key);
            _d = 0;
        }
    }

    /// <summary>
    /// Shows a translated message directly, with no queue and no once-only flag, replacing any text
    /// on screen.
    /// </summary>
    public void DisplayMessage(string key)
    {
        ASPan.SetActive(true);
        t.text = TextManager.translate[key];
        _d = 0;
    }

    public void CallDisable()
    {
        ASPan.SetActive(false);
    }

    /// <summary>
    /// If the panel is still active, DisplayAchiev appends the entry again before RemoveAt drops
    /// the front copy, so it moves to the back of the queue.
    /// </summary>
    public void CheckRecall()
    {
        if (queue.Count > 0)
        {
            DisplayAchiev(queue[0][0], queue[0][1]);
            queue.RemoveAt(0);
        }
    }
    #endregion
}
#region Toast
/// <summary>
/// Fades and lifts a text once per Launch call.
/// </summary>
public class AnimCoins : MonoBehaviour
{
    #region Fields
    float _d;
    bool _anim;
    Text _t;
    RectTransform _rt;

    Vector3 _start;
    Vector3 _end;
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

    RectTransform rt
    {
        get
        {
            if (_rt == null)
            {_rt = GetComponent<RectTransform>();}
            return _rt;
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Restarts from the beginning even if a run is in progress.
    /// </summary>
    public void Launch()
    {
        _d = 0;
        _anim = true;
    }

    void Update()
    {
        if (!_anim) return;
        // Halving deltaTime makes a run last about two seconds: alpha goes from 1 to 0 as the text
        // rises from the anchor origin to 100 units up.
        _d += Time.deltaTime / 2f;
        t.color = new Color(1, 1, 1, Mathf.Lerp(1, 0, _d));
        rt.anchoredPosition = Vector2.Lerp(Vector2.zero, new Vector2(0, 100f), _d);
        // Lerp clamps values past 1, so the last frame ends exactly at the end state.
        if (_d >= 1)
        {
            _anim = false;
        }
    }
    #endregion
}
#endregion
