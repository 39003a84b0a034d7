using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A new scene built by the start's own code, with its own PlayerPrefs file.</summary>
public class Play : IDisposable
{
	public readonly string Prefs = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt");
	public Scene S;

	public Play()
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Prefs);
		Restart();
	}

	/// <summary>The program started again on the same saved progress.</summary>
	public void Restart()
	{
		UnityEngine.Random.seed = 1;
		S = Scene.Build();
		Engine.Run(Program.Settle);
	}

	public void Do(params string[] lines)
	{
		foreach (var l in lines)
			Assert.Null(Program.Execute(S, l));
	}

	public string Screen { get { return Program.Screen(S); } }

	public void Dispose()
	{
		File.Delete(Prefs);
		Assert.Empty(Engine.Errors);
	}
}

public static class PlayExtensions
{
	/// <summary>Starts classic level n as a level button does, with the intro skipped by a tap.</summary>
	public static Challenge StartLevel(this Play p, int n)
	{
		p.S.globals.mode = Enums.Mode.CLASSIC;
		p.S.globals.LevelNum = n;
		p.Do("AnimationManager HomeToGame", "tap");
		return (Challenge)p.S.game.mode;
	}

	/// <summary>
	/// Replaces the board of the level being played: rows from the top, two characters a square,
	/// a colour letter of PCBRFY then a flag ('#' locked, '-' horizontal only, '|' vertical only,
	/// '2' a 2-high block whose upper square is written "^ ").
	/// </summary>
	public static void SetBoard(this Play p, params string[] rows)
	{
		var mode = p.S.game.mode;
		foreach (var c in mode.cells)
		{
			c.retry_sol_flagged = true;
			UnityEngine.Object.Destroy(c.gameObject);
		}
		mode.cells.Clear();
		Engine.Step(1f / 30f);
		for (int r = 0; r < rows.Length; r++)
			for (int x = 0; 2 * x < rows[r].Length; x++)
			{
				int color = "PCBRFY".IndexOf(rows[r][2 * x]);
				if (color < 0) continue;
				char flag = 2 * x + 1 < rows[r].Length ? rows[r][2 * x + 1] : ' ';
				int y = rows.Length - 1 - r;
				var c = flag == '2' ? mode.prefabManager.GetRectangle(color, x, y) : mode.prefabManager.GetBox(color, x, y);
				if (flag == '#') c.SetFullLocked();
				if (flag == '-') c.SetOnlyHorizontal();
				if (flag == '|') c.SetOnlyVertical();
			}
	}

	/// <summary>Loses the level being played: its last move leaves no move and no three alike.</summary>
	public static void Lose(this Play p)
	{
		p.SetBoard("P C P C P C ");
		((Challenge)p.S.game.mode).moves = 1;
		p.Do("swipe 5 0 left");
	}

	/// <summary>The board as SetBoard writes it, without flags.</summary>
	public static string Board(this Play p)
	{
		var mode = p.S.game.mode;
		var rows = new System.Collections.Generic.List<string>();
		for (int y = mode.sy - 1; y >= 0; y--)
		{
			string row = "";
			for (int x = 0; x < mode.sx; x++)
				row += mode[x, y] == null ? '.' : "PCBRFY"[mode[x, y].colorId];
			rows.Add(row.TrimEnd('.'));
		}
		return string.Join("/", rows).Trim('/');
	}
}
