/*
 * Each frame, writes the time left until one hour after the last solution as HH:MM:SS into the
 * translated text, replacing "%1s".
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SolutionTimer : MonoBehaviour
{
    private Text _t;
    private Text t
    {
        get
        { 
            if (_t == null)
                _t = GetComponent<Text>();
            return _t;
        }
    }

    void Update()
    {
        // For example, 20 minutes after the last solution, ts is 40 minutes and shows 00:40:00.
        TimeSpan ts = new TimeSpan(1, 0, 0) - (DateTime.Now - Globals.I.lastSolution.val);
        string s = String.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
        t.text = TextManager.translate["res_next_solution"].Replace("%1s", s);

    }
}
