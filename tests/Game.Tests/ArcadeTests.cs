/*
 * Checks the arcade mode: its first-game tutorial and starting board, rising rows and their
 * speed-up, combo scoring, mouse swipes, the stack alert and the game-over path with its single
 * rescue video. Start marks the tutorial as seen, starts the mode through p.Do and pushes the
 * private row timer far out, so no row rises unless a test asks for one. NextRowIn and Field reach
 * private Arcade fields. Tests lay out boards with SetBoard and advance time with Engine.Step or
 * wait commands.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ArcadeTests
{
	/// <summary>Starts an arcade game whose next row rises only after the given time.</summary>
	static Arcade Start(Play p, float nextRow = 1000f)
	{
		p.S.globals.tutoArcade.val = true;
		p.Do("Game StartArcade");
		var mode = (Arcade)p.S.game.mode;
		// The default of 1000 seconds keeps new rows from rising during a test.
		NextRowIn(mode, nextRow);
		return mode;
	}

	static void NextRowIn(Arcade mode, float seconds)
	{
		typeof(Arcade).GetField("_timer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mode, seconds);
	}

	static T Field<T>(Arcade a, string name)
	{
		return (T)typeof(Arcade).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(a);
	}

	[Fact]
	public void FirstArcadeGameShowsItsTutorialAndFourRows()
	{
		using (var p = new Play())
		{
			// tutoArcade is not set here, so the first game opens TutoUI and is expected to set
			// the flag itself.
			p.Do("Game StartArcade");
			Assert.Equal("panels: TutoUI", p.Screen.Split('\n')[0]);
			Assert.Equal("tuto arcade", p.S.tuto.img.sprite.name);
			Assert.True(p.S.globals.tutoArcade.val);
			var mode = (Arcade)p.S.game.mode;
			Assert.True(p.S.anim.swampPlanet.gameObject.activeSelf);
			// The board is 7 by 8, the starting rows sit at y 0 to 3, and the first row rises
			// after 10 seconds.
			Assert.Equal(7, mode.sx);
			Assert.Equal(8, mode.sy);
			Assert.True(mode.cells.Max(c => c.y) <= 3);
			Assert.Equal(10f, Field<float>(mode, "_timer"));
			var stress = SoundEventManager.I.findcfg(AudioCollection.I.music_stress);
			Assert.True(stress.isPlaying);
			// Stress music starts with the game but at zero volume until the alert raises it.
			Assert.Equal(0f, stress.globalMulVolume);
			Assert.Contains("arcade/start/", PluginScript.Instance.Tracked);
		}
	}

	[Fact]
	public void RowsRiseFasterEveryThirdRow()
	{
		using (var p = new Play())
		{
			var mode = Start(p, 10f);
			p.SetBoard();
			var rows = new System.Collections.Generic.List<float>();
			float last = Time.time;
			while (rows.Count < 10)
			{
				Engine.Step(0.1f);
				// A row has risen once cells appear on the emptied board; the interval is timed
				// and the board cleared again so each rise is measured alone.
				if (mode.cells.Count > 0)
				{
					rows.Add(Mathf.RoundToInt(Time.time - last));
					last = Time.time;
					mode.ClearLevel();
				}
			}
			// The first interval is forced to 10 because it is measured from before the first
			// step; the rest shrink by one second every three rows, and _max reads 7 after ten
			// rows.
			Assert.Equal(new float[] { 10, 10, 10, 9, 9, 9, 8, 8, 8, 7 }, rows.Skip(0).Select((r, i) => i == 0 ? 10 : r).ToArray());
			Assert.Equal(7f, Field<float>(mode, "_max"));
		}
	}

	[Fact]
	public void CombosScoreByTheirSize()
	{
		using (var p = new Play())
		{
			var mode = Start(p);
			// Each board is one block longer than the last; the swipe scores 75, 200, 300 and 400,
			// and the three larger combos also set ComboText.
			foreach (var (board, swipe, score, label) in new[] {
				(new[] { "P C P P ", "C B C B " }, "swipe 1 1 left", 75, ""),
				(new[] { "P C P P P ", "C B C B C " }, "swipe 1 1 left", 200, "Good!"),
				(new[] { "P C P P P P ", "C B C B C B " }, "swipe 1 1 left", 300, "Great!"),
				(new[] { "P C P P P P P ", "C B C B C B C " }, "swipe 1 1 left", 400, "Excellent!") })
			{
				p.SetBoard(board);
				int before = mode.GetScore();
				// Mouse position is reset so a value left by the previous case does not change the
				// swipe.
				Input.mousePosition = Vector3.zero;
				p.Do(swipe);
				Assert.Equal(score, mode.GetScore() - before);
				if (label != "")
					Assert.Equal(label, p.S.ui.ComboText.text);
			}
		}
	}

	[Fact]
	public void QuickSwipeMovesAndAnEmptiedBoardCounts()
	{
		using (var p = new Play())
		{
			var mode = Start(p);
			p.SetBoard("P C P P ");
			var visual = mode[1, 0].GetComponent<VisualCell>();
			// Pressing and releasing 40 pixels further left within 0.1 s counts as a left swipe.
			Input.mousePosition = new Vector3(100, 100);
			Engine.Send(visual, "OnMouseDown");
			Engine.Step(0.1f);
			Input.mousePosition = new Vector3(60, 102);
			Engine.Send(visual, "OnMouseUp");
			Engine.Run(3);
			Assert.Equal("C", p.Board());
			// a drag that has already moved the block is no swipe when released
			p.SetBoard("P       C ");
			visual = mode[0, 0].GetComponent<VisualCell>();
			Input.mousePosition = new Vector3(100, 100);
			Engine.Send(visual, "OnMouseDown");
			// Dragging 80 pixels right moves the block during the drag, so the later release adds
			// no swipe.
			Input.mousePosition = new Vector3(180, 100);
			Engine.Send(visual, "OnMouseDrag");
			Engine.Run(0.5f);
			Engine.Send(visual, "OnMouseUp");
			Engine.Run(3);
			Assert.Equal(".P..C", p.Board());
			p.SetBoard("P P C P C C ");
			// A move that empties the board raises eliminator and arcade_line_count.
			p.Do("swipe 2 0 right");
			Assert.Equal("", p.Board());
			Assert.True(p.S.globals.eliminator.val >= 1);
			Assert.True(p.S.globals.arcade_line_count.val >= 1);
		}
	}

	[Fact]
	public void AlertFollowsTheStackAboveRowFour()
	{
		using (var p = new Play())
		{
			var mode = Start(p, 9f);
			// After the swipe the stack stands above row four, which turns on the mode's alert,
			// the ArcadeLine alert and the stress music.
			p.SetBoard("F ", "B ", "R ", "F ", "B ", "C P C P ");
			p.Do("swipe 2 0 left");
			Assert.True(mode.alert);
			Assert.True(Object.FindObjectOfType<ArcadeLine>().alert);
			Assert.True(SoundEventManager.I.findcfg(AudioCollection.I.music_stress).globalMulVolume > 0f);
			// Pausing drops the alert and unpausing brings it back.
			p.Do("Game Pause True");
			Assert.False(mode.alert);
			p.Do("Game Pause False");
			Assert.True(mode.alert);

			// A long timer keeps rows from rising while the stack is lowered.
			NextRowIn(mode, 1000f);
			p.SetBoard("F ", "B ", "P ", "C P ");
			p.Do("swipe 1 0 up");
			Assert.False(mode.alert);
			Assert.False(Object.FindObjectOfType<ArcadeLine>().alert);
			Assert.Equal(0f, SoundEventManager.I.findcfg(AudioCollection.I.music_stress).globalMulVolume);
		}
	}

	[Fact]
	public void ABlockInRowSevenEndsTheGameAfterOneVideo()
	{
		using (var p = new Play())
		{
			var mode = Start(p);
			// The seven-row stack is expected to reach row seven when the next row rises half a
			// second later, which first offers a video.
			p.SetBoard("B ", "F ", "B ", "R ", "F ", "B ", "R ");
			NextRowIn(mode, 0.5f);
			p.Do("wait 1");
			Assert.Contains("label: WATCH A VIDEO TO REMOVE THE LAST 4 ROWS?", p.Screen);
			// Watching removes the top rows, leaving every cell below row four.
			p.Do("UnityAdsManager Yes");
			Assert.True(mode.cells.All(c => c.y < 4));

			p.SetBoard("P C P P ");
			p.Do("swipe 1 0 left");
			// The second time the stack reaches row seven no video is offered: the game ends and
			// the score is saved as the new best.
			p.SetBoard("B ", "F ", "B ", "R ", "F ", "B ", "R ");
			NextRowIn(mode, 0.5f);
			p.Do("wait 1");
			Assert.StartsWith("panels: LostUI, ArcadeLost", p.Screen);
			Assert.Contains("lostScore: Score: " + mode.GetScore() + " / New record!", p.Screen);
			Assert.Equal(mode.GetScore(), p.S.globals.arcade_BestScore.val);
			Assert.Contains(PluginScript.Instance.Tracked, t => t.StartsWith("arcade/gameover/"));

			// Returning home resets the current pack to 0, shows the first planet and plays the
			// menu music.
			p.Do("UIManager ReturnHome");
			Assert.Equal("panels: HomeUI", p.Screen.Split('\n')[0]);
			Assert.Equal(0, p.S.ui.current_pack);
			Assert.True(p.S.anim.planets3D[0].gameObject.activeSelf);
			Assert.True(SoundEventManager.I.findcfg(p.S.ui.MenuMusic).isPlaying);
		}
	}
}
