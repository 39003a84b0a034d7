/*
 * Runs the arcade mode on a board 7 cells wide and 8 tall, where a countdown keeps pushing a new
 * random row in from the bottom. Init builds four starting rows and resets the timer, score and
 * difficulty. Loop ticks the timer each frame and calls BuildRandomLine when it runs out.
 * BuildRandomLine shifts every cell up and starts checkNewLineCombo, which alternates gravity and
 * combo passes until the board settles, then checks for overflow and for alert mode. The alert
 * state (highest row above 4) drives the stress music volume, and CheckCombos turns cleared blocks
 * into score.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class Arcade : AbstractMode
{
    public GameObject line;

    /// <summary>
    /// Per-difficulty tables indexed by ind, so each needs at least five entries; spe is a percent
    /// chance, and the three lock arrays are relative weights.
    /// </summary>
    public float[] lock_vert;
    public float[] lock_horz;
    public float[] full_lock;
    public int[] max_colors;
    public float[] spe;

    private float _max;
    float _timer;
    float timer { get { return _timer; } set { _timer = value; UIManager.SetTimer(_timer, _max); } }

    int _score;
    int score { get { return _score; } set { _score = value; UIManager.SetScore(_score); } }
    int prevY;

    float _maxTimeAlert;
    float _timerAlert;
    bool _alert;
    public bool alert
    {
        get
        {
            return _alert;
        }
        set
        {
            _alert = value;
            if (_alert)
            {
                // Example with _max 10: at turn 2, (2+1)%3 is 0, giving 10+9 = 19; at any other
                // turn it gives 20.
                _maxTimeAlert = _max + ((turn + 1) % 3 == 0 ? _max - 1 : _max);
                _timerAlert = 0;
            }
            else
            {
                // Leaving alert mutes the stress loop and restores full planet music, unless the
                // game is paused.
                stress.globalMulVolume = 0;
                if (!GameScript.I.paused)
                    AnimationManager.I.SetPlanetVolume(1);
            }
            if (FindObjectOfType<ArcadeLine>())
                FindObjectOfType<ArcadeLine>().alert = value;
        }
    }

    int watched_video;
    int turn;
    float achiev_timer;

    int ind;
    int _db;
    int deleted_blocs
    {
        get { return _db; }
        set
        {
            _db = value;
            // Thresholds on cleared blocks pick the difficulty tier, e.g. 45 cleared gives ind 2
            // and 100 or more gives 4.
            if (_db < 12)
                ind = 0;
            else if (_db < 30)
                ind = 1;
            else if (_db < 60)
                ind = 2;
            else if (_db < 100)
                ind = 3;
            else
                ind = 4;
        }
    }

    AudioClipConfig _cfg;
    AudioClipConfig cfg
    {
        get
        {
            // Looked up once on first access and cached after that.
            if (_cfg == null)
                _cfg = SoundEventManager.I.findcfg(AudioCollection.I.sfx_alert_arcade);

            return _cfg;
        }
    }
    AudioClipConfig _stress;
    AudioClipConfig stress
    {
        get
        {
            if (_stress == null)
            {
                _stress = SoundEventManager.I.findcfg(AudioCollection.I.music_stress);
            }
            return _stress;
        }
    }
    float prevVol;
    public AnimationCurve AlertCurve;
    public AnimationCurve MusicCurve;


    public override void Init()
    {
        // The tutorial shows only the first time, since the flag is set before showing it.
        if(Globals.I.tutoArcade.val == false)
        {
            Globals.I.tutoArcade.val = true;
            UIManager.Tuto.ShowTuto(6);
            UIManager.I.ArcadeUI.SetActive(false);
        }
        base.Init();
        // Saved so the init pass of checkNewLineCombo can restore the sfx volume after muting it.
        prevVol = Globals.I.volume_sfx.val;

        
      
        // The stress loop starts silent and is only started when not already playing, so a restart
        // does not layer a second copy.
        stress.globalMulVolume = 0;
        if (!stress.isPlaying)
        {
            
            SoundEventManager.I.PlayLoop(stress, () =>
            {


            });

        }


        sx = 7;
        sy = 8;

        score = 0;

        deleted_blocs = 0;

        line.SetActive(true);
        // Four initial rows, each pushing the previous ones up; with init set there is no spawn
        // sound and no combo pass yet.
        for (int i = 0; i < 4; i++)
        {
            BuildRandomLine(true);
        }

        timer = 10;
        _max = 10;

        watched_video = 0;
        turn = 0;
        achiev_timer = 0;

        Transform t = GameObject.Find("SquareRoot").transform;
        t.localPosition = new Vector3(0, 1.15f, 0);

        prevY = CheckHighestY();

        AnimationManager.I.StartMusic(0);

        // The first gravity/combo pass waits until the planet transition ends, plus a quarter
        // second.
        Invoke("CheckLineStart", AnimationManager.I.PlanetTransition_Duration + 0.25f);
    }

    public override void Restart(bool fromGame)
    {
        ClearLevel();
        Init();
    }

    public void CheckLineStart()
    {
        StartCoroutine(checkNewLineCombo());
    }

    public void BuildRandomLine(bool init = false)
    {
        for (int i = 0; i < sx; i++)
        {
            // New cells are created on row -1, below the bottom row, with a color limited by the
            // current tier.
            Cell c = prefabManager.GetBox(UnityEngine.Random.Range(0, max_colors[ind]), i, -1);
            // Range(0, 101) yields 0 to 100, so spe of 20 gives 20 chances in 101 of a special
            // cell.
            int rb = UnityEngine.Random.Range(0, 101);
            if (rb < spe[ind])
            {
                // Weighted pick: with weights 2, 3 and 5 the roll is 0 to 9, where 0–1 locks
                // vertically, 2–4 horizontally and 5–9 fully.
                rb = UnityEngine.Random.Range(0, (int)(lock_vert[ind] + lock_horz[ind] + full_lock[ind]));
                if (rb < lock_vert[ind])
                    c.SetOnlyVertical();

                else if (rb < (lock_vert[ind] + lock_horz[ind]))
                    c.SetOnlyHorizontal();

                else if (rb < (lock_vert[ind] + lock_horz[ind] + full_lock[ind]))
                    c.SetFullLocked();
            }
        }
        foreach (Cell c in cells)
        {
            c.y++;
            // Any drag in progress is dropped because the cell has just moved.
            c.cellBox.dragging = false;
        }

        if (!init)
            SoundEventManager.I.Play(AudioCollection.I.sfx_arcade_spawn);

        if (!init)
            StartCoroutine(checkNewLineCombo(init));
    }

    protected override IEnumerator applyMove(Cell c, int dx, int dy)
    {
        yield return StartCoroutine(base.applyMove(c, dx, dy));
        // Alert turns on when the highest occupied row is above 4 and off at 4 or below; while it
        // stays on and the board is lower than at the start, _timerAlert is reduced by _max.
        int maxy = CheckHighestY();
        if(maxy > 4 && !alert)
        {
            alert = true;
        }
        else if(alert && maxy <= 4)
        {
            alert = false;
        }
        else if(alert && prevY > maxy)
        {
            _timerAlert -= _max;
        }
    }

    IEnumerator checkNewLineCombo(bool init = false)
    {
        if (init)
            Globals.I.volume_sfx.val = 0;

        int combo = 0;
        bool wait = true;
        bool continue_ = false;
        // Each pass waits 0.1 s, applies gravity, waits 0.5 s more if anything fell, then checks
        // combos; the loop repeats only while combos are found, so combo counts chained clears.
        do
        {
            if (wait)
                yield return new WaitForSeconds(0.1f);

            wait = ApplyGravity();

            if (wait)
                yield return new WaitForSeconds(0.5f);

                continue_ = (wait = CheckCombos());

            if (wait)
            {
                combo++;
                if (!init)
                {
                    switch (combo)
                    {
                        case 1:
                            {
                                if (combo_time == 0)
                                {
                                    SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_ingame_combo1);
                                }
                                else
                                {
                                    // combo_time cycles the first chain sound: 1 gives combo1, 2
                                    // gives combo2, 3 gives combo3, and 4 gives combo1 again.
                                    switch ((combo_time - 1) % 3)
                                    {
                                        case 0:
                                            {
                                                SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_ingame_combo1);
                                                break;

                                            }

                                        case 1:
                                            {
                                                SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_ingame_combo2);
                                                break;

                                            }

                                        default:
                                            {
                                                SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_ingame_combo3);
                                                break;

                                            }


                                    }

                                }

                                break;

                            }

                        case 2:
                            {
                                SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_ingame_combo2);
                                break;

                            }

                        default:
                            {
                                SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_ingame_combo3);
                                break;

                            }

                    }
                }
            }

        } while (continue_);

        // Input is unlocked only after the board has fully settled.
        locked = false;

        if (init)
        {
            yield return new WaitForSeconds(0.5f);
            Globals.I.volume_sfx.val = prevVol;
        }
        if (CheckAbove())
        {
            // The post-increment runs even when no ad is ready, so only the first overflow can
            // ever offer the ad.
            if (watched_video++ < 1 && UnityAdsManager.I.isUnityAdsReady())
            {
                UnityAdsManager.I.AskForSuppressLastTwo(score);
            }
            else
            {
                Track("gameover");
                // UIManager.LostArcade keeps the best score, after comparing it with this one.
                gs.ArcadeLost();
            }
        }



        int maxy = CheckHighestY();
        // The gs.over check keeps alert from switching on after the game has been lost.
        if (maxy > 4 && !alert && !gs.over)
        {
            alert = true;
        }
        else if (alert && maxy <= 4)
        {
            alert = false;
        }
        else if (alert && prevY > maxy)
        {
            _timerAlert -= _max;
        }
    }

    public override void Loop()
    {
        // While any of these hold, neither the spawn timer nor the achievement timer advances.
        if (UIManager.I.IsUIOpen() || gs.paused || gs.over || AnimationManager.I.animating)
            return;

        timer = Mathf.Max(0, timer - Time.deltaTime);

        if (alert)
        {
            // Example: highest row 6 with 5 of 10 seconds left gives v = 6.5 and a curve input of
            // (6.5-5)/2 = 0.75; the curves read 0 for v at or below 5 and 1 at v = 7.
            _timerAlert += Time.deltaTime / 2;
            int y = CheckHighestY();
            float v = y + (1 - (timer / _max));
            stress.globalMulVolume = AlertCurve.Evaluate(Mathf.Max(0, v-5)/2);
            AnimationManager.I.SetPlanetVolume(MusicCurve.Evaluate(Mathf.Max(0, v - 5)/2));

        }
        if (timer <= 0)
        {
            turn++;
            // turn is incremented first, so the interval shrinks on turns 3, 6, 9… (10 s becomes 9
            // s at turn 3) and never drops below 1 s.
            if (turn % 3 == 0)
            {
                _max = Mathf.Max(_max - 1, 1);
            }
            timer = _max;
            
            BuildRandomLine();
        }
        else if (timer <= 1.5f)
        {
            FXManager.PlayArcadeSpawn();
        }

        achiev_timer += Time.deltaTime;
        if(achiev_timer >= 600)
        {
            Globals.I.survivor.val++;
        }

    }

    int CheckHighestY()
    {
        // Returns 0 on an empty board, the same as a board whose only cells sit on row 0.
        int maxy = 0;
        cells.ForEach(c =>
        {
            maxy = Mathf.Max(maxy, c.y);
        });
        return maxy;
    }

    protected override bool CheckCombos()
    {
        int countBefore = cells.Count;
        bool r = base.CheckCombos();
        // The cell count is taken before and after the base check, so removed is the number of
        // blocks cleared in this pass, and zero when nothing matched.
        int removed = countBefore - cells.Count;
        deleted_blocs += removed;
        // Emptying the whole board counts toward the eliminator stat.
        if (cells.Count == 0)
            Globals.I.eliminator.val++;
        if (alert && have_suppressline)
            Globals.I.alert.val++;
        // Each cleared block scores 25, plus a bonus: 5 cleared gives 125+175 = 300, and 6 or more
        // give a flat extra 250.
        score += removed * 25;

        if(removed >= 6)
        {
            score += 250;
            UIManager.I.ShowCombo("res_excellent");
        }
        else if(removed == 5)
        {
            score += 175;
            UIManager.I.ShowCombo("res_great");
        }
        else if(removed == 4)
        {
            score += 100;
            UIManager.I.ShowCombo("res_good");
        }

        return r;

    }


    bool CheckAbove()
    {
        foreach(Cell c in cells)
        {
            // A cell on row 7 or higher means the stack has overflowed.
            if (c.y >= 7)
                return true;
        }
        return false;
    }

    public override void DeleteLastRows()
    {
        // Cells on rows 0–3 are collected first because removing from cells while enumerating it
        // would throw.
        List<Cell> tmp = new List<Cell>();
        foreach(Cell c in cells)
        {
            if(c.y <= 3)
            {
                tmp.Add(c);
            }
        }

        while(tmp.Count > 0)
        {
            cells.Remove(tmp[0]);
            Destroy(tmp[0].gameObject, 0.01f);
            tmp.RemoveAt(0);
        }
        // Gravity and the alert check run at once, since the board height has just changed.
        ApplyGravity();
        int maxy = CheckHighestY();
        if (maxy > 4 && !alert)
        {
            alert = true;
        }
        else if (alert && maxy <= 4)
        {
            alert = false;
        }
        else if (alert && prevY > maxy)
        {
            _timerAlert -= _max;
        }
    }
    public override void ClearLevel()
    {
        // The line is hidden before the base class clears the board.
        line.SetActive(false);
        base.ClearLevel();
    }


    public int GetScore()
    {
        return score;
    }


    static System.Action ga;
    public float pause_vol = 0;
    public override void Track(string before, string after = "")
    {
        string str = "arcade/" + before + "/";
        // Rounds up to the next thousand: a score of 2350 gives 3000, and exactly 3000 gives 4000.
        int sco = score + 1000;
        sco /= 1000;
        sco *= 1000;
        // Start events carry no score; others append it zero-padded to eight digits, e.g.
        // arcade/gameover/00003000.
        if (!before.Contains("start"))
            str += sco.ToString("00000000");

        if (after != string.Empty)
            str += "/" + after;

        PluginScript.Instance.track(str);
    }
}
