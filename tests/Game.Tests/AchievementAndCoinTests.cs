/*
 * Drives the game through a Play session to check achievement banners and lists, the claim
 * counter, coin counts and pack prices, win and loss rewards, the jackpot and the index tracker.
 * Each test opens its own Play in a using block and sets saved counters on p.S.globals directly.
 * It then issues commands through p.Do and reads the outcome from the text of p.Screen. UseCoins
 * turns on a private Globals flag before coin screens are checked, and WaitFor keeps the engine
 * running until a local HTTP listener's answer reaches the screen. The jackpot test points
 * WWW_HOST at that listener and clears it in a finally block, so later sessions see no override.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

public class AchievementAndCoinTests
{
	/// <summary>
	/// Sets the non-public instance field use_coins of the session's Globals to true; tests call it
	/// right after creating Play, before any coin label or price is read.
	/// </summary>
	static void UseCoins(Play p)
	{
		typeof(Globals).GetField("use_coins", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(p.S.globals, true);
	}

	/// <summary>Runs the game until the screen shows the text; the jackpot server answers in real time.</summary>
	static void WaitFor(Play p, string text)
	{
		// Gives up after 200 rounds, about 2 seconds of real sleep and 20 seconds of game time at
		// 0.1 s a round, then lets Assert.Contains report the missing text.
		for (int i = 0; i < 200 && !p.Screen.Contains(text); i++)
		{
			// The real sleep gives the listener thread wall-clock time to answer between engine
			// runs.
			Thread.Sleep(10);
			Engine.Run(0.1f);
		}
		Assert.Contains(text, p.Screen);
	}

	/// <summary>
	/// Finds an entry by its achiev key; First throws, and so fails the test, when no entry has
	/// that key.
	/// </summary>
	static AchievementScript Entry(Play p, string name)
	{
		return p.S.achievements.achievments.First(a => a.achiev == name);
	}

	[Fact]
	public void CompletedAchievementsShowTheirBannerOnceEachInTurn()
	{
		using (var p = new Play())
		{
			// Reaching 10 games is expected to complete games_10 at once, show its banner and send
			// its unlock path to the tracker.
			p.S.globals.games.val = 10;
			Assert.Contains("label: Achievement unlocked: Player", p.Screen);
			Assert.Contains("achievements/unlock/games_10", PluginScript.Instance.Tracked);
			// A second completed achievement waits: the Player banner stays until the scroll is
			// disabled, and CheckRecall then brings up Sharing.
			p.S.globals.share.val++;
			Assert.Contains("label: Achievement unlocked: Player", p.Screen);
			p.Do("AchievementScroll CallDisable", "AchievementScroll CheckRecall");
			Assert.Contains("label: Achievement unlocked: Sharing", p.Screen);
			// toreedem is indexed by the entry's own index field, not by its place in the list.
			Assert.True(p.S.globals.toreedem[Entry(p, "share").index]);
			p.Do("AchievementScroll CallDisable");
			// Asking again for a banner already shown shows nothing, so each banner appears only
			// once.
			p.S.achievements.DisplayAchiev("Player", "games_10");
			Assert.DoesNotContain("Achievement unlocked", p.Screen);
		}
	}

	[Fact]
	public void AchievementListShowsProgressAndRedeemsInOrder()
	{
		using (var p = new Play())
		{
			UseCoins(p);
			p.S.globals.games.val = 5;
			p.S.globals.social.val = 1;
			// Hidden entries are expected to stay inactive in the list.
			Entry(p, "eliminator").hidden = true;
			p.Do("UIManager GoTo AchievementUI", "AchievementScroll Sort");
			var games = Entry(p, "games_10");
			// 5 games against the games_10 goal reads 50%.
			Assert.Equal("50%", games.percentage.text);
			Assert.True(Entry(p, "share").todo.gameObject.activeSelf);
			Assert.False(Entry(p, "eliminator").gameObject.activeSelf);
			var social = Entry(p, "social");
			Assert.True(social.ReedemPanel.activeSelf);
			// After Sort a claimable entry stands first at sibling index 0; once redeemed it moves
			// to the last slot, Length - 1.
			Assert.Equal(0, social.transform.GetSiblingIndex());
			Assert.Equal("Visit our page", social.desc.text);

			int coins = p.S.globals.coins.val;
			// Redeem adds the entry's reward to coins and marks reedemed_achievement at its index.
			p.Do("social Reedem");
			Assert.True(p.S.globals.reedemed_achievement[social.index]);
			Assert.Equal(coins + social.reward, p.S.globals.coins.val);
			Assert.True(social.ReedemedPanel.activeSelf);
			Assert.Equal(p.S.achievements.achievments.Length - 1, social.transform.GetSiblingIndex());
			// The entries left unredeemed keep games_10 above share.
			Assert.True(games.transform.GetSiblingIndex() < Entry(p, "share").transform.GetSiblingIndex());
		}
	}

	[Fact]
	public void NotificationCounterCountsWhatCanBeClaimed()
	{
		using (var p = new Play())
		{
			p.S.globals.social.val = 1;
			p.S.globals.share.val = 1;
			// Going to LevelUI and back to HomeUI refreshes the counter; social and share at 1
			// make two entries that can be claimed.
			p.Do("UIManager GoTo LevelUI", "UIManager GoTo HomeUI");
			Assert.Contains("counter: 2 new", p.Screen);
			// SetRead hides the counter, and the last assert shows it also marks the entries as
			// redeemed.
			p.Do("counter SetRead", "UIManager GoTo LevelUI", "UIManager GoTo HomeUI");
			Assert.DoesNotContain("counter:", p.Screen);
			Assert.True(p.S.globals.reedemed_achievement[Entry(p, "share").index]);
		}
	}

	[Fact]
	public void CoinLabelsCountUpAndPacksCostCoins()
	{
		using (var p = new Play())
		{
			UseCoins(p);
			p.S.globals.coins.val += 1000;
			// The coin label counts up over time, so two seconds pass before it is read;
			// totalcoins follows the gain.
			p.Do("wait 2");
			Assert.Contains("coins: 1000", p.Screen);
			Assert.Equal(1000, p.S.globals.totalcoins.val);

			p.S.ui.current_pack = 1;
			// At 1000 coins buying pack 1 fails and a PopUp tops the panel list; after 600 more
			// the purchase leaves 100, so the pack costs 1500.
			p.Do("AnimationManager BuyPack");
			Assert.False(p.S.globals.unlocked_packed[1]);
			Assert.Contains("PopUp", p.Screen.Split('\n')[0]);
			// No True dismisses the popup before the second attempt.
			p.Do("UnityAdsManager No True");
			p.S.globals.coins.val += 600;
			p.Do("AnimationManager BuyPack");
			Assert.True(p.S.globals.unlocked_packed[1]);
			Assert.Equal(100, p.S.globals.coins.val);
			// a spend counts against the total
			Assert.Equal(100, p.S.globals.totalcoins.val);
			p.Do("UIManager GoTo AchievementUI");
			Assert.Contains("coins: 100", p.Screen);
		}
	}

	[Fact]
	public void WinsAndArcadeLossesShowTheCoinsTheyGive()
	{
		using (var p = new Play())
		{
			UseCoins(p);
			// Plays the tutorial level to its win, which is expected to show no challenge coin
			// amount.
			p.Do("UIManager GoTo ModeUI", "tap", "TutoUI ClosePopup", "Game PlayNextStepTuto", "swipe 3 0 left");
			Assert.DoesNotContain("wonCoinsAmount_Challenge", p.Screen);
			p.StartLevel(7);
			// A single swipe clears this board on level 7, and that win does show a coin amount.
			p.SetBoard("P P   P ");
			p.Do("swipe 3 0 left");
			Assert.Contains("wonCoinsAmount_Challenge: +", p.Screen);

			p.S.globals.tutoArcade.val = true;
			p.Do("Game StartArcade");
			// The score is raised by 7 through the private _score field; coins is read before the
			// loss, and the coin label is expected to show that earlier value while the reward
			// equals the score.
			int coins = p.S.globals.coins.val, score = ((Arcade)p.S.game.mode).GetScore() + 7;
			typeof(Arcade).GetField("_score", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(p.S.game.mode, score);
			p.S.game.ArcadeLost();
			// One engine step lets the lost panel fill its labels.
			Engine.Step(0.1f);
			Assert.Contains("coins_Arcade: " + coins, p.Screen);
			Assert.Contains("wonCoinsAmount_Arcade: +" + score, p.Screen);
		}
	}

	[Fact]
	public void JackpotTakesCoinsAndAsksTheServerForThePot()
	{
		var listener = new HttpListener();
		// The port comes from the process id so test runs on one machine are less likely to
		// collide: process id 4321 gives 18321.
		int port = 18000 + Environment.ProcessId % 1000;
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		string pot = "2500";
		var server = new Thread(() =>
		{
			try
			{
				// Serves requests until listener.Stop makes GetContext throw, which ends the
				// thread through the empty catch.
				while (true)
				{
					var ctx = listener.GetContext();
					// Only the pot path is answered with the current pot text, and any other path
					// gets an empty body; disposing the writer closes the response.
					using (var w = new StreamWriter(ctx.Response.OutputStream))
						w.Write(ctx.Request.Url.AbsolutePath == "/cagnote/index.html" ? pot : "");
				}
			}
			catch (Exception) { }
		});
		server.Start();
		// WWW_HOST points the game's requests at the local listener.
		Environment.SetEnvironmentVariable("WWW_HOST", "127.0.0.1:" + port);
		try
		{
			using (var p = new Play())
			{
				p.S.globals.coins.val = 130;
				p.Do("UIManager GoTo JackpotUI");
				WaitFor(p, "PotAmount: <color=#FEB7B6>2500</color>/10000");
				p.Do("JackpotUI OpenPopUp");
				// With 130 coins the 10 and 25 entries read 13 and 32, that is 130 * 10 / 100 and
				// 130 * 25 / 100 with 32.5 rounded down.
				Assert.Contains("price 10: 13", p.Screen);
				Assert.Contains("price 25: 32", p.Screen);
				Assert.Contains("price 0: 10", p.Screen);
				// AddMoney 1 spends the 32-coin entry: 130 - 32 = 98 coins, a pot of 2500 + 32 =
				// 2532, and a tracker entry from the codes for 32.
				p.Do("JackpotUI AddMoney 1");
				Assert.Equal(98, p.S.globals.coins.val);
				Assert.Contains("PotAmount: <color=#FEB7B6>2532</color>/10000", p.Screen);
				Assert.Contains(AndroidPlugin.Analytics.Tracked.Last(), Codes(32));

				pot = "3000";
				WaitFor(p, "PotAmount: <color=#FEB7B6>3000</color>/10000");
				// Once the listener stops, the last known pot stays on screen through the failed
				// refreshes.
				listener.Stop();
				p.Do("wait 6");
				Assert.Contains("PotAmount: <color=#FEB7B6>3000</color>/10000", p.Screen);

				p.S.globals.coins.val = 11;
				// With 11 coins AddMoney 2 spends 10, leaving 1, and the add button is then
				// disabled.
				p.Do("JackpotUI OpenPopUp", "JackpotUI AddMoney 2");
				Assert.Equal(1, p.S.globals.coins.val);
				Assert.False(p.S.ui.JackpotUI.GetComponent<JackpotScript>().AddButton.interactable);
			}
		}
		finally
		{
			Environment.SetEnvironmentVariable("WWW_HOST", null);
			listener.Close();
		}
	}

	/// <summary>The four spellings of an index's code: its bytes xored and split in nibbles, then a checksum.</summary>
	static string[] Codes(int index)
	{
		// Holds expected strings only for 32 and 10; any index other than 32 gets the set used for
		// 10.
		return index == 32
			? new[] { "BackToHome/IAAEACAKdA", "BackToHome/x551535v25", "BackToHome/HPPLPNPFmP", "BackToHome/yqquqsq6Tq" }
			: new[] { "BackToHome/IAAEACKIlA", "BackToHome/x55153vxU5", "BackToHome/HPPLPNFHeP", "BackToHome/yqquqs6y7q" };
	}

	[Fact]
	public void FunTrackerSpellsTheIndexWithItsChecksum()
	{
		// Eight calls check that every spelling the tracker picks for 10 is one of the four.
		for (int i = 0; i < 8; i++)
		{
			FunTracker.Track(10);
			Assert.Contains(AndroidPlugin.Analytics.Tracked.Last(), Codes(10));
		}
		// A value that fills all four bytes gets its own four expected spellings.
		FunTracker.Track(0x12345678);
		Assert.Contains(AndroidPlugin.Analytics.Tracked.Last(), new[] { "BackToHome/KbGbEbIpEA", "BackToHome/v4z414xQ15", "BackToHome/FoJoLoHaLP", "BackToHome/6RwRuRy_uq" });
	}
}
