using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Assertions;

public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// Cached scene instance returned by I; it stays null until the first access finds one.
    /// </summary>
    private static LevelManager _I = null;
    /// <summary>
    /// Percent chance, compared with Random.Range(0, 100), that a column group gets one two-high
    /// cell, which takes the place of one of its cells.
    /// </summary>
    public int ratio_2h;
    /// <summary>
    /// Percent chance that one cell of a new group gets a movement constraint: horizontal-only,
    /// vertical-only or locked, one third each.
    /// </summary>
    public int ratio_locked;
    /// <summary>
    /// _min and _max feed Random.Range(int, int), whose upper bound is exclusive, so 6 and 20 give
    /// a target of 6 to 19 cells.
    /// </summary>
    public int _min = 6;
    public int _max = 20;
    /// <summary>
    /// Target number of distinct colors after merging; the final mapping draws from a permutation
    /// of six values.
    /// </summary>
    public int _colors = 6;
    /// <summary>
    /// Next temporary color id. Each SetTempColors call takes one, so every placed group gets its
    /// own id; it is reset to 0 for each level.
    /// </summary>
    int colorcall = 6;
    public static LevelManager I
    {
        get
        {
            // The first access searches the scene and caches the result; with no LevelManager in
            // the scene this returns null and the static entry points throw when they dereference
            // it.
            if (_I == null)
            {
                _I = FindObjectOfType<LevelManager>();
            }
            return _I;
        }
    }

    /// <summary>
    /// Running id handed to each new VirtualCell; it is reset to 0 at the start of GenerateLevel,
    /// so ids are unique only within one level.
    /// </summary>
    private int cellID;

    /// <summary>
    /// Writes the defaults back into the shared instance, so values from an earlier call of the
    /// three-argument overload don't carry over.
    /// </summary>
    public static Level GenerateRandomLevel()
    {
        I._min = 6;
        I._max = 20;
        I._colors = 6;

        return I.GenerateLevel();
    }

    /// <summary>
    /// The arguments remain stored on the instance after the call returns.
    /// </summary>
    public static Level GenerateRandomLevel(int min, int max, int colors)
    {
        I._min = min;
        I._max = max;
        I._colors = colors;

        return I.GenerateLevel();
    }

    /// <summary>
    /// Each round inserts a group of cells with one temporary color, which forms a match, then
    /// records a move that breaks that match. Returns null once 101 rounds pass without reaching
    /// the target count. A seed of -1 leaves the global random state as it is.
    /// </summary>
    Level GenerateLevel(int seed = -1)
    {
        cellID = 0;
        colorcall = 0;
        // Makes UnityEngine.Assertions failures throw instead of only logging, so a failed level
        // check aborts generation.
        Assert.raiseExceptions = true;
        if (seed != -1)
        {
            Random.seed = seed;
        }
        Level l = new Level();
        l.solution = new List<Move>();
        l.ToGenerate = new List<VirtualCell>();

        // Target total cell count; the loop ends once ToGenerate holds at least this many cells.
        int nbBlocks = Random.Range(_min, _max);
        int _created = 0;

        int whileguard = 0;

        while (nbBlocks > _created) //WHILE THERE ARE STILL CELLS TO PUT IN THE GRID
        {
            // The guard counts every round, rejected ones included; after 101 rounds the whole
            // level is abandoned and null returned, so callers must handle null.
            if (whileguard++ > 100)
            {
                return null;
            }
            // Groups are capped at four cells and at the number still needed: with a target of 10
            // and 8 placed, the cap is 2.
            VirtualCell[] cells0 = Add(l, Mathf.Min(4, nbBlocks - _created));
            // A null group means CreateLine or CreateColumn found no room, or the insertion made
            // existing cells match; in that case Add has already run gravity.
            if (cells0 == null) //IF THE LEVEL IS COMPLETED WE COULDN'T PLACE OUR CELL SO WE TRY ANOTHER ONE
            {
                continue;
            }

            // The group must be in ToGenerate before the overlap test and Stabilized, because both
            // look cells up through the level.
            l.ToGenerate.AddRange(cells0);

            // A group that overlaps an existing cell is removed again and the round is retried.
            if (ifSomeOnSameSpot(l)) //DEBUG
            {
                Backtrack(l, cells0);
                continue;
            }

            CheckIfSomeOnSameSpot(l);
            Level ret = null;
            // Up to ten attempts at chaining a second group; each attempt works on a fresh copy,
            // so l stays unchanged until one succeeds.
            for (int i = 0; ret == null && i < 10; i++)
            {
                ret = addAux(cells0, l, nbBlocks, _created);
            }
            if (ret == null)
            {
                // Fallback that breaks the group's match on l itself. Stabilized may remove the
                // group entirely, and then the recoloring only touches cells that are no longer in
                // the level.
                l = Stabilized(cells0, l);
                SetTempColors(cells0, l);
            }
            else
            {
                l = ret;
            }


            CheckIfSomeOnSameSpot(l);
            CheckIfSomeOnSameSpot(l);
            // The count is re-read from the level rather than incremented, because Stabilized can
            // backtrack the group and addAux adds a second group.
            _created = l.ToGenerate.Count; //IF THE CELLS ARE REALLY PLACED
        }

        CheckIfSomeAreNeg(l);
        CheckIfSomeOnSameSpot(l);
        
        l.Assert(null);
        // Colors are finalized while the solution is still in generation order; SetColors_aux
        // reverses its clone's list to replay it.
        SetColors(l);
        // Each recorded move broke a freshly placed match, so the player applies them last-first
        // to rebuild those matches.
        l.solution.Reverse();

        return l;
    }

    /// <summary>
    /// Gives cells0 its temporary color on a copy of l, then tries to place a second group there.
    /// Returns null unless that group alone forms a match and can then be stabilized; l itself is
    /// never modified.
    /// </summary>
    private Level addAux(VirtualCell[] cells0, Level l, int nbBlocks, int _created)
    {
        // Maps each cells0 entry to the copy's object at the same ToGenerate index, so coloring
        // and the later steps act on the copy, not on l.
        VirtualCell[] cells0copy = new VirtualCell[cells0.Length];
        Level copy = new Level(l);
        for (int i = 0; i < cells0.Length; i++)
        {
            cells0copy[i] = copy.ToGenerate[l.ToGenerate.IndexOf(cells0[i])];
        }
        cells0 = cells0copy;

        l = copy;
        SetTempColors(cells0, l);

        VirtualCell[] cells1 = Add(l, Mathf.Min(4, nbBlocks - _created));
        if (cells1 == null)
            return null;

        l.ToGenerate.AddRange(cells1);

        if (ifSomeOnSameSpot(l))
        {
            return null;
        }

        int count = HowMuchCombos(l);
        // Accepted only when the number of matched positions equals the group size. For example, a
        // 3-cell line must give exactly 3, so no other cell, cells0 included, sits in a match.
        if (count != cells1.Length)
        {
            return null;
        }

        // Stabilized returns the chosen clone, or the copy with cells1 removed, and repoints
        // cells1 into it before the group is colored.
        l = Stabilized(cells1, l);
        SetTempColors(cells1, l);

        return l;
    }

    void CheckIfSomeAreNeg(Level l)
    {
    }

    public static void CheckIfSomeOnSameSpot(Level l, Level exl = null)
    {
    }

    /// <summary>
    /// Returns true if two cells share a slot. For each cell it counts the cells in the same column
    /// whose span [y, y + h) contains its base row; only the cell itself should. Example: a
    /// two-high cell at (2,1) covers rows 1 and 2, so a cell at (2,2) finds two owners.
    /// </summary>
    public static bool ifSomeOnSameSpot(Level l, Level exl = null)
    {
        for (int i = 0; i < l.ToGenerate.Count; i++)
        {
            List<VirtualCell> c = l.ToGenerate.FindAll(_c => _c.x == l.ToGenerate[i].x && l.ToGenerate[i].y >= _c.y && l.ToGenerate[i].y < _c.y + _c.h);
            if (c.Count != 1)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Select the column randomly ie the x-index
    /// Select the start y randomly, below the highest cell of that column
    /// Select randomly the number of cells created
    /// Select a type of placement: line or column
    /// </summary>
    VirtualCell[] Add(Level l, int max)
    {
        // The group size comes from GetNumberCell, and the ids come from cellID.
        int nCells = GetNumberCell(max);
        VirtualCell[] cells = new VirtualCell[nCells];
        for (int i = 0; i < nCells; i++)
        {
            cells[i] = new VirtualCell(cellID++);
        }

        // The anchor column is uniform over 0 to 6. The row is drawn below the highest base row in
        // that column (exclusive upper bound), so it is 0 in an empty column and the group is
        // inserted into an existing stack rather than placed on top.
        int x = Random.Range(0, 7);
        List<VirtualCell> preexist = l.ToGenerate.FindAll(c => c.x == x);
        int maxy = 0;
        foreach (VirtualCell vc in preexist)
        {
            maxy = Mathf.Max(maxy, vc.y);
        }

        int y = Random.Range(0, maxy);

        cells[0].x = x;
        cells[0].y = y;
        cells[0].h = 1;

        // Random.Range(1, 3) yields 1 or 2; on an empty grid a line is always used.
        int next = Random.Range(1, 3);

        if (next == 1 || l.ToGenerate.Count == 0)
        {
            cells = CreateLine(l, cells);
        }
        else if (next == 2)
        {
            cells = CreateColumn(l, cells);
        }
        // Tolerates a null group from CreateLine or CreateColumn.
        SetSpecialCells(cells);

        // The new cells are not in ToGenerate yet, so this catches matches among existing cells
        // caused by pushing them up. The group is dropped and the grid settled, but the pushed
        // cells keep their new rows.
        if (CheckCombos(l))
        {
            cells = null;
            ApplyGravity(l);
        }
        return cells;
    }


    private int MaxYCreated(Level l)
    {
        int max = 0;
        foreach (VirtualCell vc in l.ToGenerate)
        {
            max = Mathf.Max(max, vc.y);
        }
        return max;
    }


    /// <summary>
    /// Places the group as a horizontal line at the anchor row, slides it down onto support, and
    /// pushes existing cells at and above that row up by one. Returns null after 51 failed draws,
    /// or if a pushed cell would leave rows 0 to 5; both cases return before anything in l changes.
    /// </summary>
    private VirtualCell[] CreateLine(Level l, VirtualCell[] cells)
    {
        int selected;
        int cpt = 0;
        bool trueline = true;
        do
        {
            trueline = true;
            // selected is the group index that sits on the anchor column, so the line covers x
            // from anchor − selected to anchor + (length − selected − 1). Example: with anchor 5
            // and length 4, selected 3 spans columns 2 to 5, while selected 0 would reach column 8
            // and is redrawn.
            selected = Random.Range(0, cells.Length);
            if ((cells[0].x - selected >= 0) || (cells[0].x + (cells.Length - selected - 1) <= 6))
            {
                for (int x = selected - 1; x >= 0; x--)
                {
                    // Any covered column that already holds more than six cells rejects the draw.
                    if (l.ToGenerate.FindAll(_c => _c.x == cells[0].x - (selected - x)).Count > 6)
                    { trueline = false; }
                }
                for (int x = selected; x < cells.Length; x++)
                {
                    if (l.ToGenerate.FindAll(_c => _c.x == cells[0].x + (x - selected)).Count > 6)
                    { trueline = false; }
                }
            }
            if (cpt++ > 50)
            {
                cells = null; ; return cells;

            }
        }
        while ((cells[0].x - selected < 0) || (cells[0].x + (cells.Length - selected - 1) > 6) || !trueline);
        cells[selected].x = cells[0].x;
        cells[selected].y = cells[0].y;
        cells[selected].h = 1;
        for (int i = selected - 1; i >= 0; i--)
        {
            cells[i].x = cells[selected].x - (selected - i);
            cells[i].y = cells[selected].y;
            cells[i].h = 1;
        }

        for (int i = selected + 1; i < cells.Length; i++)
        {
            cells[i].x = cells[selected].x + (i - selected);
            cells[i].y = cells[selected].y;
            cells[i].h = 1;
        }
        bool collide = true;
        // Lowers the whole line one row at a time while any of its cells has an empty slot beneath
        // it, or sits in the upper half of a two-high cell, where both rows return the same cell.
        // Example: a line at row 3 over stacks one cell high ends at row 1.
        while (cells[0].y > 0 && collide)
        {
            collide = false;
            for (int i = 0; i < cells.Length; i++)
            {
                if (l[cells[i].x, cells[i].y - 1] == null)
                {
                    collide = true;
                }
                if (cells[i].y != 0 && l[cells[i].x, cells[i].y] == l[cells[i].x, cells[i].y - 1])
                {
                    collide = true;
                }
            }
            if (collide)
            {
                for (int i = 0; i < cells.Length; i++)
                {
                    cells[i].y -= 1;
                }
            }
        }
        // Existing cells in the line's columns whose top reaches above the line's row, meaning the
        // cell at that row and everything above it; these shift up to make room.
        List<VirtualCell> oldies = l.ToGenerate.FindAll(c => new List<VirtualCell>(cells).Exists(c2 => c2.x == c.x && c2.y < c.y + c.h));
        foreach (VirtualCell vc in oldies)
        {
            // Checked in a separate pass before any shift, so a rejection leaves l unchanged. A
            // cell at row 4 may move to row 5 (4+1+1 = 6), but one at row 5 may not.
            if (vc.y + vc.h + 1 > 6)
            {
                cells = null; ; return cells;
            }
        }

        foreach (VirtualCell vc in oldies)
        {
            vc.y += 1;
        }

        return cells;
    }

    /// <summary>
    /// Places the group as a vertical stack in a column holding fewer than five cells, optionally
    /// makes one cell two-high, drops the stack onto support, and pushes the cells at or above it
    /// up by the stack's height. Returns null after 51 column draws, or when a pushed cell would
    /// leave rows 0 to 5.
    /// </summary>
    private VirtualCell[] CreateColumn(Level l, VirtualCell[] cells)
    {
        int cpt = 0;
        do
        {
            // Only the column is redrawn; cells[0].y is still the row that Add chose.
            cells[0].x = Random.Range(0, 7);
            if (cpt++ > 50)
            {
                cells = null;
                return cells;
            }
        } while (l.ToGenerate.FindAll(_c => _c.x == cells[0].x).Count >= 5);


        int selected;
        // Picks which group index sits at the anchor row, so the stack stays within rows 0 to 6.
        do
        {
            selected = Random.Range(0, cells.Length);
        } while ((cells[0].y - selected < 0) || (cells[0].y + (cells.Length - selected - 1) > 6));
        cells[selected].x = cells[0].x;
        cells[selected].y = cells[0].y;
        cells[selected].h = 1;
        for (int i = selected - 1; i >= 0; i--)
        {
            cells[i].x = cells[selected].x;
            cells[i].y = cells[selected].y - (selected - i);
            cells[i].h = 1;
        }

        for (int i = selected + 1; i < cells.Length; i++)
        {
            cells[i].x = cells[selected].x;
            cells[i].y = cells[selected].y + (i - selected);
            cells[i].h = 1;
        }

        int chance2h = UnityEngine.Random.Range(0, 100);
        if (chance2h < ratio_2h && cells.Length < 7)
        {
            // An index from 0 to length − 2 becomes two high, the cells above it move up one, and
            // the last cell is dropped, so the stack keeps its height. Example: three cells at
            // rows 0, 1, 2 with index 0 give rows 0 (h 2), 2 and 3; the row-3 cell is dropped,
            // leaving rows 0 to 2 covered by two cells.
            chance2h = UnityEngine.Random.Range(0, cells.Length - 1);
            cells[chance2h].h = 2;
            for (int i = chance2h + 1; i < cells.Length; i++)
            {
                cells[i].y++;
            }
            // The shortened array is rebuilt through the VirtualCell(VirtualCell) constructor from
            // the first length − 1 entries.
            VirtualCell[] newcells = new VirtualCell[cells.Length - 1];
            for (int i = 0; i < cells.Length - 1; i++)
            {
                newcells[i] = new VirtualCell(cells[i]);
            }
            cells = newcells;
        }

        // Slides the stack down while the slot below its bottom is empty; if it passes row 0, the
        // cells are restacked from row 0 using their index as the row.
        if (cells[0].y > 0)
        {
            while (l[cells[0].x, cells[0].y - 1] == null)
            {
                for (int i = 0; i < cells.Length; i++)
                {
                    cells[i].y--;
                }
                if (cells[0].y < 0)
                {
                    for (int i = 0; i < cells.Length; i++)
                    {
                        cells[i].y = i;
                    }
                    break;
                }
            }
        }

        // Existing cells in the column at or above the stack's bottom row. They are pushed up by
        // the total height of the new cells, with two-high cells counting twice.
        List<VirtualCell> oldies = l.ToGenerate.FindAll(_c => new List<VirtualCell>(cells).Exists(c2 => _c.x == c2.x && _c.y >= c2.y));
        int cellsHeight = 0;
        foreach (VirtualCell vc in cells)
        {
            cellsHeight += vc.h;
        }

        foreach (VirtualCell vc in oldies)
        {
            // Same two-pass rule as CreateLine: reject before shifting anything. Example: with
            // cellsHeight 3, a cell at row 3 gives 3+1+3 = 7 > 6 and is rejected.
            if (vc.y + vc.h + cellsHeight > 6)
            {
                cells = null; ; return cells;
            }
        }

        foreach (VirtualCell vc in oldies)
        {
            vc.y += cellsHeight;
        }

        return cells;
    }

    private void SetSpecialCells(VirtualCell[] cells)
    {
        //CHANCE FOR A HORIZONTAL CELL (will move horizontally, but not vertically), A VERTICAL CELL, OR A LOCKED CELL (can move in no direction)
        if (cells == null)
            return;

        // ratio_locked is a percent; with 20, about one group in five gets a constraint on one
        // random cell.
        int specialCasesChance = Random.Range(0, 100);

        if (specialCasesChance < ratio_locked)
        {
            int indexToChange = Random.Range(0, cells.Length);
            specialCasesChance = Random.Range(0, 3);
            if (specialCasesChance == 0)
            {
                cells[indexToChange].onlyHorizontal = true;
            }
            else if (specialCasesChance == 1)
            {
                cells[indexToChange].onlyVertical = true;
            }
            else
            {
                cells[indexToChange].locked = true;
            }

        }
    }

    /// <summary>
    /// Random.Range(3, max + 1) includes max, so a max of 4 gives 3 or 4.
    /// </summary>
    private int GetNumberCell(int max)
    {
        return Random.Range(3, max + 1);
    }


    /// <summary>
    /// For each unlocked new cell, builds candidate clones of l with a swap left, right, down or
    /// up, a slide into an empty side slot, or a relocation onto a neighbouring column, and records
    /// each as a Move. Keeps the clones that have no match and nothing left to fall, and picks one
    /// at random; if none qualify, removes the group from l and returns l.
    /// </summary>
    private Level Stabilized(VirtualCell[] newcells, Level l)
    {
        if (newcells == null)
        {
            return l;
        }

        List<Level> tries = new List<Level>();

        // The move cost counts two-high new cells twice: three cells with one tall cell give 4.
        int totalnewcases = newcells.Length;
        for (int i = 0; i < newcells.Length; i++)
        {
            if (newcells[i].h == 2)
                totalnewcases++;
        }
        for (int cptNewC = 0; cptNewC < newcells.Length; cptNewC++)
        {
            VirtualCell test = newcells[cptNewC];

            if (test.locked)
                continue;

            if (test.x > 0 && !test.onlyVertical)
            {
                // Left-neighbour swap, allowed only with an existing cell outside the group that
                // can move horizontally; move pushes that cell into test's slot.
                VirtualCell c = l[test.x - 1, test.y];
                if (c != null && !Contains(c, newcells) && !c.onlyVertical && !c.locked)
                {
                    tries.Add(new Level(l));
                    Cell.Coord coordBefore = c.coords;
                    VirtualCell cTry = tries[tries.Count - 1][test.x, test.y];
                    move(cTry, tries[tries.Count - 1], -1, 0);
                    tries[tries.Count - 1].solution.Add(new Move(tries[tries.Count - 1], test.coords, coordBefore, totalnewcases));
                    if (!CheckCombos(tries[tries.Count - 1]))
                    {
                        tries[tries.Count - 1].Assert(l);
                    }
                    CheckIfSomeOnSameSpot(tries[tries.Count - 1]);
                }
                else if (l[test.x, test.y - 1] != null || test.y == 0)
                {
                    // With no swappable neighbour, test may slide into an empty left slot if it
                    // rests on something, the target slot also has support, and nothing stands on
                    // test; at row 0 the support checks pass.
                    if (l[test.x - 1, test.y - 1] != null || test.y == 0)
                    {
                        if (l[test.x, test.y + 1] == null && l[test.x - 1, test.y] == null)
                        {
                            tries.Add(new Level(l));
                            Cell.Coord coordBefore = new Cell.Coord(test.x - 1, test.y);
                            VirtualCell cTry = tries[tries.Count - 1][test.x, test.y];
                            move(cTry, tries[tries.Count - 1], -1, 0);
                            tries[tries.Count - 1].solution.Add(new Move(tries[tries.Count - 1], test.coords, coordBefore, totalnewcases));
                            if (!CheckCombos(tries[tries.Count - 1]))
                            {
                                tries[tries.Count - 1].Assert(l);
                            }
                            CheckIfSomeOnSameSpot(tries[tries.Count - 1]);
                        }
                    }
                }
            }

            // Mirror of the left case for the right side.
            if (test.x < 6 && !test.onlyVertical)
            {
                VirtualCell c = l[test.x + 1, test.y];
                if (c != null && !Contains(c, newcells) && !c.onlyVertical && !c.locked)
                {
                    tries.Add(new Level(l));
                    Cell.Coord coordBefore = c.coords;
                    VirtualCell cTry = tries[tries.Count - 1][test.x, test.y];
                    move(cTry, tries[tries.Count - 1], 1, 0);
                    tries[tries.Count - 1].solution.Add(new Move(tries[tries.Count - 1], test.coords, coordBefore, totalnewcases));
                    if (!CheckCombos(tries[tries.Count - 1]))
                    {
                        tries[tries.Count - 1].Assert(l);
                    }
                    CheckIfSomeOnSameSpot(tries[tries.Count - 1]);
                }
                else if (l[test.x, test.y - 1] != null || test.y == 0)
                {
                    if (l[test.x + 1, test.y - 1] != null || test.y == 0)
                    {
                        if (l[test.x, test.y + 1] == null && l[test.x + 1, test.y] == null)
                        {
                            tries.Add(new Level(l));
                            Cell.Coord coordBefore = new Cell.Coord(test.x + 1, test.y);
                            VirtualCell cTry = tries[tries.Count - 1][test.x, test.y];
                            move(cTry, tries[tries.Count - 1], 1, 0);
                            tries[tries.Count - 1].solution.Add(new Move(tries[tries.Count - 1], test.coords, coordBefore, totalnewcases));
                            if (!CheckCombos(tries[tries.Count - 1]))
                            {
                                tries[tries.Count - 1].Assert(l);
                            }
                            CheckIfSomeOnSameSpot(tries[tries.Count - 1]);
                        }
                    }
                }
            }
            // Down swap; the cell below must differ in color, since swapping two equal colors
            // leaves the color layout unchanged.
            if (test.y > 0 && !test.onlyHorizontal && l[test.x, test.y - 1] != null && l[test.x, test.y - 1].color != test.color && !l[test.x, test.y - 1].onlyHorizontal && !l[test.x, test.y - 1].locked)
            {
                VirtualCell c = l[test.x, test.y - 1];
                tries.Add(new Level(l));
                Cell.Coord coordBefore = c.coords;
                VirtualCell cTry2 = tries[tries.Count - 1][c.x, c.y];
                VirtualCell cTry = tries[tries.Count - 1][test.x, test.y];
                move(cTry, tries[tries.Count - 1], 0, -1);
                tries[tries.Count - 1].solution.Add(new Move(tries[tries.Count - 1], test.coords, coordBefore, totalnewcases));
                if (!CheckCombos(tries[tries.Count - 1]))
                {
                    tries[tries.Count - 1].Assert(l);
                }
                CheckIfSomeOnSameSpot(tries[tries.Count - 1]);
            }
            // test.y + test.h is the row directly above test, so a two-high cell looks above its
            // top half.
            if (test.y + test.h < 6 && !test.onlyHorizontal)
            {
                VirtualCell c = l[test.x, test.y + test.h];
                if (c != null && c.color != test.color && !c.onlyHorizontal && !c.locked)
                {
                    tries.Add(new Level(l));
                    Cell.Coord coordBefore = c.coords;
                    VirtualCell cTry1 = tries[tries.Count - 1][c.x, c.y];
                    VirtualCell cTry2 = tries[tries.Count - 1][test.x, test.y];
                    move(cTry2, tries[tries.Count - 1], 0, 1);
                    // Unlike the other branches, this one reads the coordinates from the clone's
                    // cells after the swap.
                    tries[tries.Count - 1].solution.Add(new Move(tries[tries.Count - 1], cTry1.coords, cTry2.coords, totalnewcases));
                    if (!CheckCombos(tries[tries.Count - 1]))
                    {
                        tries[tries.Count - 1].Assert(l);
                    }
                    CheckIfSomeOnSameSpot(tries[tries.Count - 1]);
                }
                else if (l[test.x, test.y + 1] == null && !test.onlyVertical)
                {
                    Level newLevel = new Level(l);
                    // Relocation: takes the cells in the left column at or above test's row,
                    // sorted bottom-up, and requires the highest of them to be below row 6. At
                    // test.x = 0 no cell has x = −1, so the list is empty and the branch is
                    // skipped.
                    List<VirtualCell> over = newLevel.ToGenerate.FindAll(_c => _c.y >= test.y && _c.x == test.x - 1);
                    over.Sort((c1, c2) => c1.y.CompareTo(c2.y));
                    if (over.Count > 0 && over[over.Count - 1].y < 6)
                    {
                        tries.Add(newLevel);
                        // A random landing cell is chosen; the cells above it move up by test.h
                        // and test is placed directly on top of it. Example: cells at rows 2, 3, 4
                        // with landing 0 and h 1 end at rows 2, 4, 5, and test lands at row 3.
                        int landing = UnityEngine.Random.Range(0, over.Count);

                        for (int i = landing + 1; i < over.Count; i++)
                        {
                            over[i].y += test.h;
                        }
                        Cell.Coord coordBefore = new Cell.Coord(test.x - 1, over[landing].y + over[landing].h);
                        VirtualCell cTry = tries[tries.Count - 1][test.x, test.y];
                        cTry.x = coordBefore.x;
                        cTry.y = coordBefore.y;
                        
                        tries[tries.Count - 1].solution.Add(new Move(tries[tries.Count - 1], test.coords, coordBefore, totalnewcases));
                        if (!CheckCombos(tries[tries.Count - 1]))
                        {
                            tries[tries.Count - 1].Assert(l);
                        }
                        CheckIfSomeOnSameSpot(tries[tries.Count - 1]);
                    }

                    // Same relocation into the right column, on its own fresh clone.
                    newLevel = new Level(l);
                    over = newLevel.ToGenerate.FindAll(_c => _c.y >= test.y && _c.x == test.x + 1);
                    over.Sort((c1, c2) => c1.y.CompareTo(c2.y));
                    if (over.Count > 0 && over[over.Count - 1].y < 6)
                    {
                        tries.Add(newLevel);
                        int landing = UnityEngine.Random.Range(0, over.Count);

                        for (int i = landing + 1; i < over.Count; i++)
                        {
                            over[i].y += test.h;
                        }
                        Cell.Coord coordBefore = new Cell.Coord(test.x + 1, over[landing].y + over[landing].h);
                        VirtualCell cTry = tries[tries.Count - 1][test.x, test.y];
                        cTry.x = coordBefore.x;
                        cTry.y = coordBefore.y;
                        tries[tries.Count - 1].solution.Add(new Move(tries[tries.Count - 1], test.coords, coordBefore,totalnewcases));
                        if (!CheckCombos(tries[tries.Count - 1]))
                        {
                            tries[tries.Count - 1].Assert(l);
                        }
                        CheckIfSomeOnSameSpot(tries[tries.Count - 1]);
                    }
                }
            }
        }

        // A clone qualifies if it has no match and gravity moves nothing; the && keeps
        // ApplyGravity from running on clones that still match.
        List<Level> worked = tries.FindAll(_l => !CheckCombos(_l) && !ApplyGravity(_l));

        if (worked.Count <= 0)
        {
            // No candidate worked, so the group is taken out of l and the grid settled, and the
            // caller's count does not grow.
            Backtrack(l, newcells);
            ApplyGravity(l);
            return l;
        }

        int choosed = UnityEngine.Random.Range(0, worked.Count);
        // Repoints newcells, in reverse order, at the chosen clone's last entries, where the group
        // sits at the same indices as in l. With 3 cells and 10 entries, newcells[0] gets index 9
        // and newcells[2] gets index 7.
        for (int i = 0; i < newcells.Length; i++)
        {
            newcells[i] = worked[choosed].ToGenerate[worked[choosed].ToGenerate.Count - (i + 1)];
        }

        return worked[choosed];
    }

    void Swap(VirtualCell _sc1, VirtualCell _sc2)
    {
        int tempx = _sc1.x;
        int tempy = _sc1.y;
        if (_sc1.h == 2 || _sc1.y > _sc2.y)
        {
            _sc1.x = _sc2.x;
            _sc1.y = _sc2.y;
            _sc2.x = tempx;
            _sc2.y = tempy + 1;
        }
        else if (_sc2.h == 2 && _sc2.y > _sc1.y)
        {
            _sc1.x = _sc2.x;
            _sc1.y = _sc2.y + 1;
            _sc2.x = tempx;
            _sc2.y = tempy;
        }
        else
        {
            _sc1.x = _sc2.x;
            _sc1.y = _sc2.y;
            _sc2.x = tempx;
            _sc2.y = tempy;
        }
    }

    /// <summary>
    /// Applies a recorded move to l, then alternates gravity with one combo step until stepCombo
    /// reports that nothing more happens.
    /// </summary>
    public static void StaticMove(Level l, Move m)
    {
        I.move(l[m.from.x, m.from.y], l, m.to.x - m.from.x, m.to.y - m.from.y);

        while (true)
        {
            I.ApplyGravity(l);
            bool toContinue = l.stepCombo();
            I.ApplyGravity(l);
            if (!toContinue)
                break;
        }
    }

    /// <summary>
    /// Moves c1 one step and pushes whatever it hits the opposite way. All affected cells are
    /// collected first, and the move is applied only if none of them is constrained against its
    /// direction; a rejected move changes nothing.
    /// </summary>
    public void move(VirtualCell c1, Level l, int dx, int dy, bool debug = false)
    {
        // Diagonals become horizontal and both components are clamped to −1..1, so a recorded
        // from/to difference of (2,0) still moves one column.
        if (dx != 0)
            dy = 0;

        dy = Mathf.Min(Mathf.Max(-1, dy), 1);
        dx = Mathf.Min(Mathf.Max(-1, dx), 1);


        List<VirtualCell> toMove = new List<VirtualCell>();
        List<VirtualCell> toMoveInverse = new List<VirtualCell>();
        Cell.Coord _dpos = new Cell.Coord(dx, dy);
        // Direction for the cells that c1 pushes: the opposite way sideways for horizontal moves,
        // scaled by height for vertical ones.
        Cell.Coord _dposinv = findDistance(c1, l, _dpos);
        // Fills toMove with the cells moving by _dpos and toMoveInverse with the cells moving the
        // other way.
        move(c1, l, _dpos.x, _dpos.y, _dposinv.x, _dposinv.y, toMove, toMoveInverse);

        Level clone = new Level(l);
        CheckIfSomeOnSameSpot(l);

        foreach (VirtualCell vc in toMove)
        {
            if (vc.locked)
            {
                if (debug)
                    Debug.Log("locked move " + vc.coords + " " + c1.locked + c1.onlyHorizontal + c1.onlyVertical + dx + dy);
                return;
            }
            if (vc.onlyHorizontal && dy != 0)
            {
                if (debug)
                    Debug.Log("locked move " + vc.coords + " " + c1.locked + c1.onlyHorizontal + c1.onlyVertical + dx + dy);
                return;
            }
            if (vc.onlyVertical && dx != 0)
            {
                if (debug)
                    Debug.Log("locked move " + vc.coords + " " + c1.locked + c1.onlyHorizontal + c1.onlyVertical + dx + dy);
                return;
            }
            // A vertical move that pushes nothing is refused, so vertical movement happens only as
            // an exchange with another cell.
            if (toMoveInverse.Count == 0 && dy != 0)
            {
                if (debug)
                    Debug.Log("locked move " + vc.coords + " " + c1.locked + c1.onlyHorizontal + c1.onlyVertical + dx + dy);
                return;
            }
        }

        foreach (VirtualCell vc in toMoveInverse)
        {
            if (vc.locked)
            {
                if (debug)
                    Debug.Log("locked move " + vc.coords + " " + c1.locked + c1.onlyHorizontal + c1.onlyVertical + dx + dy);
                return;
            }
            if (vc.onlyHorizontal && dy != 0)
            {
                if (debug)
                    Debug.Log("locked move " + vc.coords + " " + c1.locked + c1.onlyHorizontal + c1.onlyVertical + dx + dy);
                return;
            }
            if (vc.onlyVertical && dx != 0)
            {
                if (debug)
                    Debug.Log("locked move " + vc.coords + " " + c1.locked + c1.onlyHorizontal + c1.onlyVertical + dx + dy);
                return;
            }
        }

        // All displacements are applied after validation, so no cell moves while others are still
        // being checked.
        foreach (VirtualCell vc in toMove)
        {
            vc.x += _dpos.x;
            vc.y += _dpos.y;
        }
        foreach (VirtualCell vc in toMoveInverse)
        {
            vc.x += _dposinv.x;
            vc.y += _dposinv.y;
        }

        CheckIfSomeOnSameSpot(l, clone);
    }

    /// <summary>
    /// For a horizontal d it returns (−d.x, 0). For a vertical d it probes the slots c would enter;
    /// if it hits another cell, that cell moves back by c's height, so a two-high cell moving up
    /// pushes its neighbour down by 2, and d.y is multiplied by the hit cell's height. With no hit,
    /// d itself is returned.
    /// </summary>
    Cell.Coord findDistance(VirtualCell c, Level l, Cell.Coord d)
    {
        if (d.y == 0)
            return new Cell.Coord(-d.x, 0);
        foreach (Cell.Coord coord in c.cases())
        {
            VirtualCell c2 = l[coord.x + d.x, coord.y + d.y];
            if (c2 != null && c2 != c)
            {
                Cell.Coord ret = new Cell.Coord(0, -c.h * d.y);
                d.y *= c2.h;
                return ret;
            }
        }
        return d;
    }



    /// <summary>
    /// Recursively gathers the chain of touched cells: c joins toMove, and each not-yet-collected
    /// cell found one step along (dx, dy) from any slot c covers recurses with the directions and
    /// lists swapped. Example: in a horizontal swap of A right into B, A goes to toMove, B goes to
    /// toMoveInverse, and B's probe finds A already collected.
    /// </summary>
    public void move(VirtualCell c, Level l, int dx, int dy, int invdx, int invdy, List<VirtualCell> toMove, List<VirtualCell> toMoveInverse)
    {
        if (c.cases() == null)
        {
            return;
        }
        toMove.Add(c);
        foreach (Cell.Coord cd in c.cases())
        {
            VirtualCell hit = l[cd.x + dx, cd.y + dy];
            if (hit != null && !toMoveInverse.Contains(hit) && !toMove.Contains(hit))
            {
                move(hit, l, invdx, invdy, dx, dy, toMoveInverse, toMove);
            }
        }
    }


    /// <summary>
    /// Compares by reference; used to keep group members out of the swap candidates.
    /// </summary>
    private bool Contains(VirtualCell c, VirtualCell[] cells)
    {
        for (int i = 0; i < cells.Length; i++)
        {
            if (c == cells[i])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Removes the group from the level's list and leaves the cells' own fields as they are.
    /// </summary>
    private void Backtrack(Level l, VirtualCell[] cells)
    {
        foreach (VirtualCell cell in cells)
        {
            l.ToGenerate.Remove(cell);
        }
    }

    /// <summary>
    /// Repeats passes over all 7 columns, scanning rows 6 down to 1 and lowering by one any cell
    /// whose slot below is empty, until a pass moves nothing. A two-high cell falls only by its
    /// base, because its upper row finds the cell itself below. Returns whether anything moved.
    /// </summary>
    private bool ApplyGravity(Level l)
    {
        bool moved = false;
        bool appliedatleastonce = false;

        do
        {
            moved = false;
            for (int i = 0; i < 7; i++)
            {
                for (int j = 6; j >= 1; j--)
                {
                    if ((l[i, j] != null) && (l[i, j - 1] == null))
                    {
                        l[i, j].y--;
                        moved = true;
                    }
                }
            }
            appliedatleastonce = appliedatleastonce || moved;
        } while (moved);
        return appliedatleastonce;
    }

    /// <summary>
    /// Gives every cell of one group the next temporary color id; a null group is skipped without
    /// using an id.
    /// </summary>
    private void SetTempColors(VirtualCell[] cells, Level l)
    {
        if (cells == null)
        {
            return;
        }
        int i = colorcall++;
        foreach (VirtualCell c in cells)
        {
            c.color = i;
        }
        CheckIfSomeAreNeg(l);
    }

    /// <summary>
    /// Fisher–Yates shuffle of 0 to 5; Random.Range(i, 6) picks j from i to 5.
    /// </summary>
    int[] randompermutation6()
    {
        int[] tab = new int[6];
        for (int i = 0; i < 6; i++)
        {
            tab[i] = i;
        }

        for (int i = 0; i < 6; i++)
        {
            int j = Random.Range(i, 6);
            int temp = tab[i];
            tab[i] = tab[j];
            tab[j] = temp;
        }
        return tab;
    }

    /// <summary>
    /// Number of distinct color values in the level.
    /// </summary>
    int ncolors(Level l)
    {
        int output = 0;
        HashSet<int> used = new HashSet<int>();

        foreach (VirtualCell vc in l.ToGenerate)
        {
            if (!used.Contains(vc.color))
            {
                used.Add(vc.color);
                output += 1;
            }
        }
        return output;
    }

    /// <summary>
    /// Merges temporary colors until at most _colors remain or no merge is possible. Then maps each
    /// remaining color, in order of first appearance, to a slot of a random permutation of six and
    /// marks the cell as fully set.
    /// </summary>
    private void SetColors(Level l)
    {
        while (ncolors(l) > _colors && SetColors_aux(l))
        {
        }

        int cptc = 0;
        int[] ptab = randompermutation6();
        Dictionary<int, int> dict = new Dictionary<int, int>();
        // Example: temporary colors 4, 1, 4, 7 with the permutation 3, 0, 5, … map 4→3, 1→0 and
        // 7→5.
        foreach (VirtualCell vc in l.ToGenerate)
        {
            // Cells already fully set keep their color, and merge_color excludes them as well.
            if (vc.fullyset)
            {
                continue;
            }
            if (!dict.ContainsKey(vc.color))
            {
                int newcolor = ptab[cptc];
                dict.Add(vc.color, newcolor);
                vc.color = newcolor;
                vc.fullyset = true;
                cptc++;
            }
            else
            {
                vc.color = dict[vc.color];
                vc.fullyset = true;
            }
        }
    }

    /// <summary>
    /// Replays the solution on a clone and marks every pair of colors whose merge would line up
    /// three equal colors at any point. Then merges the first unmarked pair i &lt; j and returns
    /// whether a merge happened.
    /// </summary>
    private bool SetColors_aux(Level l)
    {
        // The matrix size is the highest color + 1, so color ids are used directly as indices.
        int maxc = 0;
        foreach (VirtualCell c in l.ToGenerate)
        {
            maxc = Mathf.Max(maxc, c.color + 1);
        }
        bool[,] colors = new bool[maxc, maxc];

        Level l0 = new Level(l);
        // Turns the clone's generation-order list into play order before replaying it.
        l0.solution.Reverse();
        foreach (Move m in l0.solution)
        {
            affect_adjascents(colors, l0);
            I.move(l0[m.from.x, m.from.y], l0, m.to.x - m.from.x, m.to.y - m.from.y);
            // Conflicts are sampled before and after each gravity step of every cascade, so
            // intermediate boards also contribute conflicts.
            do
            {
                affect_adjascents(colors, l0);
                ApplyGravity(l0);
                affect_adjascents(colors, l0);
            }
            while (l0.stepCombo());
            affect_adjascents(colors, l0);
        }

        // The first unmarked pair that merge_color can apply ends the call; SetColors calls again
        // for further merges.
        for (int i = 0; i < maxc; i++)
        {
            for (int j = i + 1; j < maxc; j++)
            {
                if (!colors[i, j])
                {
                    if (merge_color(l, i, j))
                        return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// For each cell c and each axis, takes the triple (c3, c, c2) centered on c. If two of the
    /// three already share a color, it marks the color pair whose merge would make all three equal.
    /// Example: 1, 2, 1 along a row marks (1,2), and 1, 1, 2 marks (2,1).
    /// </summary>
    private void affect_adjascents(bool[,] colors, Level l)
    {
        int[] dx = { 0, 0, -1, 1 }, dy = { -1, 1, 0, 0 };
        for (int i = 0; i < 7; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                for (int r = 0; r < 4; r++)
                {
                    VirtualCell c = l[i, j];
                    VirtualCell c2 = l[i + dx[r], j + dy[r]];
                    VirtualCell c3 = l[i - dx[r], j - dy[r]];
                    if (c2 != null && c != null && c3 != null)
                        if (c2.color == c.color || c2.color == c3.color || c.color == c3.color)
                        {

                            int c1i = c2.color;
                            int c2i = c2.color == c.color ? c3.color : c.color;

                            colors[c1i, c2i] = true;
                            colors[c2i, c1i] = true;
                        }
                }
            }
        }
    }

    /// <summary>
    /// Recolors every cell of c1 or c2 that is not fully set to c1. Returns false when c2 is absent
    /// or no cell changed, so the caller tries the next pair.
    /// </summary>
    private bool merge_color(Level l, int c1, int c2)
    {
        if (!l.ToGenerate.Exists(c => c.color == c2))
            return false;
        List<VirtualCell> lvc = l.ToGenerate.FindAll(c => (c.color == c1 || c.color == c2) && !c.fullyset);
        lvc.ForEach(c => { c.color = c1; });
        return lvc.Count != 0;
    }

    /// <summary>
    /// True if any three cells in a row or column share a color.
    /// </summary>
    protected bool CheckCombos(Level l)
    {
        int combo = HowMuchCombos(l);
        return combo != 0;
    }

    /// <summary>
    /// Counts the grid positions that take part in a line of three or more equal colors,
    /// horizontally or vertically. Each cell is tested as the middle of a triple, and positions are
    /// marked in a grid so overlaps count once. Example: four equal cells in a row at x 1 to 4 have
    /// middles 2 and 3, which mark 1 to 4 and give 4.
    /// </summary>
    private int HowMuchCombos(Level l)
    {
        // Sized 8 so that marking i + 1 or j + 1 beyond index 6 stays in bounds.
        bool[,] erase = new bool[8, 8];
        for (int i = 0; i < 7; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                if (l[i, j] == null)
                {
                    continue;
                }
                int color = l[i, j].color;

                if (l[i - 1, j] != null && l[i + 1, j] != null && l[i - 1, j].color == color && l[i + 1, j].color == color)
                {
                    erase[i - 1, j] = true;
                    erase[i, j] = true;
                    erase[i + 1, j] = true;
                }

                if (l[i, j - 1] != null && l[i, j + 1] != null && l[i, j - 1].color == color && l[i, j + 1].color == color)
                {
                    erase[i, j - 1] = true;
                    erase[i, j] = true;
                    erase[i, j + 1] = true;
                }
            }
        }
        int r = 0;
        for (int i = 0; i < 7; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                if (erase[i, j])
                {
                    r++;
                }
            }
        }
        return r;
    }
}
