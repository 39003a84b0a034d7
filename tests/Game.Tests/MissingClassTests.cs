/*
 * Checks three parts of the game against what each should give. First, a real cell move is
 * compared with LevelManager's move on a copy of the same board. Second, saved arrays and dates
 * are read back after a restart from a copied prefs file. Third, an achievement is checked to fire
 * its completion once.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MissingClassTests
{
	[Fact]
	public void CellMovesAsLevelManagerMovesTheSameLevel()
	{
		using (var p = new Play())
		{
			int compared = 0;
			// Every cell of five levels is moved in all four directions, and the board positions
			// are put back after each case.
			foreach (int n in new[] { 15, 19, 24, 32, 34 })
			{
				var mode = p.StartLevel(n);
				foreach (var c in mode.cells.ToList())
					foreach (var d in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
					{
						// Positions are keyed by cell id so the boards before and after, and the
						// reference board, can be compared cell by cell.
						var before = mode.cells.ToDictionary(k => k.id, k => (k.x, k.y));
						var level = new Level();
						// The reference move runs on VirtualCell copies, so the real board is
						// untouched until c.move.
						level.ToGenerate = mode.cells.Select(k => new VirtualCell(k)).ToList();
						LevelManager.I.move(level[c.x, c.y], level, d.Item1, d.Item2);
						var expected = level.ToGenerate.ToDictionary(k => k.id, k => (k.x, k.y));
						// The move is in bounds only if every copy keeps both its bottom square
						// and its top square, at y + h − 1, on the board.
						bool inBoard = level.ToGenerate.All(k => mode.inbounds(k.x, k.y) && mode.inbounds(k.x, k.y + k.h - 1));

						bool moved = c.move(d.Item1, d.Item2);

						var after = mode.cells.ToDictionary(k => k.id, k => (k.x, k.y));
						// An out-of-bounds reference result means the real move must leave every
						// cell where it was. c.move must also report a move exactly when a
						// position changed.
						Assert.Equal(inBoard ? expected : before, after);
						Assert.Equal(!after.SequenceEqual(before), moved);
						foreach (var k in mode.cells) (k.x, k.y) = before[k.id];
						compared++;
					}
			}
			// Guards against a loop that compared too few cases.
			Assert.True(compared > 100);
		}
	}

	[Fact]
	public void PackagedArraysAndDatesSurviveARestart()
	{
		using (var p = new Play())
		{
			var when = new System.DateTime(2026, 3, 4, 5, 6, 7);
			p.S.globals.finished_level[33] = true;
			// The array element is written and then incremented, so 13 must come back after the
			// restart.
			p.S.globals.deleted_boxes_color[4] = 12;
			p.S.globals.deleted_boxes_color[4]++;
			p.S.globals.lastSolution.val = when;

			// another program reads the saved file
			string copy = p.Prefs + ".copy";
			File.Copy(p.Prefs, copy);
			System.Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", copy);
			p.Restart();
			Assert.True(p.S.globals.finished_level[33]);
			Assert.False(p.S.globals.finished_level[32]);
			Assert.Equal(13, p.S.globals.deleted_boxes_color[4]);
			Assert.Equal(0, p.S.globals.deleted_boxes_color[5]);
			Assert.Equal(when, p.S.globals.lastSolution.val);
			File.Delete(copy);
		}
	}

	[Fact]
	public void AchievementCompletesOnce()
	{
		using (var p = new Play())
		{
			// onComplete is counted while games goes from 9 to 11. It must fire only on reaching
			// 10 and not again at 11, even though the value then passes the maximum of 10.
			var a = AchievmentPlayerPref.shared.getAchiev("games_10");
			int fired = 0;
			a.onComplete += () => fired++;
			p.S.globals.games.val = 9;
			Assert.Equal(0, fired);
			p.S.globals.games.val++;
			p.S.globals.games.val++;
			Assert.Equal(1, fired);
			Assert.Equal(11, a.getval());
			Assert.Equal(10, a.maximum);
			Assert.True(a.incremental);
		}
	}
}
