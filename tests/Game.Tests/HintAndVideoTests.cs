/*
 * Checks the hint, restart, undo and video offers of challenge levels. Panels reads the first line
 * of p.Screen, the list of open panels, which most asserts use. lastSolution holds the time of the
 * last free solution and decides whether a hint is free, and the tests move it back by minutes or
 * hours to pick the case. OutOfMoves starts level 16 and loses it through p.Lose, so each offer
 * starts from the same state. "ads" commands set whether a video is ready and what result it
 * reports.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class HintAndVideoTests
{
	static string Panels(Play p) { return p.Screen.Split('\n')[0]; }

	[Fact]
	public void SolutionPanelFollowsTheHourAndWhatWasAsked()
	{
		using (var p = new Play())
		{
			p.StartLevel(9);
			p.Do("UIManager ShowSolution");
			Assert.Contains("SolutionUI, solAvailable", Panels(p));
			p.Do("UIManager CloseSolution");
			Assert.DoesNotContain("SolutionUI", Panels(p));

			// Twenty minutes after the last free solution the next is 40 minutes away, so a video
			// button is offered; 39 allows for seconds passing.
			p.S.globals.lastSolution.val = DateTime.Now.AddMinutes(-20);
			p.Do("UIManager ShowSolution");
			Assert.Contains("SolutionUI, solNonAvailable, unityAdsBtn", Panels(p));
			Assert.Matches("timer: Next free solution in 00:(40|39):", p.Screen);
			// With no video ready the NOK button takes the video button's place.
			p.Do("UIManager CloseSolution", "ads notready", "UIManager ShowSolution");
			Assert.Contains("solNonAvailable, NOKunityAdsBtn", Panels(p));

			// A level whose solution was already asked shows it as unlocked.
			p.S.globals.askedSolution[9] = true;
			p.Do("UIManager CloseSolution", "UIManager ShowSolution");
			Assert.Contains("SolutionUI, solAlreadyUnlocked", Panels(p));
		}
	}

	[Fact]
	public void FreeHintReplaysTheSolutionToAWinThatIsNotCounted()
	{
		using (var p = new Play())
		{
			// 90 minutes since the last free solution makes this hint free.
			p.S.globals.lastSolution.val = DateTime.Now.AddMinutes(-90);
			var mode = p.StartLevel(9);
			p.Do("Game AskHint False", "wait 5");
			Assert.Empty(mode.cells);
			Assert.StartsWith("panels: WinUI", p.Screen);
			Assert.True(p.S.globals.askedSolution[9]);
			// The replayed win is not recorded as finished, but the hint counters rise and
			// lastSolution is set to now.
			Assert.False(p.S.globals.finished_level[9]);
			Assert.Equal(1, p.S.globals.solutions_used.val);
			Assert.Equal(1, p.S.globals.twosolutions_2hours.val);
			Assert.True(DateTime.Now - p.S.globals.lastSolution.val < TimeSpan.FromMinutes(1));

			// With three hours between the two hints, twosolutions_2hours stays at 1.
			p.S.globals.lastSolution.val = DateTime.Now.AddHours(-3);
			p.StartLevel(8);
			p.Do("Game AskHint False", "wait 5");
			Assert.Equal(1, p.S.globals.twosolutions_2hours.val);
		}
	}

	[Fact]
	public void RestartRebuildsTheLevelAndCountsIt()
	{
		using (var p = new Play())
		{
			p.Do("ads notready");
			var mode = p.StartLevel(16);
			string start = p.Board();
			int games = p.S.globals.games.val;
			// three restarts from a lost game give one extra move
			for (int i = 0; i < 3; i++)
			{
				p.Lose();
				Assert.StartsWith("panels: LostUI", Panels(p));
				// Each restart rebuilds the starting board and counts a game; level 16 starts with
				// 2 moves, so the extra one makes 3.
				p.Do("Game Restart False");
				Assert.Equal(start, p.Board());
			}
			Assert.Equal(3, mode.moves);
			Assert.Equal(games + 3, p.S.globals.games.val);
			Assert.Equal(3, p.S.globals.retries_used.val);
			// Ten restarts in all raise replay to 1.
			for (int i = 3; i < 10; i++)
				p.Do("Game Restart False");
			Assert.Equal(1, p.S.globals.replay.val);
			Assert.Equal(0, p.S.globals.quick.val);
			// A restart while the mode is locked counts as quick and adds to replay.
			mode.locked = true;
			p.Do("Game Restart False");
			Assert.Equal(1, p.S.globals.quick.val);
			Assert.Equal(2, p.S.globals.replay.val);
		}
	}

	[Fact]
	public void UndoPutsTheBoardBackAndAddMoveGivesOne()
	{
		using (var p = new Play())
		{
			var mode = p.StartLevel(16);
			p.SetBoard("C ", "P C P C P C ");
			// the snapshot of the board before a move is taken when the move starts
			p.Do("swipe 0 1 right");
			string moved = p.Board();
			p.Do("swipe 5 0 left");
			Assert.Equal(0, mode.moves);
			// Undo restores the board from before the second swipe and returns its move, taking
			// moves from 0 to 1.
			p.Do("Game CancelMove");
			Assert.Equal(moved, p.Board());
			Assert.Equal(1, mode.moves);
			p.Do("Game AddMove");
			Assert.Equal(2, mode.moves);
		}
	}

	static Challenge OutOfMoves(Play p)
	{
		var mode = p.StartLevel(16);
		p.Lose();
		return mode;
	}

	[Fact]
	public void VideoOffersGrantOnlyAFinishedVideo()
	{
		using (var p = new Play())
		{
			// one more move
			var mode = OutOfMoves(p);
			Assert.Contains("PopUp", Panels(p));
			Assert.Contains("label: WATCH A VIDEO FOR ONE MORE MOVE?", p.Screen);
			// A finished video gives one move and closes the popup.
			p.Do("UnityAdsManager Yes");
			Assert.Equal(1, mode.moves);
			Assert.DoesNotContain("PopUp", Panels(p));
			foreach (var r in new[] { "Skipped", "Failed" })
			{
				mode = OutOfMoves(p);
				// A skipped or failed video grants nothing and leads to LostUI; the result is set
				// back to Finished afterwards.
				p.Do("ads " + r, "UnityAdsManager Yes", "ads Finished");
				Assert.Equal(0, mode.moves);
				Assert.StartsWith("panels: LostUI", Panels(p));
			}
			mode = OutOfMoves(p);
			// Refusing the offer also leads to LostUI.
			p.Do("UnityAdsManager No True");
			Assert.StartsWith("panels: LostUI", Panels(p));

			// undo after a lonely colour
			mode = p.StartLevel(16);
			p.SetBoard("C ", "P P R2P ");
			string before = p.Board();
			p.Do("swipe 0 0 right");
			Assert.Contains("label: Watch a video to undo your last move?", p.Screen);
			p.Do("UnityAdsManager Yes");
			Assert.Equal(before, p.Board());
			Assert.Equal(2, mode.moves);

			// the solution, offered on the third stuck restart
			mode = p.StartLevel(16);
			// Three losses with no video ready, each followed by a restart, make the fourth loss
			// offer the solution.
			for (int i = 0; i < 3; i++)
			{
				p.Do("ads notready");
				p.Lose();
				p.Do("Game Restart False", "ads ready");
			}
			p.Lose();
			Assert.Contains("label: Watch a video to see the solution?", p.Screen);
			p.Do("UnityAdsManager Yes", "wait 8");
			Assert.StartsWith("panels: WinUI", Panels(p));
			// A solution seen through a video does not mark askedSolution for the level.
			Assert.False(p.S.globals.askedSolution[16]);
		}
	}

	[Fact]
	public void CoinVideosPayByTierAndDirectVideosSkipThePopUp()
	{
		using (var p = new Play())
		{
			// Four coin videos in a row pay 100, 70, 30 and 30.
			foreach (int expected in new[] { 100, 70, 30, 30 })
			{
				int coins = p.S.globals.coins.val;
				p.Do("UnityAdsManager AskForCoins");
				Assert.Contains("label: WATCH A VIDEO TO WIN " + expected + " COINS", p.Screen);
				p.Do("UnityAdsManager Yes");
				Assert.Equal(coins + expected, p.S.globals.coins.val);
			}
			p.S.globals.last_full.val = DateTime.Now.AddMinutes(-5);
			// After a refusal a second AskForMoreCoins offers 100 coins again, and watching it
			// opens BuyPopUp.
			p.Do("UnityAdsManager AskForMoreCoins", "UnityAdsManager No True", "UnityAdsManager AskForMoreCoins");
			Assert.Contains("label: WATCH A VIDEO TO WIN 100 COINS", p.Screen);
			p.Do("UnityAdsManager Yes");
			Assert.Contains("BuyPopUp", Panels(p));

			p.S.ui.current_pack = 1;
			// A skipped unlock video leaves the pack locked and opens no loss panel; a finished
			// one unlocks it by showing exactly one video and no popup besides BuyPopUp.
			p.Do("ads Skipped", "UnityAdsManager AskForUnlockPack", "ads Finished");
			Assert.False(p.S.globals.unlocked_packed[1]);
			Assert.DoesNotContain("LostUI", Panels(p));
			int shown = UnityEngine.Advertisements.Advertisement.ShowCount;
			p.Do("UnityAdsManager AskForUnlockPack");
			Assert.True(p.S.globals.unlocked_packed[1]);
			Assert.Equal(shown + 1, UnityEngine.Advertisements.Advertisement.ShowCount);
			Assert.DoesNotContain("PopUp", Panels(p).Replace("BuyPopUp", ""));
		}
	}
}
