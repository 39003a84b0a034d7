/*
 * Runs the first level from the home screen to a win through the tutorial, and checks that unknown
 * commands come back as messages without changing the screen.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void FirstLevelPlaysFromHomeToWin()
	{
		using (var p = new Play())
		{
			Assert.StartsWith("panels: HomeUI", p.Screen);
			p.Do("UIManager GoTo ModeUI", "tap");
			Assert.Contains("TutoUI", p.Screen);
			Assert.Equal(LevelLoader.PackInfo.Get(0, DebugConfig.PackFile).b.Length, p.S.game.mode.cells.Count);
			// The tutorial step and then the swipe finish level 0. This unlocks level 1 and marks
			// level 0 finished.
			p.Do("TutoUI ClosePopup", "Game PlayNextStepTuto", "swipe 3 0 left");
			Assert.Equal("panels: WinUI", p.Screen);
			Assert.Equal(1, p.S.globals.lastUnlocked.val);
			Assert.True(p.S.globals.finished_level[0]);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void UnknownObjectOrMethodIsSaidAndIgnored()
	{
		using (var p = new Play())
		{
			// Execute is called directly here because Do fails on any returned message.
			Assert.Equal("unknown object: Nothing", Program.Execute(p.S, "Nothing Here"));
			Assert.Equal("unknown method: UIManager Fly", Program.Execute(p.S, "UIManager Fly"));
			Assert.StartsWith("panels: HomeUI", p.Screen);
		}
	}
}
