// Makes the level pack with the game's own generator (LevelManager.GenerateRandomLevel) and writer
// (PackInfo.Set): 40 levels, two packs of 20, from 3 blocks and 2 colours up, each kept only when
// its stored solution, replayed with LevelManager.StaticMove, clears it. The first six are the
// tutorial levels, whose last move, left to the player, must be one step along one axis; the last
// three of them also have moves before it, which the tutorial plays itself.
using System;
using System.Collections.Generic;
using UnityEngine;
using LevelLoader;

public static class PackMaker
{
	public const int TutorialLevels = 6;

	public static void Make(string file)
	{
		Engine.Reset();
		var lm = new GameObject("LevelManager").AddComponent<LevelManager>();
		var levels = new List<PackInfo.LevelInfo>();
		for (int i = 0; i < 40; i++)
			for (int attempt = 0; ; attempt++)
			{
				UnityEngine.Random.seed = 1000 * i + attempt;
				lm.ratio_2h = i < 10 ? 0 : 80;
				lm.ratio_locked = i < 15 ? 0 : 20;
				int min = 3 + i / 3;
				Level l = LevelManager.GenerateRandomLevel(min, min + 2, Math.Min(2 + i / 8, 6));
				if (l == null || l.solution.Count == 0 || !Clears(l) || i < TutorialLevels && !Tutorial(i, l))
					continue;
				var li = l.ConvertToLevelInfo();
				li.w = 7;
				li.h = 7;
				// the pack holds a block's top row, which the reader turns back into its bottom row
				foreach (var b in li.b)
					b.y += b.h - 1;
				levels.Add(li);
				Console.WriteLine("level " + i + ": " + l.ToGenerate.Count + " blocks, " + l.solution.Count + " moves");
				break;
			}
		PackInfo.Set(levels.ToArray(), file);
	}

	static bool Tutorial(int i, Level l)
	{
		return OneStep(l.solution[l.solution.Count - 1]) && (i < TutorialLevels - 3 || l.solution.Count > 1);
	}

	public static bool OneStep(Move m)
	{
		return Math.Abs(m.to.x - m.from.x) + Math.Abs(m.to.y - m.from.y) == 1;
	}

	static bool Clears(Level l)
	{
		var copy = new Level(l);
		foreach (var m in copy.solution)
		{
			if (copy[m.from.x, m.from.y] == null)
				return false;
			LevelManager.StaticMove(copy, m);
		}
		return copy.ToGenerate.Count == 0;
	}
}
