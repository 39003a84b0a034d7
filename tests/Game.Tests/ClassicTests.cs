/*
 * Plays classic challenge levels from the pack to check level launch, swipes and chain clears,
 * progress into the next pack, losing and refused moves. Most tests start a level with
 * p.StartLevel, replace its board through SetBoard, swipe by grid position and read the result
 * from p.Board, mode fields and p.S.globals. "ads notready" is issued where a loss must go
 * straight to LostUI without a video offer.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ClassicTests
{
	[Fact]
	public void LevelButtonStartsItsLevelFromThePack()
	{
		using (var p = new Play())
		{
			p.S.globals.lastUnlocked.val = 7;
			// Restart reloads the session with lastUnlocked at 7 so level 7 can be launched from
			// its button.
			p.Restart();
			p.Do("AnimationManager GoToCurrentPack", "UIManager GoTo LevelUI", "AnimationManager AskForSettingLevel", "7 Launch", "tap");
			var li = LevelLoader.PackInfo.Get(7, DebugConfig.PackFile);
			var mode = (Challenge)p.S.game.mode;
			Assert.Equal(7, p.S.globals.LevelNum);
			Assert.Equal(li.b.Length, mode.cells.Count);
			// A level starts with one move for each move of its stored solution.
			Assert.Equal(li.m.Length, mode.moves);
			Assert.Contains("moves: " + li.m.Length, p.Screen);
		}
	}

	[Fact]
	public void SwipeDropsBlocksAndClearsChains()
	{
		using (var p = new Play())
		{
			var mode = p.StartLevel(16);
			p.SetBoard(". C C ", "P P C P ");
			int games = p.S.globals.games.val;
			// Swiping the block at (2,0) right sets off falls and chained clears that empty the
			// board with one move.
			p.Do("swipe 2 0 right");
			Assert.Equal("", p.Board());
			Assert.Equal(1, mode.moves);
			// the cleared blocks are counted, the ones of the level's own board were not
			Assert.Equal(6, p.S.globals.deleted_boxes_total.val);
			Assert.Equal(3, p.S.globals.deleted_boxes_color[0]);
			Assert.Equal(6, p.S.globals.deleted_boxes_type[0]);
			Assert.True(p.S.globals.finished_level[16]);
			Assert.Equal(17, p.S.globals.lastUnlocked.val);
			Assert.Contains("challenge/goodjob/001-017/001", PluginScript.Instance.Tracked);
			// A win does not add to the games counter.
			Assert.Equal(games, p.S.globals.games.val);
			Assert.StartsWith("panels: WinUI", p.Screen);
		}
	}

	[Fact]
	public void ReachingAPacksLastLevelOpensTheNextPack()
	{
		using (var p = new Play())
		{
			p.S.globals.lastUnlocked.val = 18;
			var mode = p.StartLevel(18);
			// Each solution move becomes a swipe: a change in x gives right or left, otherwise the
			// change in y gives up or down.
			foreach (var m in new Level(LevelLoader.PackInfo.Get(18, DebugConfig.PackFile)).solution)
			{
				var d = m.to.x > m.from.x ? "right" : m.to.x < m.from.x ? "left" : m.to.y > m.from.y ? "up" : "down";
				p.Do("swipe " + m.from.x + " " + m.from.y + " " + d);
			}
			Assert.Empty(mode.cells);
			Assert.Equal(19, p.S.globals.lastUnlocked.val);
			// Level 18 is the last of its pack, so winning it opens pack 1.
			Assert.True(p.S.globals.unlocked_packed[1]);
			Assert.StartsWith("panels: WinUI", p.Screen);
		}
	}

	[Fact]
	public void OutOfMovesOrALonelyColourLoses()
	{
		using (var p = new Play())
		{
			p.Do("ads notready");
			var mode = p.StartLevel(16);
			p.SetBoard("P C P C P C ");
			// With one move left, the swipe uses it without a clear, leaving 0 moves and the loss
			// panel.
			mode.moves = 1;
			p.Do("swipe 5 0 left");
			Assert.Equal("PCPCCP", p.Board());
			Assert.Equal(0, mode.moves);
			Assert.True(mode.sp_ui.gameObject.activeSelf);
			Assert.StartsWith("panels: LostUI, ChallengLost", p.Screen);

			mode = p.StartLevel(16);
			// After the swipe the R2 block stands alone in its colour and can never clear, so the
			// level is lost.
			p.SetBoard("C ", "P P R2P ");
			p.Do("swipe 0 0 right");
			Assert.True(mode.sp.gameObject.activeSelf);
			Assert.StartsWith("panels: LostUI, ChallengLost", p.Screen);
		}
	}

	[Fact]
	public void RefusedMovesChangeNothingAndCostNoMove()
	{
		using (var p = new Play())
		{
			var mode = p.StartLevel(16);
			p.SetBoard("C C . P#", "P#C-F|B B ");
			string board = p.Board();
			// The fail sound is given a clip so isPlaying can be checked.
			AudioCollection.I.sfx_ingame_swap_fail.clip = new AudioClip("fail", 100f);
			var fail = SoundEventManager.I.findcfg(AudioCollection.I.sfx_ingame_swap_fail);
			// locked, horizontal only moved up, vertical only moved right, off the board
			foreach (var swipe in new[] { "swipe 0 0 right", "swipe 1 0 up", "swipe 2 0 right", "swipe 0 1 left" })
			{
				p.Do(swipe);
				Assert.Equal(board, p.Board());
				Assert.Equal(2, mode.moves);
			}
			Assert.False(fail.isPlaying);
			// a swap with a locked block plays the fail sound
			p.Do("swipe 3 0 up");
			Assert.Equal(board, p.Board());
			Assert.Equal(2, mode.moves);
			Assert.True(fail.isPlaying);
			// no vertical move into empty space
			Assert.False(mode[4, 0].move(0, 1));
			Assert.Equal(board, p.Board());
		}
	}

	[Fact]
	public void BlocksFallOverTallBlocksAndColumnsClear()
	{
		using (var p = new Play())
		{
			p.Do("ads notready");
			var mode = p.StartLevel(16);
			// a block on a tall block falls two rows when the tall block moves away; a tall block
			// falls with the block it carries
			p.SetBoard(". . . C ", "C . . ^ ", "^ . . R2", "R2. . . ");
			p.Do("swipe 0 0 right");
			Assert.Equal(new[] { 0, 0, 0, 2 }, new[] { mode[0, 0].y, mode[1, 0].y, mode[3, 0].y, mode[3, 2].y });
			Assert.Equal(new[] { 1, 2, 2, 1 }, new[] { mode[0, 0].h, mode[1, 0].h, mode[3, 0].h, mode[3, 2].h });

			p.StartLevel(16);
			p.SetBoard("P . ", "P . ", "C P ");
			// The swap puts three P in column 0, which clear, leaving C alone in column 1.
			p.Do("swipe 0 0 right");
			Assert.Equal(".C", p.Board());
		}
	}
}
