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
	}
}

public static class PlayExtensions
{
	/// <summary>Starts classic level n with the intro skipped, as the skip button does.</summary>
	public static Challenge StartLevel(this Play p, int n)
	{
		p.S.globals.LevelNum = n;
		GameScript.StartChallenge(true);
		return (Challenge)p.S.game.mode;
	}
}
