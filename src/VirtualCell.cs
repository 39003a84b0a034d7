/*
 * A lightweight copy of a block's position, height, colour, id and movement limits, built from a
 * Cell, another VirtualCell or level-pack block data.
 */
using System.Collections.Generic;
using UnityEngine;

public class VirtualCell
{
	public int x, y, w, h, id;

	public int color = -1;

	public bool locked, onlyHorizontal, onlyVertical, fullyset;

	public VirtualCell()
	{
	}

	public VirtualCell(int i)
	{
		id = i;
	}

	public VirtualCell(Cell c)
	{
		x = c.x;
		y = c.y;
		h = c.h;
		color = c.colorId;
		id = c.id;
		locked = c.locked;
		onlyHorizontal = c.only_horizontal;
		onlyVertical = c.only_vertical;
	}

	public VirtualCell(VirtualCell c)
	{
		x = c.x;
		y = c.y;
		h = c.h;
		id = c.id;
		color = c.color ;
		locked = c.locked;
		onlyHorizontal = c.onlyHorizontal;
		onlyVertical = c.onlyVertical;
		fullyset = false;
	}

	public VirtualCell(LevelLoader.PackInfo.BlocInfo b, int i)
	{
		x = b.x;
		// Shifts y by 1 - h, so a block with y 5 and h 3 starts at y 3.
		y = b.y + (1 - b.h);
		w = b.w;
		h = b.h;
		// Pack colours start at 1, so c = 1 becomes colour 0.
		color = (int)b.c - 1;
		id = i;
		// A LockedVBloc may only move horizontally and a LockedHBloc only vertically, while a
		// LockedVHBloc is fully locked.
		onlyHorizontal = b.t == LevelLoader.PackInfo.BlocInfoType.LockedVBloc;
		onlyVertical = b.t == LevelLoader.PackInfo.BlocInfoType.LockedHBloc;
		locked = b.t == LevelLoader.PackInfo.BlocInfoType.LockedVHBloc;
	}

	public IEnumerable<Cell.Coord> cases()
	{
		// Yields h coordinates in column x, from y to y + h - 1.
		for (int ix = x; ix < x + 1; ++ix)
		{
			for (int iy = y; iy < y + h; ++iy)
			{
				yield return new Cell.Coord(ix, iy);
			}
		}
	}

	public Cell.Coord coords
	{
		get{ return new Cell.Coord(x, y); }
	}
}
