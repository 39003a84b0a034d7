using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LevelLoader;

// ============================================================================
// Challenge - Manages the Challenge mode
// ============================================================================
public class Challenge : AbstractMode
{
    // --- Public state ---
    public int   MagicNumber    = 0;
    private int  coins          = 0;

    public GameObject   SolutionBTN;
    public GameObject[] MovePanel;
    /// <summary>
    /// If Coins Exist, The Panel that contains the number of coins
    /// that the player will earn if he clear the level
    /// along with the button to watch a video
    /// </summary>
    public GameObject   coinPanel;

    private Level _l;
    private List<VirtualCell> previousCells;

    // --- Private state ---
    public SpriteDeformee sp;
    public SpriteDeformee sp_ui;
    private IEnumerator   move_routine;

    private int  _max;              // Maximum moves available for this level
    private int  _moves;            // Current remaining moves
    private int  restart_count;
    private int  retry_count;
    private bool move_added;
    private bool move_cancel;
    private bool right_only;
    private bool deforme_playing;       // True while the "deformee" sprite animation is active
    private bool _r;                // Private backing for the restarted property

    private Vector2 start_tuto;
    private Vector2 end_tuto;
    private IEnumerator    animSquareRoutine;

    // -----------------------------------------------------------------------
    // Properties
    // -----------------------------------------------------------------------

    /// <summary>
    /// Remaining moves. Setting this also updates the move count in UIManager.
    /// </summary>
    public int moves
    {
        get { return _moves; }
        set
        {
            _moves = value;
            UIManager.SetMoves(_moves, _max);
        }
    }

    /// <summary>
    /// True when the board has been restarted while a move animation is in progress.
    /// </summary>
    bool restarted
    {
        get { return _r; }
        set
        {
            _r = value;
        }
    }

    // -----------------------------------------------------------------------
    // Initialization
    // -----------------------------------------------------------------------

    /// <summary>
    /// Initialize all member variables and populate the board for a challenge level.
    /// </summary>
    public override void Init()
    {
        // Solution button is only shown from level 6 onward
        SolutionBTN.SetActive(Globals.I.LevelNum > 5);

        base.Init();

        // Reset state
        move_added    = false;
        restart_count = 0;
        retry_count   = 0;

        sp.transform.position    = new Vector3(0f, 95f,  227.6f);
        sp_ui.transform.position = new Vector3(0f, 276f, 227.6f);
        sp.gameObject.SetActive(false);
        sp_ui.gameObject.SetActive(false);

        move_routine = null;
        locked       = false;

        LevelLoader.PackInfo.LevelInfo li = LevelLoader.PackInfo.Get(Globals.I.LevelNum, DebugConfig.PackFile);

        _l = new Level(li);
        BuildLevel(_l, true);

        Globals.I.games.val++;
    }

    /// <summary>
    /// Enable or disable the move indicator arrows based on level number.
    /// </summary>
    public void CheckEnableMove()
    {
        foreach (GameObject go in MovePanel)
            go.SetActive(Globals.I.LevelNum > 5 || DebugConfig.QuickLoad);
    }

    /// <summary>
    /// Determine if a tutorial should be shown for the current level and display it.
    /// </summary>
    public void CheckTuto()
    {
        int tutoLevel = UIManager.Tuto.GetTutoLevel(Globals.I.LevelNum);

        if (tutoLevel != -1 && !DebugConfig.QuickLoad)
        {
            // Hide UI panels during tutorials
            UIManager.I.ChallengeUIWithCoins.SetActive(false);
            UIManager.I.ChallengeUIWithoutCoins.SetActive(false);

            DisplayTuto(tutoLevel);
        }
    }

    // -----------------------------------------------------------------------
    // Game flow
    // -----------------------------------------------------------------------

    /// <summary>
    /// Restart the current level without fully re-initializing (e.g., retry button).
    /// </summary>
    /// <param name="fromGame">True when restarting from inside a move (vs. from menus).</param>
    public override void Restart(bool fromGame)
    {
        // Prevent restart if game is already over and about to win/lose
        if (GoingToWinOrLost() && !gs.over)
            return;

        move_added = false;

        // Track restart analytics
        if ((moves <= 0 && cells.Count > 0) || CheckLonely())
        {
            restart_count++;
        }

        retry_count++;
        // Every restart from the tenth onward bumps the replay counter, not just the tenth one.
        if (retry_count >= 10)
        {
            Globals.I.replay.val++;
        }

        if (locked)
        {
            Globals.I.quick.val++;
        }

        ClearLevel();
        BuildLevel(_l);

        sp.transform.position    = new Vector3(0f, 95f,  227.6f);
        sp_ui.transform.position = new Vector3(0f, 276f, 227.6f);
        sp.gameObject.SetActive(false);
        sp_ui.gameObject.SetActive(false);

        // After 3 restarts, grant an extra move (forgiveness mechanic)
        if (restart_count >= 3)
            moves++;

        Globals.I.games.val++;
        Globals.I.retries_used.val++;

        // If we restart while a move animation is playing, flag it so the move
        // coroutine can bail gracefully when it completes
        if (move_routine != null)
            restarted = true;

        if (!fromGame)
            AnimationManager.I.StartMusic(gs.soundt);

        Track("restart", string.Empty);
    }

    // -----------------------------------------------------------------------
    // Level building
    // -----------------------------------------------------------------------

    /// <summary>
    /// Build the game board from a Level data object, optionally playing the
    /// intro animation where squares drop in one by one.
    /// </summary>
    /// <param name="l">The level data to build from.</param>
    /// <param name="withAnim">True to animate the board forming.</param>
    void BuildLevel(Level l, bool withAnim = false)
    {
        sx   = l.w;
        sy   = l.h;
        // Par is the length of the stored solution, so the level always allows exactly as many
        // moves as the reference solution uses.
        _max = l.solution.Count;
        moves = _max;
        right_only = true;

        UIManager.I.ActivateRetry(false);

        // If the intro animation was already started and the player skips, the coroutine is
        // stopped halfway; the partially built board is cleared a frame later in CleanCreate and
        // rebuilt in full.
        if (withAnim && !GameScript.I.skipped)
        {
            animSquareRoutine = SquareRoutine(withAnim);
            StartCoroutine(animSquareRoutine);
        }
        else if (animSquareRoutine != null)
        {
            // Animation routine exists but user skipped; clean up and create board instantly
            StopCoroutine(animSquareRoutine);

            // no_fx is set on the cells about to be cleared, so their removal does not play
            // effects.
            foreach (Cell c in cells)
                c.no_fx = true;

            StartCoroutine(CleanCreate());
        }
        else
        {
            SquareCreation();
        }
    }

    /// <summary>
    /// Wait one frame then clean and recreate the board instantly (used after skipping animation).
    /// </summary>
    /// <returns></returns>
    IEnumerator CleanCreate()
    {
        // Waiting until the end of the frame lets the stopped coroutine and the pending destroys
        // settle before the board is cleared again and rebuilt.
        yield return new WaitForEndOfFrame();

        ClearLevel();
        SquareCreation();
    }

    /// <summary>
    /// Coroutine that spawns cells one by one with drop-in animation. Records
    /// a snapshot of starting cells for undo capability.
    /// </summary>
    /// <param name="withAnim">True to use staggered animation timing.</param>
    /// <returns></returns>
    IEnumerator SquareRoutine(bool withAnim = false)
    {
        CenterAnim();

        // A delay of 0.1 s per cell; for a 20-cell board the drop-in takes about 2 seconds before
        // the undo snapshot and coins are set.
        float time = withAnim ? 0.1f : 0f;
        int   count = 0;

        // Sort cells bottom-to-top, left-to-right for natural placement order
        _l.ToGenerate.Sort((VirtualCell c1, VirtualCell c2) =>
        {
            if (c1.y == c2.y)
                return c1.x.CompareTo(c2.x);

            return c1.y.CompareTo(c2.y);
        });

        foreach (VirtualCell c in _l.ToGenerate)
        {
            Cell _c;

            // Rectangle cells (height 2) use a different prefab
            if (c.h == 2)
                _c = prefabManager.GetRectangle(c.color, c.x, c.y);
            else
                _c = prefabManager.GetBox(c.color, c.x, c.y);

            if (c.locked)
                _c.SetFullLocked();

            if (c.onlyHorizontal)
                _c.SetOnlyHorizontal();

            if (c.onlyVertical)
                _c.SetOnlyVertical();

            _c.id = c.id;
            _c.name = "Square " + count++;

            if (withAnim)
                _c.GetComponent<SquareAnims>().Anim(GameObject.Find("SquareRoot").transform.localPosition.x);

            yield return new WaitForSeconds(time);
        }

        // Save snapshot for undo
        previousCells = new List<VirtualCell>();

        foreach (Cell c in cells)
            previousCells.Add(new VirtualCell(c));

        SetCoins();
    }

    /// <summary>
    /// Adjust the board root position so the puzzle is horizontally centered on screen.
    /// Used during animated board creation.
    /// </summary>
    protected void CenterAnim()
    {
        int minx = 7;
        int maxx = 0;

        _l.ToGenerate.ForEach((VirtualCell c) =>
        {
            minx = Mathf.Min(minx, c.x);
            maxx = Mathf.Max(maxx, c.x);
        });

        // Shift camera so the board center matches the screen center
        float middle = (maxx + minx) / 2.0f;
        // The min/max result above is overwritten, so centring uses the board width only; for
        // example w=8 gives middle 4 and a root x of 23.9 * 0.5 = 11.95.
        middle = _l.w / 2.0f;

        Transform root = GameObject.Find("SquareRoot").transform;
        // 23.9 is the world step of one column and 3.5 is the centre of an 8-column board, so an
        // 8-wide board sits at x=0.
        root.localPosition = new Vector3(23.9f * (middle - 3.5f), 1.15f, 0f);
    }

    /// <summary>
    /// Spawn all cells for the board immediately (no animation) and adjust camera.
    /// </summary>
    void SquareCreation()
    {
        int count = 0;

        // Sort cells bottom-to-top, left-to-right for natural placement order
        _l.ToGenerate.Sort((VirtualCell c1, VirtualCell c2) =>
        {
            if (c1.y == c2.y)
                return c1.x.CompareTo(c2.x);

            return c1.y.CompareTo(c2.y);
        });

        foreach (VirtualCell c in _l.ToGenerate)
        {
            Cell _c;

            if (c.h == 2)
                _c = prefabManager.GetRectangle(c.color, c.x, c.y);
            else
                _c = prefabManager.GetBox(c.color, c.x, c.y);

            if (c.locked)
                _c.SetFullLocked();

            if (c.onlyHorizontal)
                _c.SetOnlyHorizontal();

            if (c.onlyVertical)
                _c.SetOnlyVertical();

            _c.id = c.id;
            _c.name = "Square " + count++;
        }

        // Save snapshot for undo
        previousCells = new List<VirtualCell>();

        foreach (Cell c in cells)
            previousCells.Add(new VirtualCell(c));

        CenterCamera();
        SetCoins();
    }

    /// <summary>
    /// Center the board root horizontally, raising it slightly for some packs.
    /// </summary>
    public override void CenterCamera()
    {
        int minx = 7;
        int maxx = 0;

        cells.ForEach((Cell c) =>
        {
            minx = Mathf.Min(minx, c.x);
            maxx = Mathf.Max(maxx, c.x);
        });

        // Shift camera so the board center matches the screen center
        float middle = (maxx + minx) / 2.0f;
        middle = _l.w / 2.0f;

        Transform root = GameObject.Find("SquareRoot").transform;
        // Packs whose index mod 3 is 1 raise the root to 1.3; the others use 1.15, as in
        // CenterAnim.
        root.localPosition = new Vector3(23.9f * (middle - 3.5f), (UIManager.I.current_pack % 3 == 1) ? 1.3f : 1.15f, 0f);
    }

    /// <summary>
    /// Move the camera to fit the current board dimensions.
    /// </summary>
    public void NewFOV()
    {
        // The camera distance follows the larger side; for example a 6x8 board gives 8 * 7 + 2 =
        // 58.
        if (_l.w > _l.h)
            Camera.main.GetComponent<LerpObject>().Move(_l.w * 7 + 2.0f);
        else
            Camera.main.GetComponent<LerpObject>().Move(_l.h * 7 + 2.0f);
    }

    // -----------------------------------------------------------------------
    // Auto-solve (hint)
    // -----------------------------------------------------------------------

    /// <summary>
    /// Coroutine that animates an auto-solve of the challenge level using stored
    /// solution moves with gravity and combo checks between each.
    /// </summary>
    /// <returns></returns>
    public override IEnumerator hintRoutine()
    {
        sp.gameObject.SetActive(false);
        sp_ui.gameObject.SetActive(false);

        moves = _max;
        moving_auto = true;

        foreach (Cell c in cells)
            c.retry_sol_flagged = true;

        // Rebuild the board from scratch
        ClearLevel();
        yield return new WaitForEndOfFrame();

        BuildLevel(_l);
        yield return new WaitForSeconds(0.5f);

        // Replay each solution move sequentially
        for (int i = 0; i < _l.solution.Count; i++)
        {
            // A solution step names the cell by position; if nothing is there it falls back to the
            // cell's id. If both fail, c is null and hintMove will throw.
            Cell c = this[_l.solution[i].from.x, _l.solution[i].from.y];

            if (c == null)
            {
                // Fallback: find by logical ID if position lookup fails
                c = cells.Find((Cell _c) =>
                {
                    return (_c.id == _l.solution[i].id_from);
                });
            }

            // Convert from/to coordinates to a direction vector
            int dx = _l.solution[i].to.x - _l.solution[i].from.x;
            int dy = _l.solution[i].to.y - _l.solution[i].from.y;

            // If moving horizontally, cancel vertical component
            if (dx != 0)
                dy = 0;

            yield return StartCoroutine(hintMove(c, dx, dy));
        }

        moving_auto = false;
    }

    /// <summary>
    /// Execute a single solution move with gravity and combo resolution.
    /// </summary>
    /// <param name="c">The cell to move.</param>
    /// <param name="dx">Horizontal direction.</param>
    /// <param name="dy">Vertical direction.</param>
    /// <param name="fromTuto">True when called from tutorial mode (don't unlock).</param>
    /// <returns></returns>
    IEnumerator hintMove(Cell c, int dx, int dy, bool fromTuto = false)
    {
        // Each replayed move costs a move, so the auto-solve ends with moves at 0 when the
        // solution is replayed in full.
        moves--;
        c.move(dx, dy);

        // Resolve gravity and combos for the hint animation
        int combo = 0;
        bool wait = true;

        bool continue_ = false;

        do
        {
            // Respect pause state during hint animations
            if (gs.paused)
            {
                yield return new WaitForEndOfFrame();
                continue_ = true;
            }
            else
            {
                if (wait)
                    yield return new WaitForSeconds(0.5f);

                wait = ApplyGravity();

                if (wait)
                    yield return new WaitForSeconds(0.5f);

                continue_ = CheckCombos();
                wait = continue_;

                if (wait)
                {
                    combo++;

                    switch (combo)
                    {
                        case 1:
                            // The first combo of a move cycles through three sounds by how many
                            // moves have been played; combo_time 0 or 1 gives combo1, 2 gives
                            // combo2, 3 gives combo3, 4 gives combo1 again.
                            switch (combo_time == 0 ? 0 : (combo_time - 1) % 3)
                            {
                                case 0:
                                    SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_ingame_combo1);
                                    break;

                                case 1:
                                    SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_ingame_combo2);
                                    break;

                                default:
                                    SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_ingame_combo3);
                                    break;
                            }
                            break;

                        case 2:
                            SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_ingame_combo2);
                            break;

                        default:
                            SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_ingame_combo3);
                            break;
                    }
                }
            }

        } while (continue_);

        // During the tutorial the input lock is kept until PlayAutoTuto releases it after the last
        // scripted step.
        if (!fromTuto)
            locked = false;

        if (cells.Count == 0)
            gs.Win(moving_auto, coins);
    }

    // -----------------------------------------------------------------------
    // Tutorial
    // -----------------------------------------------------------------------

    /// <summary>
    /// Show the tutorial overlay for the specified tutorial level index.
    /// </summary>
    /// <param name="s">Tutorial index (0-based).</param>
    public override void DisplayTuto(int s)
    {
        UIManager.Tuto.ShowTuto(s, _l);
    }

    /// <summary>
    /// Coroutine that plays back the scripted tutorial moves automatically,
    /// showing a hand cursor and step-by-step guidance on each board.
    /// </summary>
    /// <returns></returns>
    public override IEnumerator PlayAutoTuto()
    {
        moving_auto = true;

        foreach (Cell c in cells)
            c.retry_sol_flagged = true;

        locked = true;

        yield return new WaitForSeconds(0.5f);

        Transform sq = GameObject.Find("SquareRoot").transform;

        int count = UIManager.Tuto.GetAutoCount();

        for (int i = 0; i < count; i++)
        {
            Move m = UIManager.Tuto.GetMove(i);

            // Negative coordinates indicate the end-of-tutorial marker
            if (m.from.x < 0)
                break;

            Cell c1 = this[m.from.x, m.from.y];
            Cell c2 = this[m.to.x, m.to.y];

            // Slow down animation for tutorial clarity
            c1.cellBox.speed = 0.5f;

            if (c2 != null)
                c2.cellBox.speed = 0.5f;

            // Compute world-space positions for the hand cursor arrows
            Vector3 _v1 = cells[0].cellBox.GetWorldPosition(m.from.x, m.from.y);
            _v1.x += sq.localPosition.x;
            _v1.y += sq.localPosition.y;
            _v1   = cells[0].transform.TransformVector(_v1);

            Vector3 _v2 = cells[0].cellBox.GetWorldPosition(m.to.x, m.to.y);
            _v2.x += sq.localPosition.x;
            _v2.y += sq.localPosition.y;
            _v2   = cells[0].transform.TransformVector(_v2);

            // Show the hand cursor hint for this step
            UIManager.Tuto.AutoStep(_v1, _v2);

            int dx = m.to.x - m.from.x;
            int dy = m.to.y - m.from.y;

            if (dx != 0)
                dy = 0;

            if (c1 == null)
                yield break;

            yield return StartCoroutine(hintMove(c1, dx, dy, true));
        }

        // Show the final player hint (what the player should try)
        Move pm = UIManager.Tuto.GetPlayerMove();

        if (cells.Count > 0)
        {
            Vector3 _v1 = cells[0].cellBox.GetWorldPosition(pm.from.x, pm.from.y);
            _v1.x += sq.localPosition.x;
            _v1.y += sq.localPosition.y;
            _v1   = cells[0].transform.TransformVector(_v1);

            Vector3 _v2 = cells[0].cellBox.GetWorldPosition(pm.to.x, pm.to.y);
            _v2.x += sq.localPosition.x;
            _v2.y += sq.localPosition.y;
            _v2   = cells[0].transform.TransformVector(_v2);

            UIManager.Tuto.PlayerStep(_v1, _v2);
        }

        locked      = false;
        moving_auto = false;

        foreach (Cell c in cells)
            c.retry_sol_flagged = false;
    }

    // -----------------------------------------------------------------------
    // Move handling
    // -----------------------------------------------------------------------

    /// <summary>
    /// Attempt to move a cell in a direction. Validates tutorial constraints,
    /// locks input, and starts the move coroutine with gravity/combo resolution.
    /// </summary>
    /// <param name="c">Cell to move.</param>
    /// <param name="dx">Horizontal direction (-1, 0, 1).</param>
    /// <param name="dy">Vertical direction.</param>
    public override void move(Cell c, int dx, int dy)
    {
        // Block moves if out of moves
        if (moves <= 0 && _max > 0)
            return;

        // Enforce tutorial move restrictions
        int tuto = UIManager.Tuto.GetTutoLevel(Globals.I.LevelNum);

        if (tuto > -1 && !DebugConfig.QuickLoad)
        {
            Cell.Coord start = UIManager.Tuto.GetPlayerMove(tuto);
            Cell.Coord end   = UIManager.Tuto.GetPlayerEnd(tuto);

            // On tutorial levels only the scripted direction is accepted; any other swipe is
            // ignored, whichever cell it starts on.
            if ((dx != end.x - start.x) || (dy != end.y - start.y))
                return;
        }

        have_suppressline = false;

        if (!c.canMoveTo(dx, dy))
            return;

        // The lock is checked after canMoveTo, so a rejected move never takes the lock.
        if (locked)
            return;

        locked = true;
        UIManager.Tuto.HideHand();

        move_routine = applyMove(c, dx, dy);

        StartCoroutine(move_routine);

        // right_only is set when the board is built and cleared by any move that is not to the
        // right, so the "only to the right" stat counts levels won with right moves alone.
        if (dx != 1)
            right_only = false;
    }

    /// <summary>
    /// Coroutine that processes a cell move with gravity, combo checks, and
    /// restart detection, then checks for win or lose.
    /// </summary>
    /// <param name="c">Cell to move.</param>
    /// <param name="dx">Horizontal direction.</param>
    /// <param name="dy">Vertical direction.</param>
    /// <returns></returns>
    protected override IEnumerator applyMove(Cell c, int dx, int dy)
    {
        // The snapshot is taken before the move so that CancelAction can restore the board exactly
        // as it was before this move.
        previousCells.Clear();

        foreach (Cell _c in cells)
            previousCells.Add(new VirtualCell(_c));

        yield return new WaitForEndOfFrame();

        bool moved = false;

        if (c.move(dx, dy))
        {
            moved = true;
            moves--;
        }
        else
        {
            SoundEventManager.I.Play(AudioCollection.I.sfx_ingame_swap_fail);
        }

        if (Globals.I.LevelNum > 5)
            UIManager.I.ActivateRetry(true);

        int combo = 0;
        bool wait = true;

        bool continue_ = false;

        do
        {
            // Pause respect
            if (gs.paused)
            {
                yield return new WaitForEndOfFrame();
                continue_ = true;
            }
            else
            {
                if (wait)
                    yield return new WaitForSeconds(0.5f);

                wait = ApplyGravity();

                if (wait)
                    yield return new WaitForSeconds(0.5f);

                if (restarted)
                    break;

                // A move that failed never chains combos; only gravity runs, once.
                continue_ = (moved && CheckCombos());
                wait = continue_;

                if (wait)
                {
                    combo++;

                    switch (combo)
                    {
                        case 1:
                            switch (combo_time == 0 ? 0 : (combo_time - 1) % 3)
                            {
                                case 0:
                                    SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_ingame_combo1);
                                    break;

                                case 1:
                                    SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_ingame_combo2);
                                    break;

                                default:
                                    SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_ingame_combo3);
                                    break;
                            }
                            break;

                        case 2:
                            SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_ingame_combo2);
                            break;

                        default:
                            SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_ingame_combo3);
                            break;
                    }
                }
            }

        } while (continue_);

        restarted = false;
        locked = false;
        combo_time++;
        // Fires after the win check, so a board that is both cleared and in a lose state would run
        // both paths; CheckLonely is false on an empty board, which prevents that.
        last_move = 3f;

        if (cells.Count == 0)
        {
            // Track "right only" completion for analytics
            if (_max > 2 && right_only)
                Globals.I.onlytotheright.val++;

            UIManager.I.ActivateRetry(false);

            Track("goodjob", (moves > 0) ? moves.ToString("000") : string.Empty);
            gs.Win(moving_auto, coins);
        }

        // Check for lose conditions (only 1-2 cells of a color left, or no moves left)
        if (CheckLonely())
        {
            StartCoroutine(WaitForDeformee());
        }
        else if (moves == 0 && cells.Count > 0)
        {
            StartCoroutine(WaitForDeformee());
        }

        move_routine = null;
    }

    /// <summary>
    /// Coroutine that plays the "deformee" visual feedback when the player
    /// cannot solve the puzzle, then offers video rewards (move or solution).
    /// </summary>
    /// <returns></returns>
    IEnumerator WaitForDeformee()
    {
        deforme_playing = true;
        bool lonely = false;

        // Case 1: lonely cells (only 1-2 of a color remaining)
        if (CheckLonely())
        {
            lonely = true;
            sp.gameObject.SetActive(true);

            for (int i = 0; i < 6; i++)
            {
                List<Cell> c = cells.FindAll((Cell cc) =>
                {
                    return cc.colorId == i;
                });

                int cell_c = 0;

                foreach (Cell _c in c)
                    cell_c += _c.h;

                if (cell_c < 3 && c.Count > 0)
                {
                    float middle = _l.w / 2.0f;
                    Transform sq = GameObject.Find("SquareRoot").transform;
                    float columnStep = -11;
                    // The marker is placed over the first colour found with fewer than 3 height
                    // units; -11 and the -5 offset for even widths match the sprite's screen
                    // spacing.
                    float columnOffset = c[0].x - (middle - _l.w % 2 / 2.0f);
                    float _x  = columnStep * columnOffset + (_l.w % 2 == 0 ? -5 : 0);

                    sp.target = new Vector3(_x, 70 + (c[0].y + (c[0].h - 1)) * 11, 230f);
                    break;
                }
            }

            Track("gameover/invalid");
        }
        // Case 2: out of moves
        else if (moves <= 0)
        {
            sp_ui.gameObject.SetActive(true);

            if (Globals.UseCoins)
            {
                // The sprite x is mapped from the move panel position by the ratio 20.8 / -234.43.
                float x = MovePanel[1].transform.localPosition.x * 20.8f / -234.43f;
                sp_ui.target = new Vector3(x, 135.5f, 230f);
            }
            else
            {
                sp_ui.target = new Vector3(-0.08f, 305f, 227.6f);
            }

            Track("gameover/move");
        }

        yield return new WaitForSeconds(0.5f);

        deforme_playing = false;

        // Offer video rewards if ads are available
        if (UnityAdsManager.I.isUnityAdsReady())
        {
            // The solution video is offered on every third stuck restart (3, 6, 9...) before the
            // extra-move or undo offers.
            if (restart_count >= 3 && (restart_count % 3) == 0)
            {
                UnityAdsManager.I.AskForSolution();
                Track("video/solution");
            }
            else if (moves == 0 && !lonely)
            {
                // Only one rewarded extra move is allowed per level run; move_added is reset on
                // Restart and Init.
                if (!move_added)
                {
                    UnityAdsManager.I.AskForOneMoreMove();
                    Track("video/move");
                }
                else
                {
                    gs.Lost();
                }
            }
            else if (!move_cancel)
            {
                UnityAdsManager.I.AskForCancelLastMove();
                Track("video/invalid");
            }
            else
            {
                gs.Lost();
            }
        }
        else
        {
            gs.Lost();
        }
    }

    /// <summary>
    /// Check if any color has only 1-2 cells remaining, meaning the puzzle is
    /// unsolvable without combos.
    /// </summary>
    /// <returns>True if any color group has ≤2 total height.</returns>
    bool CheckLonely()
    {
        foreach (Cell c in cells)
        {
            Cell __c = c;
            List<Cell> coloredCells = cells.FindAll((Cell cc) => { return __c.colorId == cc.colorId; });

            int total = 0;
            foreach (Cell _c in coloredCells)
                total += _c.h;

            if (total <= 2)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Undo the last move by restoring the saved board state and re-enabling one move.
    /// </summary>
    public override void CancelAction()
    {
        ClearLevel();

        int count = 0;

        // Restored cells get no id, unlike the ones built by BuildLevel, so the hint's id fallback
        // will not find them.
        foreach (VirtualCell c in previousCells)
        {
            Cell _c;

            if (c.h == 2)
                _c = prefabManager.GetRectangle(c.color, c.x, c.y);
            else
                _c = prefabManager.GetBox(c.color, c.x, c.y);

            if (c.locked)
                _c.SetFullLocked();

            if (c.onlyHorizontal)
                _c.SetOnlyHorizontal();

            if (c.onlyVertical)
                _c.SetOnlyVertical();

            _c.name = "Square " + count++;
        }

        move_cancel = true;
        // Gives back the move spent by the undone move.
        moves++;

        sp.transform.position    = new Vector3(0f, 95f,  227.6f);
        sp_ui.transform.position = new Vector3(0f, 276f, 227.6f);
        sp.gameObject.SetActive(false);
        sp_ui.gameObject.SetActive(false);
    }

    /// <summary>
    /// Grant an additional move via a rewarded video for the current challenge level.
    /// </summary>
    public void AddMove()
    {
        moves++;
        move_added = true;

        sp.transform.position    = new Vector3(0f, 95f,  227.6f);
        sp_ui.transform.position = new Vector3(0f, 276f, 227.6f);
        sp.gameObject.SetActive(false);
        sp_ui.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns true if the board is about to reach a lose state
    /// (a color cannot be cleared, out of moves, or deformee animation active).
    /// Used to decide whether a restart should be blocked.
    /// </summary>
    public override bool GoingToWinOrLost()
    {
        // Being out of moves, having a colour that cannot be cleared, or having the deformee
        // animation playing all count as a pending end state.
        return CheckLonely() || moves == 0 || deforme_playing;
    }

    /// <summary>
    /// Calculate the coin reward based on full solution length and combo sizes.
    /// </summary>
    void SetCoins()
    {
        coins = 0;

        // Levels 1 to 5 never award coins; coins stays 0 for them.
        if (Globals.I.LevelNum < 6)
            return;

        List<VirtualCell> newCells = new List<VirtualCell>();

        foreach (Cell c in cells)
            newCells.Add(new VirtualCell(c));

        int count = newCells.Count;

        // Simulate each solution move and compute coins
        for (int i = 0; i < _l.solution.Count; i++)
        {
            Cell.Coord source = _l.solution[i].from;
            Cell.Coord target = _l.solution[i].to;

            // The source and target cells are swapped in the simulation; if the target square is
            // empty only the source moves, which is a plain slide.
            VirtualCell sourceCell = newCells.Find((VirtualCell __c) => { return __c.x == source.x && __c.y == source.y; });
            VirtualCell targetCell = newCells.Find((VirtualCell __c) => { return __c.x == target.x && __c.y == target.y; });

            if (sourceCell != null)
            {
                sourceCell.x = target.x;
                sourceCell.y = target.y;
            }

            if (targetCell != null)
            {
                targetCell.x = source.x;
                targetCell.y = source.y;
            }

            // Apply combos
            TestList(newCells);

            // count holds the number of cells before this solution step, so the difference is how
            // many were cleared by the swap and its chained combos.
            int difference = (count - (newCells.Count));

            // When a step removes nothing, difference falls back to the whole remaining count, so
            // that step pays as if every cell had been cleared; for example 9 cells left gives 9 *
            // 25 = 225 coins.
            if (difference == 0)
                difference = count;

            // Score per cell removed
            coins += difference * 25;

            // Bonus for combo size
            if (difference >= 6)
                coins += 250;
            else if (difference == 5)
                coins += 175;
            else if (difference == 4)
                coins += 100;

            // Re-apply gravity for next simulation step
            ApplyGravityCopyCell(newCells);

            count = newCells.Count;
        }

        // Multiply by the level's magic number
        coins *= MagicNumber;
        UIManager.SetToWinCoins(coins);
    }

    /// <summary>
    /// Simulate a combo check on a list of Cell objects, removing matching cells.
    /// Returns true if the board is empty or a color can no longer be cleared.
    /// </summary>
    bool TestList(List<Cell> c)
    {
        bool[,] remove;

        // One extra column and row keep the i + 1 and j + 1 writes in bounds at the right and top
        // edges; i - 1 and j - 1 only get written when a neighbour exists there, so they are never
        // below zero.
        remove = new bool[sx + 1, sy + 1];

        // Find horizontal and vertical matches
        for (int i = 0; i < sx; i++)
        {
            for (int j = 0; j < sy; j++)
            {
                Cell cc = c.Find((Cell __c) => { return (__c.x == i && __c.y == j); });
                Cell lcc = c.Find((Cell __c) => { return (__c.x == i - 1 && __c.y == j); });
                Cell rcc = c.Find((Cell __c) => { return (__c.x == i + 1 && __c.y == j); });

                // Cell is a UnityEngine.Object, so this test uses Unity's implicit bool, which is
                // false for null and for destroyed objects.
                if (cc)
                {
                    int color_ = cc.colorId;

                    // Horizontal 3-in-a-row
                    if (lcc && rcc && (lcc.colorId == color_) && rcc.colorId == color_)
                    {
                        remove[i - 1, j] = true;
                        remove[i,   j] = true;
                        remove[i + 1, j] = true;
                    }

                    // Vertical 3-in-a-row
                    lcc = c.Find((Cell __c) => { return (__c.x == i && __c.y == j - 1); });
                    rcc = c.Find((Cell __c) => { return (__c.x == i && __c.y == j + 1); });

                    if (lcc && rcc && (lcc.colorId == color_) && rcc.colorId == color_)
                    {
                        remove[i,   j - 1] = true;
                        remove[i, j] = true;
                        remove[i,   j + 1] = true;
                    }
                }
            }
        }

        // Remove matched cells
        for (int i = 0; i < sx; i++)
        {
            for (int j = 0; j < sy; j++)
            {
                if (remove[i, j])
                {
                    Cell _c = c.Find((Cell __c) => { return (__c.x == i && __c.y == j); });

                    if (_c)
                        c.Remove(_c);
                }
            }
        }

        // Returns true both when the board is empty and when a colour has 2 or fewer height units
        // left, so the caller cannot tell a win from a dead board by this value.
        if (c.Count == 0)
            return true;

        // Check for lonely cells (1-2 of a color remaining = loss potential)
        foreach (Cell cc in c)
        {
            Cell __c = cc;
            List<Cell> l = c.FindAll((Cell _c) => { return __c.colorId == _c.colorId; });

            int _count = 0;

            foreach (Cell _c in l)
                _count += _c.h;

            // A colour with total height 2 or less can never make three in a row again; a height-2
            // rectangle counts as two units.
            if (_count <= 2)
                return true;
        }

        // Try gravity and recurse if cells moved
        if (ApplyGravityCopyCell(c))
            return TestList(c);

        return false;
    }

    /// <summary>
    /// Simulate combo check on a list of VirtualCell structs, removing matched cells.
    /// </summary>
    void TestList(List<VirtualCell> c)
    {
        bool[,] remove;

        remove = new bool[sx + 1, sy + 1];

        for (int i = 0; i < sx; i++)
        {
            for (int j = 0; j < sy; j++)
            {
                VirtualCell cc  = c.Find((VirtualCell __c) => { return (__c.x == i && __c.y == j); });
                VirtualCell lcc = c.Find((VirtualCell __c) => { return (__c.x == i - 1 && __c.y == j); });
                VirtualCell rcc = c.Find((VirtualCell __c) => { return (__c.x == i + 1 && __c.y == j); });

                if (cc == null)
                    continue;

                int color_ = cc.color;

                if (lcc != null && rcc != null && (lcc.color == color_) && rcc.color == color_)
                {
                    remove[i - 1, j] = true;
                    remove[i,   j] = true;
                    remove[i + 1, j] = true;
                }

                lcc = c.Find((VirtualCell __c) => { return (__c.x == i && __c.y == j - 1); });
                rcc = c.Find((VirtualCell __c) => { return (__c.x == i && __c.y == j + 1); });

                if (lcc != null && rcc != null && (lcc.color == color_) && rcc.color == color_)
                {
                    remove[i,   j - 1] = true;
                    remove[i, j] = true;
                    remove[i,   j + 1] = true;
                }
            }
        }

        for (int i = 0; i < sx; i++)
        {
            for (int j = 0; j < sy; j++)
            {
                if (remove[i, j])
                {
                    VirtualCell _c = c.Find((VirtualCell __c) => { return (__c.x == i && __c.y == j); });

                    if (_c != null)
                        c.Remove(_c);
                }
            }
        }
    }

    /// <summary>
    /// Simulate gravity on a list of VirtualCell structs (cells fall one per iteration).
    /// </summary>
    void ApplyGravityCopyCell(List<VirtualCell> _cells)
    {
        bool found;

        do
        {
            found = false;

            for (int i = 0; i < sx; i++)
            {
                // Rows are scanned top to bottom down to 1, so row 0 never falls, and each pass
                // drops a cell by at most one row; the outer loop repeats until a full pass moves
                // nothing.
                for (int j = sy - 1; j >= 1; j--)
                {
                    VirtualCell c = _cells.Find((VirtualCell __c) => { return (__c.x == i && __c.y == j); });

                    VirtualCell clow = _cells.Find((VirtualCell __c) =>
                    {
                        // A height-2 cell blocks the cell above from two rows down, because its
                        // origin y is its lower row; for example a rectangle at y=2 supports a
                        // cell at y=4.
                        return ((__c.x == i) && (__c.y == j - 1) && __c.h == 1)
                            || ((__c.x == i) && (__c.y == j - 2) && __c.h == 2);
                    });

                    if (c != null && clow == null)
                    {
                        c.y--;
                        found = true;
                    }
                }
            }

        } while (found);
    }

    /// <summary>
    /// Simulate gravity on a list of Cell objects.
    /// Returns true if any cell moved.
    /// </summary>
    bool ApplyGravityCopyCell(List<Cell> _cells)
    {
        bool found;
        bool going_moving = false;

        do
        {
            found = false;

            for (int i = 0; i < sx; i++)
            {
                for (int j = sy - 1; j >= 1; j--)
                {
                    Cell c = _cells.Find((Cell __c) => { return (__c.x == i && __c.y == j); });

                    Cell clow = _cells.Find((Cell __c) =>
                    {
                        return ((__c.x == i) && (__c.y == j - 1) && __c.h == 1)
                            || ((__c.x == i) && (__c.y == j - 2) && __c.h == 2);
                    });

                    // Only moves a simulated cell when the live board also has a cell at (i, j)
                    // and nothing below it, so this simulation depends on the real grid, not just
                    // the list passed in.
                    if (this[i, j] && (this[i, j - 1] == null) && c != null && clow == null)
                    {
                        c.y--;
                        found = true;
                    }
                }
            }

            going_moving = (going_moving || found);

        } while (found);

        return going_moving;
    }

    /// <summary>
    /// Check if a cell can be moved interactively — adds a guard against moves
    /// during the deformee animation.
    /// </summary>
    /// <param name="c">Cell to validate.</param>
    /// <returns>True if the move is allowed.</returns>
    public override bool CanMove(Cell c)
    {
        return base.CanMove(c) && !deforme_playing;
    }

    // -----------------------------------------------------------------------
    // Analytics tracking
    // -----------------------------------------------------------------------

    /// <summary>
    /// Send a challenge-specific analytics event with mode, identifier, and outcome.
    /// </summary>
    /// <param name="before">Event name (restart, goodjob, gameover/...).</param>
    /// <param name="after">Optional suffix appended to the event path.</param>
    public override void Track(string before, string after = "")
    {
        string res = "challenge/" + before + "/";
        // The level is shown within its pack as (LevelNum % 20) + 1 with three digits, so packs
        // hold 20 levels; for example LevelNum 45 in pack index 2 gives "003-006".
        res += (UIManager.I.current_pack + 1).ToString("000") + "-" + ((Globals.I.LevelNum % 20) + 1).ToString("000");

        if (after != string.Empty)
            res += "/" + after;

        PluginScript.Instance.track(res);
    }
}
