/*
 * Base behaviour for a puzzle mode played on an sx-by-sy board of cells. A player move starts a
 * cascade coroutine that alternates gravity with clearing three-in-a-row matches until the board
 * settles. While the cascade runs, locked rejects further moves. Each finished cascade raises
 * combo_time, and Loop resets it after three idle seconds, so quick successive moves choose rising
 * combo sounds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class AbstractMode : MonoBehaviour {

	public virtual void Init()
	{
		ClearLevel();
		Track("start");
	}
	
	public virtual void Restart(bool fromGame)
	{
		ClearLevel();
	}
	
	public virtual void ClearLevel()
	{
		if(cells.Count > 0)
			foreach(var c in cells)
			{
				// Each cell gets retry_sol_flagged set before its object is destroyed. The list is
				// emptied only after the loop, because removing items during a foreach would
				// throw.
				c.retry_sol_flagged = true;
				Destroy(c.gameObject);
			}
		cells.Clear();
	}

	public virtual void CenterCamera()
	{
		// The span starts inverted, at 7 and 0, so the first cell sets both ends. With cells in
		// columns 1 to 5 the midpoint px is 3 and the root lands at x 0. An empty board leaves px
		// at 3.5, which gives x 11.95.
		int minx = 7;
		int maxx = 0;
		cells.ForEach(c => {
			minx = Mathf.Min(minx,c.x);
			maxx = Mathf.Max(maxx,c.x);
		});
		float px = (maxx+minx)/2f;
		var root = GameObject.Find("SquareRoot").transform;
		root.localPosition = new Vector3(
			23.9f* (px - 3),
			1.15f,0f);
	}

	public virtual IEnumerator hintRoutine()
	{
		yield return new WaitForEndOfFrame();
	}
	public virtual bool CanMove(Cell c)
	{
		// Arcade forces -2, so the tutorial check is skipped. In other modes a non-negative
		// tutorial level restricts the move to the single cell the tutorial scripts, unless
		// QuickLoad is set.
		var v = Globals.I.mode == Enums.Mode.ARCADE? -2 : UIManager.Tuto.GetTutoLevel(Globals.I.LevelNum);
		if(v > -1 && !DebugConfig.QuickLoad)
		{
			Cell.Coord cp = UIManager.Tuto.GetPlayerMove(v);
			if(c != this[cp.x,cp.y])
				return false;
		}
		if(locked)
			return false;
		return true;
	}
	public virtual void move(Cell c, int dx, int dy)
	{
		// This is reset per move, so CheckCombos reports only the lines emptied by this cascade.
		have_suppressline = false;
		if(!c.canMoveTo(dx,dy))return;
		if(locked)return;
		// Set before the coroutine starts, so a second move made during the cascade is dropped by
		// the check above.
		locked = true;
		UIManager.Tuto.HideHand();
		StartCoroutine(applyMove(c,dx,dy));
	}

	public virtual void CancelAction()
	{

	}

	public virtual void DeleteLastRows()
	{
	}

	protected virtual IEnumerator applyMove(Cell c, int dx, int dy)
	{
		// A failed swap only plays a sound; the gravity and combo loop below still runs at least
		// once.
		if(!c.move(dx,dy))
			SoundEventManager.I.Play(AudioCollection.I.sfx_ingame_swap_fail);
		int combo = 0;
		bool wait = true;
		bool continue_;
		// Each pass settles the board and then clears matches. It repeats while CheckCombos
		// removed anything, because removals open gaps that can fall into new matches.
		do {
			if(wait) yield return new WaitForSeconds(0.35f);
			wait = ApplyGravity();
			yield return StartCoroutine(eApplyGravity());
			if(wait)
				yield return new WaitForSeconds(0.5f);
			wait = continue_ = CheckCombos();
			if(wait)
			{
				//play combo sound multi
				combo++;
				// The first match of a move picks its sound from combo_time, the count of recent
				// moves. A value of 0 gives combo1; otherwise (combo_time-1)%3 cycles through
				// combo1, combo2 and combo3, so combo_time 4 gives combo1 again. Later matches in
				// the same cascade use combo2 and then combo3.
				switch(combo)
				{
					case 1:
				if(combo_time == 0)
				{
					SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_ingame_combo1);
				} else {
					switch((combo_time-1) % 3)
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
		} while(continue_);
		locked = false;
		combo_time++;
		// The player has three seconds before Loop resets the chain.
		last_move = 3f;
	}

	/// <summary>
	/// Drops cells one row per step without waiting, repeating full passes until nothing moves, and
	/// returns whether any pass moved a cell. A cell also drops when the cell below is already
	/// falling and this cell sits above that cell's top, so stacked cells fall together.
	/// </summary>
	protected bool ApplyGravity()
	{
		bool applyed;
		bool gapplyed = false;
		do {
			applyed = false;
			for(int x = 0; x < sx; x++)
			{
				for(int y = sy-1; y >= 1 ; y--)
				{
					if(this[x,y] && !this[x,y-1])
					{
						this[x,y].cellBox.move_down = true;
						this[x,y].y --;
						applyed = true;
					}else if(this[x,y] && this[x,y-1].cellBox.move_down
					         && this[x,y].y > this[x,y-1].y + this[x,y-1].h)
					{
						this[x,y].cellBox.move_down = true;
						this[x,y].y --;
						applyed = true;
					}
				}
			}
			gapplyed = gapplyed || applyed;
		}while(applyed);
		return gapplyed;
	}
	/// <summary>
	/// Makes the same one-row drops as the first branch of ApplyGravity, but waits 0.1 s between
	/// passes. Afterwards every cell has move_down cleared and its speed and ajout reset.
	/// </summary>
	protected IEnumerator eApplyGravity()
	{
		bool gr;
		do {
			gr = false;
			for(int x = 0; x < sx; x++)
			{
				for(int y = sy-1; y >= 1 ; y--)
				{
					if(this[x,y] && !this[x,y-1])
					{
						this[x,y].cellBox.move_down = true;//helper
						this[x,y].y --;
						gr = true;
					}
				}
			}
			yield return new WaitForSeconds(0.1f);
		}while(gr);
		//finish
		for(int x = 0; x < sx; x++)
		{
			for(int y = sy-1; y >= 0 ; y--)
			{
				if(this[x,y])
				{
					this[x,y].cellBox.move_down = false;
					this[x,y].cellBox.speed = 1f;
					this[x,y].cellBox.ajout = 0.1f;
				}
			}
		}
	}
	/// <summary>
	/// Flags each cell that is the middle of three same-colour cells in a row or column. Longer
	/// runs are covered by overlapping triples; four in a row are flagged through their two middle
	/// cells. Lookups off the board return null from the indexer, so edges need no bounds checks.
	/// </summary>
	protected virtual bool CheckCombos()
	{
		bool[,] flagged;
		bool ret = false;
		int ver = 0;
		int hor = 0;
		flagged = new bool[sx+1,sy+1];
		//flag all cells
		for(int x = 0; x < sx; x++)
		{
			for(int y = 0; y < sy; y++)
			{
				if(!this[x,y])continue;
				int ci = this[x,y].colorId;
				if(this[x-1,y] && this[x+1,y] && this[x-1,y].colorId == ci
				   && this[x+1,y].colorId == ci)
				{
					flagged[x-1,y] = true;
					flagged[x,y] = true;
					flagged[x+1,y] = true;
					ret = true;
					hor++;
				}
				if(this[x,y-1] && this[x,y+1] && this[x,y-1].colorId == ci
				   && this[x,y+1].colorId == ci)
				{
					flagged[x,y-1] = true;
					flagged[x,y] = true;
					flagged[x,y+1] = true;
					ret = true;
					ver ++;
				}
			}
		}
		//check achiev
		if(hor > 0 || ver > 0)
		{
			// Runs before deletion because it reads colorId from the flagged cells.
			CheckAchiev(flagged);
		}
		//delete cells
		for(int x = 0; x < sx; x++)
		{
			for(int y = 0; y < sy; y++)
			{
				if(flagged[x,y] && this[x,y])
				{
					Destroy(this[x,y].gameObject,0.01f);
					cells.Remove(this[x,y]);
					// A row counts as cleared when removing this cell leaves no cell in it; in
					// arcade mode that adds to the line counter.
					bool suppressedc = true;
					for(int c = 0; c < sx; c++)
					{
						if(this[c,y] != null)suppressedc = false;
					}
					if(!have_suppressline)
						have_suppressline = suppressedc;
					if(suppressedc && Globals.I.mode == Enums.Mode.ARCADE)
						Globals.I.arcade_line_count.val ++;
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Does nothing during automatic play. For each column and each row holding at least five
	/// cells, it looks for five consecutive flagged cells of one colour starting at index 0, 1 or
	/// 2. It counts at most one such run per line, also tallied per colour.
	/// </summary>
	void CheckAchiev(bool[,] flagged)
	{
		if(moving_auto)return;
		for(int x = 0; x < sx+1; x++)
		{
			var column = cells.FindAll(c => c.x == x);
			if(column.Count >= 5)
			{
				for(int y = 0; y < 3; y ++)
				{
					if(this[x,y] == null)continue;
					bool v = true;
					int ci = this[x,y].colorId; 
				for(int yy = y; yy < y + 5 && yy < sy+1; yy++)
				{
					if(!flagged[x,yy] || this[x,yy].colorId != ci)
						v = false;
				}
				if(v)
				{
					Globals.I.combo_total.val++;
					Globals.I.combo_5_more[ci]++;
					break;
				}
				}
			}
		}
		for(int y = 0; y < sy+1; y++)
		{
			var row = cells.FindAll(c => c.y == y);
			if(row.Count >= 5)
			{
				for(int x = 0; x < 3; x ++)
				{
					if(this[x,y] == null)continue;
					bool v = true;
					int ci = this[x,y].colorId; 
				for(int xx = x; xx < x + 5 && xx < sx+1; xx++)
				{
					if(!flagged[xx,y] || this[xx,y].colorId != ci)
						v = false;
				}
				if(v)
				{
					Globals.I.combo_total.val++;
					Globals.I.combo_5_more[ci]++;
					break;
				}
				}
			}
		}
	}
	
	public bool inbounds(int x, int y)
	{
		return x >= 0 && x < sx && y >= 0 && y < sy; 
	}

	public List<Cell> cells;
	/// <summary>
	/// Linear scan that returns the first cell in column x whose span from c.y to c.y+h-1 covers y,
	/// or null. A cell of height 2 at y 3 answers for rows 3 and 4.
	/// </summary>
	public Cell this[int x, int y]
	{
		get {
			foreach(var c in cells)
			{
				if(x == c.x && y >= c.y && y < c.y + c.h)
					return c;
			}
			return null;
		}
	}

	public virtual void Loop()
	{
		// Once three seconds pass after the last move, combo_time returns to 0.
		last_move -= Time.deltaTime;
		if(last_move <= 0f)
			combo_time = 0;
	}

	public virtual void DisplayTuto(int s)
	{
		UIManager.Tuto.ShowTuto(s);
	}

	public virtual IEnumerator PlayAutoTuto()
	{
		yield return new WaitForEndOfFrame();
	}

	public GameScript gs;
	public PrefabsManager prefabManager;


	public int sx;

	public int sy;
	protected bool have_suppressline;
	
	protected float last_move;
	protected int combo_time;
	public bool backFromunityAds;
	public bool locked;
	protected bool moving_auto;

	public virtual void Pause(bool p)
	{
		foreach(var c in cells)
		{
			c._canMove = !p;
		}
	}

	public virtual bool GoingToWinOrLost()
	{
		return false;
	}

	public virtual void Track(string before, string after = "")
	{
	}
	public void SwitchSquare()
	{
		foreach(var c in cells)
		{
			c.GetComponent<SwitchSquareMesh>().Switch();
		}
	}
}
