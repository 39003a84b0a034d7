/*
 * Models a puzzle level as blocks on a 7-column board plus a recorded solution, and simulates play
 * on it. The pack-data constructor builds blocks and moves, then shifts narrow layouts toward
 * column 3. GenerateTab turns the block list into a grid that Combos, stepCombo and ApplyGravity
 * read. Assert replays the solution on a copy, alternating gravity and combo removal, and reports
 * if blocks remain.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Level
{
	public int id;
	public int w;
	public int h;
	public List<Move> solution;
	public List<VirtualCell> ToGenerate;

	public Level ()
	{
		solution = new List<Move>();
		ToGenerate = new List<VirtualCell> ();
	}
	/// <summary>
	/// Deep-copies both lists so simulating on the copy leaves this level untouched; id, w and h
	/// stay at their defaults.
	/// </summary>
	public Level (Level l)
    {
		solution = new List<Move> ();
        foreach (Move i in l.solution)
        {
            solution.Add(new Move(i));
        }
		ToGenerate = new List<VirtualCell> ();
		foreach (VirtualCell i in l.ToGenerate)
		{
			ToGenerate.Add (new VirtualCell(i));
		}
	}
	/// <summary>
	/// Blocks get a running counter from 0 in pack order; each move's last argument is the id of
	/// the block whose origin sits exactly on the destination, or -1.
	/// </summary>
	public Level (LevelLoader.PackInfo.LevelInfo l)
	{

		int cpt = 0;
		w = l.w;
		h = l.h;
		ToGenerate = new List<VirtualCell> ();
		foreach (LevelLoader.PackInfo.BlocInfo i in l.b)
		{
			ToGenerate.Add (new VirtualCell (i, cpt++));
		}
		solution = new List<Move>();
		{
			foreach (LevelLoader.PackInfo.MoveInfo i in l.m)
			{
				VirtualCell target = ToGenerate.Find(c => c.x == i.ax && c.y == i.ay);
				int fromId = target == null ? -1 : 0;
				target = ToGenerate.Find(c => c.x == i.bx && c.y == i.by);
				solution.Add(new Move(new Cell.Coord(i.ax, i.ay), new Cell.Coord(i.bx, i.by), fromId, target == null ? -1 : target.id));
			}
		}
		{
			// minx starts at w and maxx at 0 so the first block sets both. Example, w 7 with
			// blocks in columns 0 to 2: span 3 is under 6, midpoint 1, shift 2, so blocks and move
			// endpoints end in columns 2 to 4.
			int minx = w;
			int maxx = 0;
			ToGenerate.ForEach(c => 
			{
				minx = Math.Min(minx, c.x);
				maxx = Math.Max(maxx, c.x);
			});
			float middle = (minx + maxx) / 2.0f;
			if(maxx - minx + 1 < w-1 && middle != 3f)
			{
				int shift = 3 - (int)Math.Floor(middle);
				ToGenerate.ForEach(c => 
				{
					c.x += shift;
				});
				solution.ForEach(m =>
				{
					m.from.x += shift;
					m.to.x += shift;
				});
				
			}
		}
	}
	
	/// <summary>
	/// List order does not matter: each block here must find, at its origin in the other level, one
	/// with the same color, origin and height; width and id are not compared.
	/// </summary>
	public override bool Equals(object obj)
	{
		if(obj is Level)
		{
			Level t = (Level)obj;
			if(ToGenerate.Count != t.ToGenerate.Count)
			{
				return false;
			}
			for(int i = 0; i < ToGenerate.Count; ++i)
			{
				VirtualCell vc = ToGenerate[i];
				VirtualCell tvc = t[vc.x, vc.y];
				if(tvc == null || vc.color != tvc.color || vc.x != tvc.x || vc.y != tvc.y || vc.h != tvc.h)
				{
					return false;
				}
			}
			return true;
		}
		return false;
	}
	/// <summary>
	/// Sums over pos = x+7y, so list order does not matter; a color-3 block at (2,1) adds 109*9*3 =
	/// 2943, and color 0 adds nothing.
	/// </summary>
	public override int GetHashCode()
	{
		int hash = 0;
		for(int i = 0; i < ToGenerate.Count; ++i)
		{
			int pos = ToGenerate[i].x + ToGenerate[i].y*7;
			hash += (pos + 100)*pos*ToGenerate[i].color;
		}
		return hash;
	}

	/// <summary>
	/// Returns the first block in column x whose span y to y+h-1 covers the row, else null; a
	/// 2-high block at y 1 answers for rows 1 and 2.
	/// </summary>
	public VirtualCell this [int x, int y]
	{
	    get
	    {
			foreach (VirtualCell i in ToGenerate) 
			{
				if(x == i.x && y >= i.y && y < i.y+i.h)
				{
		    			return i;
				}
			}
			return null;
		}
	}
	
	public LevelLoader.PackInfo.LevelInfo ConvertToLevelInfo()
	{
		LevelLoader.PackInfo.LevelInfo l = new LevelLoader.PackInfo.LevelInfo ();
		l.b = new LevelLoader.PackInfo.BlocInfo[ToGenerate.Count];
		for(int i = 0; i < ToGenerate.Count;++i)
		{
			l.b[i] = new LevelLoader.PackInfo.BlocInfo();
			l.b[i].x = ToGenerate[i].x;
			l.b[i].y = ToGenerate[i].y;
			l.b[i].w = ToGenerate[i].w;
			l.b[i].h = ToGenerate[i].h;
			// Pack colors are block colors plus one. Locked wins over the axis flags; with both
			// axis flags and no lock, the later LockedHBloc assignment stands.
			l.b[i].c = (LevelLoader.PackInfo.BlocInfoColor)(ToGenerate[i].color+1);
			if(ToGenerate[i].onlyHorizontal)
			{
				l.b[i].t = LevelLoader.PackInfo.BlocInfoType.LockedVBloc;
			}
			if(ToGenerate[i].onlyVertical)
			{
				l.b[i].t = LevelLoader.PackInfo.BlocInfoType.LockedHBloc;
			}
			if(ToGenerate[i].locked)
			{
				l.b[i].t = LevelLoader.PackInfo.BlocInfoType.LockedVHBloc;
			}
			else if(!ToGenerate[i].onlyHorizontal && !ToGenerate[i].onlyVertical)
			{
				l.b[i].t = LevelLoader.PackInfo.BlocInfoType.FreeBloc;
			}
			
		}
		l.m = new LevelLoader.PackInfo.MoveInfo[solution.Count];
		for (int i = 0; i < solution.Count; ++i)
		{
			l.m[i] = new LevelLoader.PackInfo.MoveInfo();
			l.m[i].ax = solution[i].from.x;
			l.m[i].ay = solution[i].from.y;
			l.m[i].bx = solution[i].to.x;
			l.m[i].by = solution[i].to.y;
		}
		return l;
	}

	/// <summary>
	/// Removes each block covering a marked cell, so a 2-high block goes if either of its cells
	/// matched; returns true when anything was removed.
	/// </summary>
	public bool stepCombo()
	{
		VirtualCell[,] temp = GenerateTab ();
		bool ret = false;
		bool[,] tab = Combos (this);
		for (int i = 0; i < 7; ++i)
	        {
	        	for (int j = 0; j < 7; ++j)
	        	{
	        		if(temp[i,j] == null)
	        		{
	        			continue;
	        		}
	        		if(tab[i,j])
	        		{
					VirtualCell vc = temp[i,j];
					ToGenerate.Remove(vc);
					ret = true;
	        		}
			}
		}
		return ret;
	}
	/// <summary>
	/// Replays the reversed solution list on a copy; a move that changes both x and y is applied
	/// horizontally only. After each move, gravity and combos repeat until no combo fires.
	/// </summary>
	public void Assert(Level l)
	{
		LevelManager.CheckIfSomeOnSameSpot (this, null);
		Level temp = new Level (this);
		temp.solution.Reverse ();
		for(int i = 0;i < temp.solution.Count; ++i)
		{
			VirtualCell vc = temp [temp.solution [i].from.x, temp.solution [i].from.y];
			int movex = temp.solution [i].to.x - temp.solution [i].from.x;
			int movey = temp.solution [i].to.y - temp.solution [i].from.y;
			if(movex != 0)
			{
				movey = 0;
			}
			LevelManager.I.move(vc, temp, movex, movey, false);
			bool isComb = false;
			do
			{
				temp.ApplyGravity();
				isComb = temp.stepCombo();
			}
			while(isComb);
			
		}
		if(temp.ToGenerate.Count != 0)
		{
			Console.WriteLine("Fail to Assert level");
		}
	}
	/// <summary>
	/// Marks any three-in-a-row centered on a cell, first index being the column; longer runs are
	/// covered by overlapping triples. A 2-high block fills two cells, so it plus one same-colored
	/// cell above or below is a vertical match.
	/// </summary>
	public bool[,] Combos(Level copy)
	{
		VirtualCell[,] temp =copy. GenerateTab ();
		bool[,] matched = new bool[8,8];
		// Need to check 3 in a row
		for(int i = 0; i < 7; ++i)
		{
			for (int j = 0; j < 7; ++j) 
			{
				if(temp[i,j] == null)
				{
					continue;
				}
				int color = temp[i,j].color;
				if(i > 0 && i < 6
					&& temp[i-1, j] != null
					&& temp[i+1, j] != null
					&& temp[i-1,j].color == color
					&& temp[i+1,j].color == color)
				{

						matched[i-1,j] = true;
						matched[i,j] = true;
						matched[i+1,j] = true;
				}

				if(j > 0 && j < 6
					&& temp[i, j-1] != null
					&& temp[i, j+1] != null
					&& temp[i,j-1].color == color
					&& temp[i,j+1].color == color)
				{

						matched[i,j-1] = true;
						matched[i,j] = true;
						matched[i,j+1] = true;

				}
				
			}
		}		
		return matched;
	}

	/// <summary>
	/// Each pass lowers by one row every block with an empty cell just under it, read from a grid
	/// built at pass start; passes repeat until nothing moves. A block at y 3 over empty rows needs
	/// three passes.
	/// </summary>
	public bool ApplyGravity()
	{
		bool relance = false;
		bool ret = false;
		do 
		{
			VirtualCell[,] temp = GenerateTab ();
			relance = false;
			for(int i = 0; i < 7;++i)
			{
				for(int j = 6; j >= 1;--j)
				{
					if(temp[i,j] != null && temp[i,j-1] == null)
					{
						temp [i, j].y--;
						relance = true;
					}

				} 
			}
			ret |= relance;
		}
		while(relance);
		return ret;
	}
	private VirtualCell[,] GenerateTab()
	{
		// Both cells of a 2-high block point to the same object; row index 7 holds the upper cell
		// of one sitting at y 6.
		VirtualCell[,] cells = new VirtualCell[8, 8];
		ToGenerate.ForEach (c => 
		{
			cells [c.x, c.y] = c;
			if(c.h == 2)
			{
				cells [c.x, c.y+1] = c;
			}
		});
		return cells;
	}
	public override string ToString()
	{
		string ret = string.Empty;
		string tmp = string.Empty;
		for(int i = 6; i >= 0; --i)
		{
			tmp = string.Empty;
			for(int j = 0; j < 7; ++j)
			{
				if(this [j, i] == null)
				{
					tmp += "<color=grey>O</color>";
				}
				else
				{
					string color = string.Empty;
					// The C# remainder keeps -1 negative, so color -1 maps to white.
					switch (this [j, i].color%6) 
					{
					case -1:
						color = "<color=white>";
						break;
					case 0:
						color = "<color=purple>";
						break;
					case 1:
						color = "<color=cyan>";
						break;
					case 2:
						color = "<color=brown>";
						break;
					case 3:
						color = "<color=red>";
						break;
					case 4:
						color = "<color=fuchsia>";
						break;
					case 5:
						color = "<color=yellow>";
						break;
					}
					tmp +=color+"O</color>";
				}
			}
			tmp += '\n';
			ret += tmp;
		}
		return ret;
	}


}
