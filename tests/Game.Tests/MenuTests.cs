/*
 * Tests that drive the menus through Play, which builds a fresh scene on its own PlayerPrefs file.
 * Most tests write saved progress straight into globals and call Restart so the start code reads
 * it again. They then send text commands with Do, which fails on any command that returns a
 * message. They check the text from Screen, whose first line lists the open panels, or read scene
 * fields directly.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class MenuTests
{
	/// <summary>
	/// Keeps only the first line of the screen text, such as "panels: HomeUI", so exact-match
	/// asserts are not upset by the labels printed below it.
	/// </summary>
	static string Panels(Play p) { return p.Screen.Split('\n')[0]; }
	/// <summary>
	/// Writes one letter per level button: L for locked, S for selected, A for anything else. With
	/// 20 buttons, pack 1 with level 23 as the last unlocked reads "AAAS" followed by sixteen L.
	/// </summary>
	static string States(Play p) { return string.Concat(p.S.ui.levelButtons.Select(b => b.state == LevelButton.ButtonState.LOCKED ? 'L' : b.state == LevelButton.ButtonState.SELECTED ? 'S' : 'A')); }

	[Fact]
	public void StartOpensHomeAtTheLastUnlockedPack()
	{
		using (var p = new Play())
		{
			// A fresh prefs file opens on the home panel alone, shows the first level's progress
			// and starts on pack 0.
			Assert.Equal("panels: HomeUI", Panels(p));
			Assert.Contains("progress: Forest 1-1 / (0%)", p.Screen);
			Assert.True(p.S.globals.unlocked_packed[0]);
			Assert.Equal(0, p.S.ui.current_pack);

			// Level 25 falls in the second pack, and that pack is marked unlocked, so after
			// Restart the home is expected to open on pack 1 with its right arrow hidden.
			p.S.globals.lastUnlocked.val = 25;
			p.S.globals.unlocked_packed[1] = true;
			// A last launch one day minus one minute ago counts as the next day in a row, so
			// dayinarow is expected to become 1.
			p.S.globals.last_launch.val = DateTime.Now.AddDays(-1).AddMinutes(1);
			// With the home counter at 9, the next start is expected to open the rate prompt and
			// reset the counter to 0.
			p.S.globals.countHome.val = 9;
			p.Restart();
			Assert.Equal(1, p.S.ui.current_pack);
			Assert.False(p.S.ui.rightArrow.activeSelf);
			Assert.Equal(1, p.S.globals.dayinarow.val);
			Assert.True(p.S.rate.animPanel.activeSelf);
			Assert.Equal(0, p.S.globals.countHome.val);

			// A second start on the same day leaves dayinarow at 1; a gap of two days then resets
			// it to 0.
			p.Restart();
			Assert.Equal(1, p.S.globals.dayinarow.val);
			p.S.globals.last_launch.val = DateTime.Now.AddDays(-2);
			p.Restart();
			Assert.Equal(0, p.S.globals.dayinarow.val);
		}
	}

	[Fact]
	public void LevelSelectShowsEachPacksButtons()
	{
		using (var p = new Play())
		{
			// Level 23 is the last unlocked level and level 2 is finished. The selected button is
			// 23 − 20 = index 3 of pack 1.
			p.S.globals.lastUnlocked.val = 23;
			p.S.globals.unlocked_packed[1] = true;
			p.S.globals.finished_level[2] = true;
			p.Restart();
			// Goes to the current pack and opens its level screen the way the home buttons do.
			p.Do("AnimationManager GoToCurrentPack", "UIManager GoTo LevelUI", "AnimationManager AskForSettingLevel");
			Assert.Contains("chapter: Chapter 2", p.Screen);
			Assert.Equal("AAAS" + new string('L', 16), States(p));
			p.Do("UIManager PreviousPack");
			Assert.Contains("packname: Forest", p.Screen);
			// Every level of pack 0 is below 23, so all twenty buttons are available there. Only
			// finished level 2 shows its check mark.
			Assert.Equal(new string('A', 20), States(p));
			Assert.True(p.S.ui.levelButtons[2]._Check.enabled);
			Assert.False(p.S.ui.levelButtons[3]._Check.enabled);

			// the slide: a short drag does nothing, a long one changes the pack
			var slide = p.S.ui.LevelUI.GetComponent<LevelSelectorSlide>();
			// A 40-unit drag is expected to leave the pack unchanged; the 200-unit drag that
			// follows moves to the next pack.
			slide.OnPointerDown(new PointerEventData { position = new Vector2(500, 0) });
			slide.OnPointerUp(new PointerEventData { position = new Vector2(460, 0) });
			Assert.Equal(0, p.S.ui.current_pack);
			slide.OnPointerDown(new PointerEventData { position = new Vector2(500, 0) });
			slide.OnPointerUp(new PointerEventData { position = new Vector2(300, 0) });
			// Settles the pack change before its name and index are read.
			Engine.Run(Program.Settle);
			Assert.Equal(1, p.S.ui.current_pack);
			Assert.Contains("packname: Desert", p.Screen);

			// Button 5 of pack 1 is level 25, above the last unlocked level 23. It shows the
			// locked label and the level screen stays open.
			p.Do("5 Launch");
			Assert.Contains("label: This level is locked", p.Screen);
			Assert.Contains("LevelUI", Panels(p));
			// Button 2 of pack 1 launches level 22, and the tap skips the intro into the challenge
			// panel.
			p.Do("2 Launch", "tap");
			Assert.Equal(22, p.S.globals.LevelNum);
			Assert.Contains("ChallengeUIWithoutCoins", Panels(p));
		}
	}

	[Fact]
	public void ALockedPackShowsItsPriceAndCanBeBought()
	{
		using (var p = new Play())
		{
			// Level 12 leaves pack 1 locked, so the next pack shows "???" until it is bought.
			p.S.globals.lastUnlocked.val = 12;
			p.Restart();
			p.Do("AnimationManager GoToCurrentPack", "UIManager GoTo LevelUI", "AnimationManager AskForSettingLevel", "UIManager NextPack");
			Assert.Contains("packname: ???", p.Screen);
			Assert.DoesNotContain("UnlockedPack", Panels(p));
			// Buying unlocks pack 1 and opens the UnlockedPack panel. All twenty of its buttons
			// stay locked because level 12 lies in pack 0, and bought_packs counts the purchase.
			p.Do("AnimationManager BuyPack");
			Assert.True(p.S.globals.unlocked_packed[1]);
			Assert.Contains("UnlockedPack", Panels(p));
			Assert.Equal(new string('L', 20), States(p));
			Assert.Equal(1, p.S.globals.bought_packs.val);
		}
	}

	[Fact]
	public void MenusGoForwardAndBack()
	{
		using (var p = new Play())
		{
			// the first play goes straight into the first level
			p.Do("UIManager GoTo ModeUI", "tap");
			Assert.Equal(0, p.S.globals.LevelNum);
			Assert.Equal(6, p.S.game.mode.cells.Count);

			// Once some levels are unlocked, asking for the mode screen opens the level screen
			// instead. Back then steps from there to home and on to the quit panel.
			p.S.globals.lastUnlocked.val = 3;
			p.Restart();
			p.Do("UIManager GoTo ModeUI");
			Assert.StartsWith("panels: LevelUI", Panels(p));
			p.Do("UIManager Back");
			Assert.Equal("panels: HomeUI", Panels(p));
			p.Do("UIManager Back");
			Assert.Equal("panels: QuitUI", Panels(p));
			p.Do("UIManager GoToPrevious");
			Assert.Equal("panels: HomeUI", Panels(p));

			// Level 8 is read at the time of the call, with no restart. Now the mode screen itself
			// opens.
			p.S.globals.lastUnlocked.val = 8;
			p.Do("UIManager GoTo ModeUI");
			Assert.Equal("panels: ModeUI", Panels(p));
		}
	}

	[Fact]
	public void NextLevelCrossesPacksAndEnds()
	{
		using (var p = new Play())
		{
			p.S.globals.lastUnlocked.val = 8;
			p.StartLevel(8);
			// The next level's cell count must match the length of level 9's pack entry b.
			p.Do("Game AskHint False", "wait 5", "Game NextLevel", "tap");
			Assert.Equal(9, p.S.globals.LevelNum);
			Assert.Equal(LevelLoader.PackInfo.Get(9, DebugConfig.PackFile).b.Length, p.S.game.mode.cells.Count);

			// Level 19 is the last of pack 0, so NextLevel crosses into pack 1. It unlocks the
			// pack, shows its planet and loads level 20; the extra wait covers the pack change.
			p.StartLevel(19);
			p.Do("Game AskHint False", "wait 5", "Game NextLevel", "wait 3", "tap");
			Assert.Equal(1, p.S.ui.current_pack);
			Assert.True(p.S.globals.unlocked_packed[1]);
			Assert.True(p.S.anim.planets3D[1].gameObject.activeSelf);
			Assert.Equal(LevelLoader.PackInfo.Get(20, DebugConfig.PackFile).b.Length, p.S.game.mode.cells.Count);

			// With intros skipped, NextLevel after level 39, the last of pack 1, is expected to
			// end on the EndScreen panel.
			p.S.globals.skipAnims.val = true;
			p.StartLevel(39);
			p.S.ui.current_pack = 1;
			p.Do("Game AskHint False", "wait 5", "Game NextLevel");
			Assert.Equal(40, p.S.globals.LevelNum);
			Assert.Contains("EndScreen", Panels(p));
		}
	}

	[Fact]
	public void TutorialPlaysItsMovesAndAcceptsOnlyTheScriptedOne()
	{
		using (var p = new Play())
		{
			// Uses the level of tutorial step 5. The tutorial panel shows the image named after
			// that level.
			int level = p.S.tuto.steps[5].lvl_id;
			var mode = p.StartLevel(level);
			Assert.Equal("panels: TutoUI", Panels(p));
			Assert.Equal("tuto " + level, p.S.tuto.img.sprite.name);
			p.Do("TutoUI UpdateLabel");
			Assert.Contains("txt: Follow the hand to clear the board.", p.Screen);
			p.Do("TutoUI ClosePopup");
			string board = p.Board();
			// Playing the scripted step changes the board. The hand then points at the last move
			// of the level's solution.
			p.Do("Game PlayNextStepTuto");
			Assert.NotEqual(board, p.Board());
			var m = new Level(LevelLoader.PackInfo.Get(level, DebugConfig.PackFile)).solution.Last();
			Assert.Contains("hand: " + m.from.x + " " + m.from.y + " -> " + m.to.x + " " + m.to.y, p.Screen);
			board = p.Board();
			var other = mode.cells.First(c => c.x != m.from.x || c.y != m.from.y);
			// The direction comes from the solution move: a change in x gives right or left,
			// otherwise a change in y gives up or down. The wrong direction is "right" when the
			// right one is "left", and "left" in every other case.
			string right = m.to.x > m.from.x ? "right" : m.to.x < m.from.x ? "left" : m.to.y > m.from.y ? "up" : "down";
			string wrong = right == "left" ? "right" : "left";
			// A correct direction on another cell and a wrong direction on the scripted cell must
			// both leave the board unchanged.
			p.Do("swipe " + other.x + " " + other.y + " " + right, "swipe " + m.from.x + " " + m.from.y + " " + wrong);
			Assert.Equal(board, p.Board());
			// Only the scripted swipe wins, and the hand is gone from the panel list.
			p.Do("swipe " + m.from.x + " " + m.from.y + " " + right);
			Assert.StartsWith("panels: WinUI", p.Screen);
			Assert.DoesNotContain("hand", Panels(p));
		}
	}

	[Fact]
	public void TutorialEndMarkerStillShowsTheHandAndCountsThePlayersWin()
	{
		using (var p = new Play())
		{
			int level = p.S.tuto.steps[5].lvl_id;
			p.StartLevel(level);
			p.Do("TutoUI ClosePopup");
			// Appends a move whose both coordinates are −1 to step 5. The hand must still show the
			// last solution move, and the player's winning swipe must still mark the level
			// finished.
			p.S.tuto.steps[5].auto_move.Add(new Move(new Cell.Coord(-1, -1), new Cell.Coord(-1, -1)));
			p.Do("Game PlayNextStepTuto");
			var m = new Level(LevelLoader.PackInfo.Get(level, DebugConfig.PackFile)).solution.Last();
			Assert.Contains("hand: " + m.from.x + " " + m.from.y + " -> " + m.to.x + " " + m.to.y, p.Screen);
			p.Do("swipe " + m.from.x + " " + m.from.y + (m.to.x > m.from.x ? " right" : m.to.x < m.from.x ? " left" : m.to.y > m.from.y ? " up" : " down"));
			Assert.StartsWith("panels: WinUI", p.Screen);
			Assert.True(p.S.globals.finished_level[level]);
		}
	}

	[Fact]
	public void PauseAndReturnHome()
	{
		using (var p = new Play())
		{
			// One horizontal swipe of the first solution move, then pause. The label shows "1-17"
			// for zero-based level 16.
			var mode = p.StartLevel(16);
			var m = new Level(LevelLoader.PackInfo.Get(16, DebugConfig.PackFile)).solution[0];
			p.Do("swipe " + m.from.x + " " + m.from.y + (m.to.x > m.from.x ? " right" : " left"), "Game Pause True");
			Assert.Contains("PauseUI", Panels(p));
			Assert.DoesNotContain("RetryButton", Panels(p));
			Assert.Contains("level: Forest 1-17", p.Screen);
			p.Do("Game Pause False");
			Assert.Contains("RetryButton", Panels(p));
			Assert.DoesNotContain("PauseUI", Panels(p));

			// A pause event sent by the application opens the pause panel the same way. ReturnHome
			// then empties the board and marks the game as not started.
			Engine.Send(p.S.game, "OnApplicationPause", false);
			Assert.Contains("PauseUI", Panels(p));
			p.Do("UIManager ReturnHome");
			Assert.Equal("panels: HomeUI", Panels(p));
			Assert.Empty(mode.cells);
			Assert.False(p.S.game.started);
		}
	}
}
