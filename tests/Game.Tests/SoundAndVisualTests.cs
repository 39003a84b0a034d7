/*
 * Tests the music and sound effects, the settings toggles, the rate prompt, the home screen's
 * plugin calls, and small visual helpers. Most run inside a Play scene and advance time with
 * "wait" commands or Engine.Step and Engine.Run, so that coroutines and frame updates take effect
 * before the checks. Sounds are found through SoundEventManager.findcfg and checked by their
 * playing state and source volume.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SoundAndVisualTests
{
	[Fact]
	public void MenuAndPlanetMusicLoopAndFade()
	{
		using (var p = new Play())
		{
			// a pack shown only to silence music it never started is hidden again
			var other = p.S.anim.planets3D[1];
			Assert.False(other.gameObject.activeSelf);
			other.DisableMusic();
			Assert.False(other.gameObject.activeSelf);

			var menu = SoundEventManager.I.findcfg(p.S.ui.MenuMusic);
			p.Do("UIManager StartMusic");
			// Menu music loops at full volume until StopMusic.
			Assert.True(menu.isPlaying && menu.source.loop);
			Assert.Equal(1f, menu.source.volume);
			p.Do("UIManager StopMusic");
			Assert.False(menu.isPlaying);

			p.StartLevel(8);
			var planet = SoundEventManager.I.findcfg(p.S.anim.planets3D[0].music);
			Assert.True(planet.isPlaying);
			// After a second, the planet source volume must be its globalMulVolume times the 0.5
			// music setting.
			p.S.globals.volume_music.val = 0.5f;
			p.Do("wait 1");
			Assert.Equal(planet.globalMulVolume * 0.5f, planet.source.volume);
			p.Do("Game Pause True", "UIManager ReturnHome");
			Assert.False(planet.isPlaying);
			// music started again while its stop still waits keeps playing, and stops with its pack
			p.StartLevel(8);
			var pack = p.S.anim.planets3D[0];
			// The stop is left half done before EnableMusic restarts the music. After two seconds
			// the music must still play, and hiding the pack must stop it.
			pack.DisableMusic();
			Engine.Run(0.5f);
			p.S.anim.StartCoroutine(pack.EnableMusic());
			p.Do("wait 2");
			Assert.True(planet.isPlaying);
			pack.gameObject.SetActive(false);
			Assert.False(planet.isPlaying);

			// a sound played over itself, then gone when its clip ends
			SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_menu_click);
			SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_menu_click);
			Assert.Equal(2, SoundEventManager.I.GetComponents<AudioSource>().Count(s => s.isPlaying && s.clip == AudioCollection.I.sfx_menu_click.clip));
			p.Do("wait 2");
			Assert.Equal(0, SoundEventManager.I.GetComponents<AudioSource>().Count(s => s.isPlaying && s.clip == AudioCollection.I.sfx_menu_click.clip));
		}
	}

	[Fact]
	public void MuteSilencesBothAndRestores()
	{
		using (var p = new Play())
		{
			// Muting zeroes both volumes, and unmuting brings back 0.8 and 0.6.
			p.S.globals.volume_music.val = 0.8f;
			p.S.globals.volume_sfx.val = 0.6f;
			p.Do("UIManager GoTo SettingsUI");
			var mute = GameObject.Find("mute");
			mute.GetComponent<Toggle>().isOn = true;
			Assert.Equal(0f, p.S.globals.volume_music.val);
			Assert.Equal(0f, p.S.globals.volume_sfx.val);
			mute.GetComponent<Toggle>().isOn = false;
			Assert.Equal(0.8f, p.S.globals.volume_music.val);
			Assert.Equal(0.6f, p.S.globals.volume_sfx.val);

			// opened already muted, unmuting gives full volume
			p.S.globals.volume_music.val = 0f;
			p.S.globals.volume_sfx.val = 0f;
			p.Do("UIManager GoToPrevious", "UIManager GoTo SettingsUI");
			Assert.True(mute.GetComponent<Toggle>().isOn);
			mute.GetComponent<Toggle>().isOn = false;
			Assert.Equal(1f, p.S.globals.volume_music.val);
		}
	}

	[Fact]
	public void SkipSettingSkipsTheIntro()
	{
		using (var p = new Play())
		{
			p.Do("UIManager GoTo SettingsUI");
			// With the skip toggle on, HomeToGame loads level 8's board with no tap.
			GameObject.Find("skip").GetComponent<Toggle>().isOn = true;
			Assert.True(p.S.globals.skipAnims.val);
			p.S.globals.LevelNum = 8;
			p.Do("AnimationManager HomeToGame");
			Assert.Equal(LevelLoader.PackInfo.Get(8, DebugConfig.PackFile).b.Length, p.S.game.mode.cells.Count);
		}
	}

	[Fact]
	public void RatePromptFillsTheNameAndCanStopForGood()
	{
		using (var p = new Play())
		{
			p.Do("Ask4Rate Show");
			Assert.Contains("AskText: DO YOU LIKE BLOCKS?", p.Screen);
			// Yes asks the plugin to rate and hides the panel but keeps the prompt enabled. Only
			// the "never" toggle followed by Close turns it off.
			p.Do("Ask4Rate YesClicked");
			Assert.Contains("rate", PluginScript.Instance.Calls);
			Assert.False(p.S.rate.animPanel.activeSelf);
			Assert.True(p.S.globals.showAsk4Rate.val);
			p.Do("Ask4Rate Show");
			p.S.rate.never.isOn = true;
			p.Do("Ask4Rate Close");
			Assert.False(p.S.globals.showAsk4Rate.val);
		}
	}

	[Fact]
	public void HomeServicesCallThePluginAndCount()
	{
		using (var p = new Play())
		{
			// The first start shows the version, keeps the rate button active, tracks an A/B group
			// and signs in by itself.
			Assert.Contains("version: " + Application.version, p.Screen);
			Assert.True(GameObject.Find("rate").activeSelf);
			Assert.Contains(PluginScript.Instance.Tracked, t => t.StartsWith("ABTesting/group"));
			// the first start signs in by itself
			var home = p.S.ui.HomeUI.GetComponent<HomeScript>();
			Assert.Equal(home.sp_Connected, home.icn_gamecenter.sprite);

			// The A/B group is drawn once and kept across the restart. The second start shows the
			// disconnected icon until Connect.
			int group = PlayerPrefs.GetInt("abtesting_group");
			p.Restart();
			Assert.Equal(group, PlayerPrefs.GetInt("abtesting_group"));
			home = p.S.ui.HomeUI.GetComponent<HomeScript>();
			Assert.Equal(home.sp_Disconnected, home.icn_gamecenter.sprite);
			p.Do("UIManager ShowGameServices", "HomeUI UpdateGPGS");
			Assert.Contains("label: Sign in", p.Screen);
			Assert.False(home.AchievementBTN.activeSelf);
			p.Do("HomeUI Connect");
			Assert.Contains("label: Sign out", p.Screen);
			Assert.True(home.AchievementBTN.activeSelf);

			// Gives the logo sound a clip so that PlayBoing has something to play.
			AudioCollection.I.logo_sound.clip = new AudioClip("logo", 100f);
			p.Do("HomeUI Share", "HomeUI NewsLetter", "HomeUI MoreGames", "HomeUI OtherGames", "HomeUI Facebook", "HomeUI PrivacyPolicies", "HomeUI ShowLeaderboard", "HomeUI ShowAchievement", "HomeUI Rate", "HomeUI PlayBoing");
			Assert.Contains("share Blocks: I am playing Blocks! #puzzle #puzzle", PluginScript.Instance.Calls);
			Assert.EndsWith("&source=puzzle", Application.OpenedUrls[Application.OpenedUrls.Count - 2]);
			// The expected share, newsletter, more-games and social counters after the calls
			// above.
			Assert.Equal(new[] { 1, 1, 2, 1 }, new[] { p.S.globals.share.val, p.S.globals.newsletter.val, p.S.globals.moregames.val, p.S.globals.social.val });
			Assert.True(SoundEventManager.I.findcfg(AudioCollection.I.logo_sound).isPlaying);
			p.Do("HomeUI Quit");
			Assert.True(Engine.QuitRequested);

			// a removed home screen no longer hears sign-in; a drawn group 0 stays
			p.Do("HomeUI Connect");
			var icon = home.icn_gamecenter;
			UnityEngine.Object.Destroy(home);
			Engine.Step(0.1f);
			icon.sprite = null;
			PluginScript.Instance.GPGSLogin();
			Assert.Null(icon.sprite);
			// The component is added to an inactive object so that its groups are set before it
			// wakes. A stored group of 0 must then be kept.
			PlayerPrefs.SetInt("abtesting_group", 0);
			var go = new GameObject("ab");
			go.SetActive(false);
			var ab = go.AddComponent<ABTesting>();
			ab.ngroups = 2;
			ab.repartitions = new[] { 0, 1 };
			go.SetActive(true);
			Assert.Equal(0, ab.group);
		}
	}

	/// <summary>
	/// Applies alignment and flip, then steps one frame so the sprite rebuilds its mesh before the
	/// vertices are read.
	/// </summary>
	static Vector3[] Quad(EB_TextureSprite sprite, AlignHorizontalEnum h, AlignVerticalEnum v, FlipEnum flip)
	{
		sprite.AlignHorizontal = h;
		sprite.AlignVertical = v;
		sprite.Flip = flip;
		Engine.Step(0.1f);
		return sprite.GetComponent<MeshFilter>().mesh.vertices;
	}

	[Fact]
	public void TextureSpriteBuildsItsQuad()
	{
		using (var p = new Play())
		{
			var sprite = Object.FindObjectOfType<EB_TextureSprite>();
			// A 40×20 texture made pixel-perfect gives a 40×20 quad. Centred, that is ±20 by ±10;
			// the other alignments shift it to the edges shown.
			sprite.Material = new Material { mainTexture = new Texture2D(40, 20) };
			sprite.PixelPerfect();
			var mesh = sprite.GetComponent<MeshFilter>().mesh;
			Assert.Equal(new[] { new Vector3(-20, 10), new Vector3(20, 10), new Vector3(20, -10), new Vector3(-20, -10) }, Quad(sprite, AlignHorizontalEnum.AlignCenter, AlignVerticalEnum.AlignMiddle, FlipEnum.None));
			Assert.Equal(new[] { new Vector3(0, 0), new Vector3(40, 0), new Vector3(40, -20), new Vector3(0, -20) }, Quad(sprite, AlignHorizontalEnum.AlignLeft, AlignVerticalEnum.AlignBottom, FlipEnum.None));
			Assert.Equal(new[] { new Vector3(-40, 20), new Vector3(0, 20), new Vector3(0, 0), new Vector3(-40, 0) }, Quad(sprite, AlignHorizontalEnum.AlignRight, AlignVerticalEnum.AlignTop, FlipEnum.None));
			Assert.Equal(new[] { new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0) }.Select(v => (v.x, v.y)), mesh.uv.Select(v => (v.x, v.y)));
			// Flipping both ways swaps u and v; flipping only vertically swaps v.
			Quad(sprite, AlignHorizontalEnum.AlignRight, AlignVerticalEnum.AlignTop, FlipEnum.FlipHorizontal | FlipEnum.FlipVertical);
			Assert.Equal(new[] { (1f, 0f), (0f, 0f), (0f, 1f), (1f, 1f) }, mesh.uv.Select(v => (v.x, v.y)));
			Quad(sprite, AlignHorizontalEnum.AlignRight, AlignVerticalEnum.AlignTop, FlipEnum.FlipVertical);
			Assert.Equal(new[] { (0f, 0f), (1f, 0f), (1f, 1f), (0f, 1f) }, mesh.uv.Select(v => (v.x, v.y)));
			// Visible takes effect on the next step by deactivating or reactivating the object.
			sprite.Visible = false;
			Engine.Step(0.1f);
			Assert.False(sprite.gameObject.activeSelf);
			sprite.Visible = true;
			Engine.Step(0.1f);
			Assert.True(sprite.gameObject.activeSelf);
		}
	}

	[Fact]
	public void HslConvertsBothWays()
	{
		// Rows of hue in degrees, saturation, lightness and expected RGB. For (60, 0.5, 0.5), the
		// chroma is (1 − |2·0.5 − 1|)·0.5 = 0.5 and the base is 0.5 − 0.25 = 0.25. That gives red
		// and green 0.75 and blue 0.25.
		foreach (var (h, s, l, c) in new[] {
			(0, 1f, 0.5f, new Color(1, 0, 0)),
			(120, 1f, 0.5f, new Color(0, 1, 0)),
			(240, 1f, 0.25f, new Color(0, 0, 0.5f)),
			(60, 0.5f, 0.5f, new Color(0.75f, 0.75f, 0.25f)),
			(0, 0f, 0.5f, new Color(0.5f, 0.5f, 0.5f)),
			(300, 1f, 0.5f, new Color(1, 0, 1)) })
		{
			var rgb = new ColorHsl(h, s, l).getRGBColor();
			// Colours are compared by their text form, and the reverse conversion to 3 decimals.
			// Hue is checked only when saturation is above 0, since grey has no hue.
			Assert.Equal(c.ToString(), rgb.ToString());
			var hsl = new ColorHsl(c);
			Assert.Equal(s, hsl.s, 3);
			Assert.Equal(l, hsl.l, 3);
			if (s > 0) Assert.Equal(h, hsl.h);
		}
		// A hue of 360 must give the same red as 0.
		Assert.Equal(new Color(1, 0, 0).ToString(), new ColorHsl(360, 1f, 0.5f).getRGBColor().ToString());
	}

	[Fact]
	public void AnimationEventsAndSmallComponentsDoTheirWork()
	{
		using (var p = new Play())
		{
			// the intro's animation events start the level
			p.S.globals.LevelNum = 8;
			// The UFO event builds the board with no tap. The camera event hides the fade, and the
			// UFO is hidden after its disable and a four-second wait.
			p.Do("AnimationManager HomeToGame", "UFO TriggerSquares");
			Assert.Equal(LevelLoader.PackInfo.Get(8, DebugConfig.PackFile).b.Length, p.S.game.mode.cells.Count);
			p.Do("Camera TriggerFade");
			Assert.False(p.S.root.GetComponentsInChildren<CameraTriggers>()[0].BGFade.activeSelf);
			p.Do("UFO Disable", "wait 4");
			Assert.False(p.S.anim.UFO.gameObject.activeSelf);

			// the deformee marker eases to its target; the blocks switch their mesh
			var sp = p.S.challenge.sp;
			sp.gameObject.SetActive(true);
			sp.target = new Vector3(0, 0, 0);
			Engine.Run(3);
			Assert.True(sp.transform.position.magnitude < 1f);
			Assert.Equal(8, sp.GetComponent<MeshFilter>().mesh.vertices.Length);
			var block = p.S.game.mode.cells[0];
			// SwitchMesh puts mesh_2 on the block.
			p.Do("Game SwitchMesh");
			Assert.Equal(block.GetComponent<SwitchSquareMesh>().mesh_2, block.GetComponent<MeshFilter>().mesh);

			Assert.False(Object.FindObjectOfType<UnityEngine.EventSystems.TouchInputModule>().enabled);
		}
	}
}
