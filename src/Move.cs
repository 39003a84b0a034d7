/*
 * A serializable record of one move between two cell coordinates, with optional ids and a count,
 * which can be converted to the level-pack move format.
 */
using System;

[Serializable]
public class Move
{
    public Cell.Coord to;
    public Cell.Coord from;

    public int id_from;
    public int id_to;
    public int howmany = 0;

    public Move(Move m)
    {
        howmany = m.howmany;
        from = new Cell.Coord(m.from.x, m.from.y);
        to = new Cell.Coord(m.to.x, m.to.y);
        id_from = m.id_from;
        id_to = m.id_to;
    }

    public Move(Cell.Coord _f, Cell.Coord _t)
    {
        from = _f;
        to = _t;
        howmany = 0;
        id_to = 0;
        id_from = 0;
    }

    /// <summary>
    /// Takes the target before the source; the level argument is not used.
    /// </summary>
    public Move(Level level, Cell.Coord _t, Cell.Coord _f, int i)
    {
        to = _t;
        from = _f;
        howmany = i;
        id_to = 0;
        id_from = 0;
    }


    public Move(Cell.Coord _f, Cell.Coord _t, int i1, int i2)
    {
        to = _t;
        from = _f;
        id_from = i1;
        id_to = i2;
        howmany = 0;

    }

    /// <summary>
    /// from becomes a and to becomes b; the ids and howmany are not carried over.
    /// </summary>
    public LevelLoader.PackInfo.MoveInfo ConvertToMoveInfo()
    {
        return new LevelLoader.PackInfo.MoveInfo() { ax = this.from.x, ay = this.from.y, bx = this.to.x, by = this.to.y };
    }

    public override string ToString()
    {
        // Prints from, then to, as [1, 2][1, 3].
        return "[" + from.x + ", " + from.y + "][" + to.x + ", " + to.y + "]";
    }

}
