/*
 * Exercises level authoring: random generation, the solver, pack files, Level copies and equality,
 * the level-count key and lightmap saving. Clears replays a move list on a copy of a level through
 * LevelManager.StaticMove and reports whether any block is left to generate. The generator and
 * solver tests use it to check their move lists. The pack test writes a file under Resources,
 * reads it back by name through PackInfo.Get and deletes it in a finally block. The lightmap test
 * works in a temporary folder set as the current directory and restores the old one afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LevelLoader;
using UnityEngine;
using Xunit;

public class AuthoringTests
{
	static bool Clears(Level l, List<Move> moves)
	{
		// Moves are played on a copy so the level passed in keeps its blocks.
		var copy = new Level(l);
		foreach (var m in moves)
			LevelManager.StaticMove(copy, m);
		return copy.ToGenerate.Count == 0;
	}

	[Fact]
	public void GeneratedLevelsAreSolvedByTheirOwnSolution()
	{
		using (var p = new Play())
		{
			// A fixed seed makes the five generated levels repeat from run to run.
			UnityEngine.Random.seed = 7;
			for (int i = 0; i < 5; i++)
			{
				var l = LevelManager.GenerateRandomLevel(8, 12, 3);
				// Generation can return null; such tries are skipped.
				if (l == null) continue;
				Assert.True(l.ToGenerate.Count >= 8);
				// Each level must hold at least 8 blocks, use no more than 3 colours and be
				// cleared by its own stored solution.
				Assert.True(l.ToGenerate.Select(c => c.color).Distinct().Count() <= 3);
				Assert.True(Clears(l, l.solution));
			}
			// Arguments of 60, 61 and 6 are expected to give no level at all.
			Assert.Null(LevelManager.GenerateRandomLevel(60, 61, 6));
		}
	}

	[Fact]
	public void SolverFindsASolutionNoLongerThanTheStoredOne()
	{
		using (var p = new Play())
		{
			var l = new Level(PackInfo.Get(16, DebugConfig.PackFile));
			var moves = Solver.Solve(l);
			Assert.NotEmpty(moves);
			// The solver's list may be shorter than the stored solution but never longer, and it
			// must still clear the level.
			Assert.True(moves.Count <= l.solution.Count);
			Assert.True(Clears(l, moves));
		}

		// one move clears the row, though a two-move way is met first
		var one = new Level(new PackInfo.LevelInfo { w = 7, h = 7, b = new[] {
			new PackInfo.BlocInfo { x = 0, y = 0, w = 1, h = 1, c = PackInfo.BlocInfoColor.ColorRed },
			new PackInfo.BlocInfo { x = 1, y = 0, w = 1, h = 1, c = PackInfo.BlocInfoColor.ColorRed },
			new PackInfo.BlocInfo { x = 3, y = 0, w = 1, h = 1, c = PackInfo.BlocInfoColor.ColorRed } },
			m = new[] { new PackInfo.MoveInfo { ax = 3, ay = 0, bx = 2, by = 0 } } });
		var shortest = Solver.Solve(one);
		Assert.Single(shortest);
		// Clears confirms that the single move found empties the board.
		Assert.True(Clears(one, shortest));
	}

	[Fact]
	public void PackFileReadsBackLevelByLevel()
	{
		// A random name keeps the file apart from real packs and from other runs.
		string name = "pack-" + Guid.NewGuid().ToString("N");
		string file = Path.Combine(AppContext.BaseDirectory, "Resources", name + ".bytes");
		var levels = new[]
		{
			new PackInfo.LevelInfo { w = 7, h = 6, b = new[] {
				new PackInfo.BlocInfo { x = 6, y = 5, w = 1, h = 2, c = PackInfo.BlocInfoColor.ColorDarkBlue, t = PackInfo.BlocInfoType.LockedVHBloc },
				new PackInfo.BlocInfo { x = 0, y = 0, w = 1, h = 1, c = PackInfo.BlocInfoColor.ColorYellow, t = PackInfo.BlocInfoType.LockedHBloc } },
				m = new[] { new PackInfo.MoveInfo { ax = 6, ay = 4, bx = 5, by = 0 } } },
			new PackInfo.LevelInfo { w = 3, h = 15, b = new PackInfo.BlocInfo[0], m = new PackInfo.MoveInfo[0] },
		};
		try
		{
			// Set writes all levels to one file; Get then reads each back by index and file name.
			PackInfo.Set(levels, file);
			for (int i = 0; i < levels.Length; i++)
			{
				var li = PackInfo.Get(i, name);
				Assert.Equal(i, li.i);
				Assert.Equal((levels[i].w, levels[i].h), (li.w, li.h));
				Assert.Equal(levels[i].b.Select(b => (b.x, b.y, b.w, b.h, b.c, b.t)), li.b.Select(b => (b.x, b.y, b.w, b.h, b.c, b.t)));
				Assert.Equal(levels[i].m.Select(m => (m.ax, m.ay, m.bx, m.by)), li.m.Select(m => (m.ax, m.ay, m.bx, m.by)));
			}
			// An index past the end or below zero, or a missing file, gives null.
			Assert.Null(PackInfo.Get(2, name));
			Assert.Null(PackInfo.Get(-1, name));
			Assert.Null(PackInfo.Get(0, name + "-missing"));

			// a 2-high block is stored by its top row and loaded by its bottom row
			var level = new Level(PackInfo.Get(0, name));
			// The block stored at y 5 with height 2 loads at y 4; it reads colour 5 and locked
			// from LockedVHBloc, and the LockedHBloc block reads onlyVertical.
			Assert.Equal((6, 4, 2, 5, true), (level.ToGenerate[0].x, level.ToGenerate[0].y, level.ToGenerate[0].h, level.ToGenerate[0].color, level.ToGenerate[0].locked));
			Assert.True(level.ToGenerate[1].onlyVertical);
		}
		finally
		{
			File.Delete(file);
		}
	}

	[Fact]
	public void LevelsCompareByBlocksCopyDeeplyAndCentreWhenNarrow()
	{
		var li = new PackInfo.LevelInfo { w = 7, h = 7, b = new[] {
			new PackInfo.BlocInfo { x = 0, y = 0, w = 1, h = 1, c = PackInfo.BlocInfoColor.ColorRed },
			new PackInfo.BlocInfo { x = 1, y = 0, w = 1, h = 1, c = PackInfo.BlocInfoColor.ColorRed },
			new PackInfo.BlocInfo { x = 2, y = 1, w = 1, h = 2, c = PackInfo.BlocInfoColor.ColorPurple } },
			m = new[] { new PackInfo.MoveInfo { ax = 2, ay = 0, bx = 1, by = 1 } } };
		// Width 7 with blocks only in columns 0 to 2 is shifted right by 2.
		var l = new Level(li);
		// columns 0 to 2 are moved to 2 to 4, the solution with them
		Assert.Equal(new[] { 2, 3, 4 }, l.ToGenerate.Select(c => c.x));
		Assert.Equal((4, 3), (l.solution[0].from.x, l.solution[0].to.x));

		var copy = new Level(l);
		copy.ToGenerate.Reverse();
		copy.solution.Clear();
		// Equals and GetHashCode ignore block order and the solution list.
		Assert.True(copy.Equals(l));
		Assert.Equal(l.GetHashCode(), copy.GetHashCode());
		copy.ToGenerate[0].y++;
		Assert.False(copy.Equals(l));
		// The original block keeps y 0 after the copy's block changes, so blocks are copied, not
		// shared.
		Assert.Equal(0, l.ToGenerate[2].y);
		copy.ToGenerate[0].y--;
		copy.ToGenerate[0].color = 1;
		Assert.False(copy.Equals(l));

		// a level already wide enough stays where it is
		li.b[0].x = 6;
		// With a block in column 6 the level spans the full width, so no shift is applied.
		Assert.Equal(new[] { 6, 1, 2 }, new Level(li).ToGenerate.Select(c => c.x));
	}

	[Fact]
	public void LevelCountLogsThePackSize()
	{
		using (var p = new Play())
		{
			var log = new StringWriter();
			var console = Console.Out;
			Console.SetOut(log);
			// The R key logs the pack size; stdout is captured and restored even if the command
			// throws.
			try { p.Do("key R"); }
			finally { Console.SetOut(console); }
			Assert.Contains("Il y a 40 niveaux !", log.ToString());
			// LevelNum ends at 39, the last index of a 40-level pack.
			Assert.Equal(39, p.S.globals.LevelNum);
		}
	}

	[Fact]
	public void LightmapsAreSavedAndLoadedBack()
	{
		string dir = Path.Combine(Path.GetTempPath(), "lightmap-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(dir, "Assets", "Scenes"));
		string cwd = Directory.GetCurrentDirectory();
		Directory.SetCurrentDirectory(dir);
		try
		{
			// Reset clears engine state so only this scene's objects run.
			Engine.Reset();
			GameObject Scene()
			{
				var root = new GameObject("lit");
				// The root is built inactive and activated only after the lightmap file exists.
				root.SetActive(false);
				for (int i = 0; i < 3; i++)
					new GameObject("r" + i, typeof(MeshRenderer)).transform.SetParent(root.transform);
				root.AddComponent<LightMapAssignation>();
				return root;
			}
			// the first start loads a file of zeros, then Space saves what the renderers hold
			File.WriteAllBytes(Path.Combine(dir, "Assets", "Scenes", "lightmap.txt"), new byte[60]);
			var first = Scene();
			first.SetActive(true);
			Engine.Step(0.1f);
			var renderers = first.GetComponentsInChildren<Renderer>();
			Assert.Equal(3, renderers.Length);
			for (int i = 0; i < renderers.Length; i++)
			{
				// Index i + 1 and offset (i, 0.5, 0.25, -i) give each renderer values that can be
				// told apart when read back.
				renderers[i].lightmapIndex = i + 1;
				renderers[i].lightmapScaleOffset = new Vector4(i, 0.5f, 0.25f, -i);
			}
			// Space saves what the renderers hold to the file, which the second scene then loads.
			Input.PressKey(KeyCode.Space);
			Engine.Step(0.1f);

			var second = Scene();
			second.SetActive(true);
			Engine.Step(0.1f);
			var loaded = second.GetComponentsInChildren<Renderer>();
			Assert.Equal(new[] { 1, 2, 3 }, loaded.Select(r => r.lightmapIndex));
			// The third renderer, i = 2, reads back (2, 0.5, 0.25, -2).
			Assert.Equal((2f, 0.5f, 0.25f, -2f), (loaded[2].lightmapScaleOffset.x, loaded[2].lightmapScaleOffset.y, loaded[2].lightmapScaleOffset.z, loaded[2].lightmapScaleOffset.w));
			Assert.Empty(Engine.Errors);
		}
		finally
		{
			Directory.SetCurrentDirectory(cwd);
			// The temporary folder is deleted only after the working directory is restored.
			Directory.Delete(dir, true);
		}
	}
}
