using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One block on the board: its grid position (x, y), its height h, its colour and its lock flags.
/// It moves on its mode's board by the rules LevelManager.move applies to a VirtualCell.
/// </summary>
public class Cell : MonoBehaviour
{
	[Serializable]
	public class Coord
	{
		public int x, y;

		public Coord(int _x, int _y)
		{
			x = _x;
			y = _y;
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ")";
		}
	}

	public int x, y, h = 1, colorId, id;
	public bool locked, only_horizontal, only_vertical;
	public VisualCell cellBox;
	public Animator anim;
	public MeshRenderer[] eyelids;
	public AbstractMode l;
	public bool _canMove = true;
	public bool retry_sol_flagged;
	public bool no_fx;

	public void InitCell(int _x, int _y, int _w, int _h, AbstractMode mode, VisualCell box, int color)
	{
		x = _x;
		y = _y;
		h = _h;
		l = mode;
		cellBox = box;
		colorId = color;
	}

	public void SetFullLocked()
	{
		locked = true;
	}

	public void SetOnlyHorizontal()
	{
		only_horizontal = true;
	}

	public void SetOnlyVertical()
	{
		only_vertical = true;
	}

	/// <summary>
	/// False when the lock flags forbid the direction or the block would leave the board.
	/// </summary>
	public bool canMoveTo(int dx, int dy)
	{
		if (LockedFor(dx, dy))
			return false;
		return l.inbounds(x + dx, y + dy) && l.inbounds(x + dx, y + dy + h - 1);
	}

	/// <summary>
	/// Moves the block as LevelManager.move moves a VirtualCell: a horizontal move swaps with the
	/// neighbour or goes into the empty square; a vertical move swaps with the block above or
	/// below, a 2-high neighbour making a two-row jump. A refused move changes nothing and returns
	/// false.
	/// </summary>
	public bool move(int dx, int dy)
	{
		if (dx != 0)
			dy = 0;
		dx = Mathf.Min(Mathf.Max(-1, dx), 1);
		dy = Mathf.Min(Mathf.Max(-1, dy), 1);
		if (dx == 0 && dy == 0)
			return false;

		// the mover's partner and the displacement it gets, as LevelManager.findDistance gives them
		int invx = -dx, invy = 0;
		if (dy != 0)
		{
			invx = 0;
			for (int iy = y; iy < y + h; iy++)
			{
				Cell c2 = l[x, iy + dy];
				if (c2 != null && c2 != this)
				{
					invy = -h * dy;
					dy *= c2.h;
					break;
				}
			}
		}

		List<Cell> toMove = new List<Cell>();
		List<Cell> toMoveInverse = new List<Cell>();
		Collect(this, dx, dy, invx, invy, toMove, toMoveInverse);

		if (toMoveInverse.Count == 0 && dy != 0)
			return false;
		foreach (Cell c in toMove)
		{
			if (c.LockedFor(dx, dy))
				return false;
		}
		foreach (Cell c in toMoveInverse)
		{
			if (c.LockedFor(dx, dy))
				return false;
		}
		foreach (Cell c in toMove)
		{
			if (!l.inbounds(c.x + dx, c.y + dy) || !l.inbounds(c.x + dx, c.y + dy + c.h - 1))
				return false;
		}

		foreach (Cell c in toMove)
		{
			c.x += dx;
			c.y += dy;
		}
		foreach (Cell c in toMoveInverse)
		{
			c.x += invx;
			c.y += invy;
		}

		SoundEventManager.I.Play(AudioCollection.I.sfx_ingame_swap_square);
		FXManager.Swap(dx, dy, transform.position);
		return true;
	}

	/// <summary>
	/// True when the lock flags forbid a move along (dx, dy).
	/// </summary>
	bool LockedFor(int dx, int dy)
	{
		return locked || (only_horizontal && dy != 0) || (only_vertical && dx != 0);
	}

	/// <summary>
	/// Same walk as LevelManager.move: the blocks hit forward go into toMove, those they push
	/// into toMoveInverse, each listed once.
	/// </summary>
	static void Collect(Cell c, int dx, int dy, int invdx, int invdy, List<Cell> toMove, List<Cell> toMoveInverse)
	{
		toMove.Add(c);
		for (int iy = c.y; iy < c.y + c.h; iy++)
		{
			Cell hit = c.l[c.x + dx, iy + dy];
			if (hit != null && !toMoveInverse.Contains(hit) && !toMove.Contains(hit))
				Collect(hit, invdx, invdy, dx, dy, toMoveInverse, toMove);
		}
	}

	/// <summary>
	/// Target of VisualCell's Invoke: the eyes open again after a while.
	/// </summary>
	void CallAnimator()
	{
		anim.enabled = true;
		anim.SetTrigger("Blink");
	}

	void OnDestroy()
	{
		if (retry_sol_flagged || Globals.I == null)
			return;
		Globals.I.deleted_boxes_total.val++;
		if (h == 2)
			Globals.I.deleted_twostory_boxes.val++;
		Globals.I.deleted_boxes_color[colorId]++;
		Globals.I.deleted_boxes_type[(int)Type()]++;
		if (!no_fx)
			FXManager.Disappearance(transform);
	}

	LevelLoader.PackInfo.BlocInfoType Type()
	{
		if (locked)
			return LevelLoader.PackInfo.BlocInfoType.LockedVHBloc;
		if (only_vertical)
			return LevelLoader.PackInfo.BlocInfoType.LockedHBloc;
		if (only_horizontal)
			return LevelLoader.PackInfo.BlocInfoType.LockedVBloc;
		return LevelLoader.PackInfo.BlocInfoType.FreeBloc;
	}
}
