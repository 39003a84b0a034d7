// The engine's part of the start: builds in code the objects that the game's scene holds, with the
// inspector values that the scripts read. Object references that a field holds and that nothing
// else sets are plain new objects named after the field (see Wire).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

/// <summary>
/// Holds the built scene's objects: Program reads these fields to drive the input lines and print
/// the screen, and PackMaker's tutorial count sets how many tutorial steps are made.
/// </summary>
public class Scene
{
	public GameObject root, canvas;
	public Globals globals;
	public GameScript game;
	public Challenge challenge;
	public UIManager ui;
	public AnimationManager anim;
	public TutoScript tuto;
	public UnityAdsManager ads;
	public AchievementScroll achievements;
	public Ask4RateScript rate;

	/// <summary>
	/// Maps a component type to the one instance that Add put on the scene. Wire hands that
	/// instance to any null field of exactly that type, so a manager is shared rather than
	/// duplicated. A second Add of the same type replaces the entry.
	/// </summary>
	readonly Dictionary<Type, Component> singletons = new Dictionary<Type, Component>();

	/// <summary>A new scene; progress comes from PlayerPrefs, whose file the PLAYERPREFS_FILE setting names.</summary>
	public static Scene Build()
	{
		// The engine's and the plugins' static state is cleared first, so a second Build in the
		// same process starts from nothing left over by the first.
		Engine.Reset();
		PluginScript.Reset();
		CollectionEventManager.Reset();
		Cloud.Reset();
		Advertisement.Ready = true;
		Advertisement.Result = ShowResult.Finished;
		var s = new Scene();
		s.Make();
		return s;
	}

	/// <summary>
	/// Makes a named object with the given component types. SetParent with false keeps its local
	/// placement at the default instead of preserving a world position. An inactive object is
	/// switched off only after it has been parented.
	/// </summary>
	static GameObject Obj(string name, GameObject parent, bool active = true, params Type[] types)
	{
		var go = new GameObject(name, types);
		if (parent != null) go.transform.SetParent(parent.transform, false);
		if (!active) go.SetActive(false);
		return go;
	}

	/// <summary>
	/// Only components added through here are registered for Wire. Those added with AddComponent
	/// directly, such as LevelCount or the camera's LerpObject, are never handed to null fields.
	/// </summary>
	T Add<T>(GameObject go) where T : Component
	{
		var c = go.AddComponent<T>();
		singletons[typeof(T)] = c;
		return c;
	}

	void Make()
	{
		// The root starts inactive and is switched on only as the very last step, after every
		// object under it has been built, wired and placed.
		root = Obj("Scene", null, false);
		var gameRoot = Obj("GameRoot", root);
		var squareRoot = Obj("SquareRoot", gameRoot);
		Obj("FXHolder", root);
		var cam = Obj("Camera", root);
		// Camera.main finds the camera by this tag, and Program's swipe turns a block's position
		// into a screen point through it.
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		var camLerp = cam.AddComponent<LerpObject>();
		cam.transform.position = new Vector3(0, 280, 588.3f);
		canvas = Obj("Canvas", root, true, typeof(RectTransform), typeof(Canvas));
		Add<UI>(canvas);
		var adSprite = Obj("AdSprite", canvas);
		adSprite.AddComponent<AdsSprite>();
		adSprite.AddComponent<Image>();

		var managers = Obj("Managers", root);
		// Globals is registered here, before SetPreferences, which reads its fields.
		globals = Add<Globals>(managers);
		Add<AudioCollection>(managers);
		Add<SoundEventManager>(managers);
		Add<FXManager>(managers);
		Add<LevelManager>(managers);
		managers.AddComponent<LevelCount>();
		var gameObj = Obj("Game", root);
		game = Add<GameScript>(gameObj);
		challenge = Add<Challenge>(gameObj);
		Add<Arcade>(gameObj);
		var prefabs = Add<PrefabsManager>(gameObj);
		ui = Add<UIManager>(Obj("UIManager", canvas));
		anim = Add<AnimationManager>(Obj("AnimationManager", root));
		ads = Add<UnityAdsManager>(Obj("UnityAdsManager", canvas));
		rate = Add<Ask4RateScript>(Obj("Ask4Rate", canvas));
		achievements = Add<AchievementScroll>(Obj("AchievementScroll", canvas));

		SetPreferences();

		// the level pack gives maxLevel and maxPack
		int levels = 0;
		// Counts the pack's levels by asking for the next index until the reader returns null.
		// With PackMaker's 40 levels this gives 40 and 40 / 20 = 2 packs; 45 levels would still
		// give 2, because integer division drops a part-filled pack.
		while (LevelLoader.PackInfo.Get(levels, DebugConfig.PackFile) != null)
			levels++;
		globals.maxLevel = levels;
		globals.maxPack = levels / 20;

		// UI panels and the widgets that the screen shows inside them
		foreach (var f in typeof(UIManager).GetFields().Where(f => f.FieldType == typeof(GameObject) && f.Name != "currentUI"))
			f.SetValue(ui, Obj(f.Name, ui.gameObject, false));
		tuto = Add<TutoScript>(ui.TutoUI);
		tuto.PopUp = ui.TutoUI;
		tuto.hand = Obj("hand", canvas, false, typeof(RectTransform)).AddComponent<CursorScript>();
		// Reads the pack's tutorial levels, so the pack file must already hold them when the scene
		// is built.
		tuto.steps = TutorialSteps();
		ui.LevelUI.AddComponent<LevelSelectorSlide>();
		// Makes two coin labels, one on the home panel and one on the level panel.
		globals.CoinsLabel = new[] { ui.HomeUI, ui.LevelUI }.Select(g => Obj("coins", g, true, typeof(RectTransform)).AddComponent<Text>()).ToArray();
		Obj("counter", Obj("badge", ui.HomeUI, true, typeof(Image)), true, typeof(Text)).AddComponent<AchievNotificationCounter>();
		// The preference is named by its Globals field name, which is the same name SetPreferences
		// writes as that preference's key.
		Obj("coins", ui.AchievementUI, true, typeof(Text)).AddComponent<GetPreference>().preference.fieldName = "coins";
		var jackpot = Add<JackpotScript>(ui.JackpotUI);
		jackpot._max = 10000;
		// Makes three jackpot buttons with percentages 10, 25 and 0, each with its own price label
		// inside the jackpot panel.
		jackpot.Buttons = new[] { 10, 25, 0 }.Select(pc => new AddButton { percentage = pc, priceT = Obj("price " + pc, ui.JackpotUI, true, typeof(Text)).GetComponent<Text>() }).ToArray();
		// The home panel's progression label has GetProg set; the pause panel's label on the next
		// line keeps the default.
		Obj("progress", ui.HomeUI).AddComponent<Text>().gameObject.AddComponent<LevelProgression>().GetProg = true;
		Obj("level", ui.PauseUI).AddComponent<Text>().gameObject.AddComponent<LevelProgression>();
		// the back key: home asks to quit, the other menus go back
		ui.HomeUI.AddComponent<BackButton>().vnt.AddListener(() => ui.GoTo(ui.QuitUI));
		foreach (var menu in new[] { ui.QuitUI, ui.ModeUI, ui.LevelUI, ui.AchievementUI, ui.SettingsUI, ui.JackpotUI })
			menu.AddComponent<BackButton>().vnt.AddListener(ui.GoToPrevious);
		var levelGrid = Obj("Levels", ui.UnlockedPack);
		// Makes twenty buttons, one for each level of a pack, matching the 20 levels per pack
		// counted above.
		ui.levelButtons = Enumerable.Range(0, 20).Select(i => LevelButton(levelGrid)).ToArray();
		ui.movesLabel = new[] { Obj("moves", ui.ChallengeUIWithoutCoins).AddComponent<Text>() };
		var home = Add<HomeScript>(ui.HomeUI);
		// The connection button sits in the play-services panel, although its HomeScript is on the
		// home panel.
		home.ConnexionBTN = Obj("ConnexionBTN", ui.PlayServicesUI);
		Obj("label", home.ConnexionBTN).AddComponent<Text>();

		// the planets of the packs, the swamp of the arcade and the mysterious one of a locked pack
		anim.PlanetTransition_Duration = 1.5f;
		anim.mainCam = camLerp;
		anim.SquareRoot = squareRoot.transform;
		anim.left = new Vector3(-500, 0, 0);
		anim.right = new Vector3(500, 0, 0);
		anim.PlanetIn = AnimationCurve.Linear(0, 0, 1, 1);
		anim.PlanetOut = AnimationCurve.Linear(0, 0, 1, 1);
		anim.CloudSpeedU = AnimationCurve.Linear(0, 1, 1, 1);
		anim.CloudSpeedV = AnimationCurve.Linear(0, 1, 1, 1);
		string[] packs = { "res_forest", "res_desert", "res_mountain", "res_halloween" };
		// Makes four pack planets with indices 0 to 3, and only the first starts active. The swamp
		// and mysterious planets take indices 4 and 5, which only change their sky tint.
		anim.planets3D = packs.Select((p, i) => Planet(p, i, i == 0)).ToArray();
		anim.swampPlanet = Planet("res_swamp", 4, false);
		anim.mysteriousPlanet = Planet("res_mysterious", 5, false);
		anim.planets2D = Enumerable.Range(0, 2).Select(i => Obj("planet2D " + i, root, true, typeof(MeshRenderer), typeof(LerpObject)).GetComponent<LerpObject>()).ToArray();
		// Makes four 2D pools with no positions, each with a different red share; pool 2, for
		// example, gets (0.5, 0.5, 0.5).
		anim.pool2D = Enumerable.Range(0, 4).Select(i => new Planet2DPool { positions = new Planet2DTransform[0], _color = new Color(i / 4f, 0.5f, 0.5f) }).ToArray();

		// the blocks: a 1-high box and a 2-high rectangle, each with its two eyelids
		prefabs.boxPrefab = Block("Box");
		prefabs.rectanglePrefab = Block("Rectangle");
		// Six materials of each kind, one per colour id, matching the six colours the screen dump
		// prints through colorId % 6.
		prefabs.colorMaterials = Enumerable.Range(0, 6).Select(i => new Material("color " + i)).ToArray();
		prefabs.colorEyelidsMaterials = Enumerable.Range(0, 6).Select(i => new Material("eyelids " + i)).ToArray();
		prefabs.root = squareRoot.transform;
		var fx = (FXManager)singletons[typeof(FXManager)];
		// Each GameObject field of FXManager gets a particle effect named after the field. These
		// fields are set before the wiring pass, so they are no longer null there and Wire leaves
		// them alone.
		foreach (var f in typeof(FXManager).GetFields().Where(f => f.FieldType == typeof(GameObject)))
		{
			var effect = new GameObject(f.Name);
			Engine.MakeAsset(effect);
			effect.AddComponent<ParticleSystem>();
			f.SetValue(fx, effect);
		}

		challenge.MagicNumber = 1;
		ui.wonCoinsAmount_Challenge = Obj("wonCoinsAmount_Challenge", Obj("reward", ui.WinUI), true, typeof(RectTransform), typeof(Text), typeof(AnimCoins)).GetComponent<Text>();
		ui.wonCoinsAmount_Arcade = Obj("wonCoinsAmount_Arcade", ui.LostUI, true, typeof(RectTransform), typeof(Text), typeof(AnimCoins)).GetComponent<Text>();
		// the arcade's per-stage tables, from the first stage (under 12 blocks cleared) to the fifth
		var arcade = (Arcade)singletons[typeof(Arcade)];
		// Each of these tables has five entries, one per arcade stage.
		arcade.max_colors = new[] { 3, 4, 4, 5, 6 };
		arcade.spe = new float[] { 0, 5, 10, 15, 20 };
		arcade.lock_vert = new float[] { 34, 34, 34, 34, 34 };
		arcade.lock_horz = new float[] { 33, 33, 33, 33, 33 };
		arcade.full_lock = new float[] { 33, 33, 33, 33, 33 };
		arcade.AlertCurve = AnimationCurve.Linear(0, 0, 1, 1);
		arcade.MusicCurve = AnimationCurve.Linear(0, 1, 1, 0.3f);
		// The danger line starts inactive under the squares' root.
		arcade.line = Obj("line", squareRoot, false);
		arcade.line.AddComponent<ArcadeLine>();
		// Enumerating the entries builds them under the root; the loop below then moves each one
		// into the achievements panel.
		achievements.achievments = AchievementEntries().ToArray();
		foreach (var a in achievements.achievments)
			a.transform.SetParent(ui.AchievementUI.transform, false);
		// ASPan is assigned inside the call and starts inactive, with a text label as its child.
		Obj("label", achievements.ASPan = Obj("ASPan", achievements.gameObject, false)).AddComponent<Text>();

		// settings, home extras and the visual components
		var mute = Obj("mute", ui.SettingsUI, true, typeof(Toggle)).AddComponent<ToogleMusicPause>();
		// The toggle's new value is ignored; each change just calls the owner's toggle method. The
		// skip toggle below works the same way.
		mute.GetComponent<Toggle>().onValueChanged.AddListener(on => mute.OnToggle());
		home.tg_skip_anims = Obj("skip", ui.SettingsUI, true, typeof(Toggle)).GetComponent<Toggle>();
		home.tg_skip_anims.onValueChanged.AddListener(on => home.ToggleSkip());
		Obj("volume", ui.SettingsUI).AddComponent<SliderSound>();
		Obj("version", ui.HomeUI, true, typeof(RectTransform), typeof(Text)).AddComponent<VersionNumber>();
		Obj("rate", ui.HomeUI).AddComponent<KillMeIfNecessary>().onAmazon = true;
		var ab = managers.AddComponent<ABTesting>();
		ab.ngroups = 2;
		// Has one repartition entry per group, matching ngroups.
		ab.repartitions = new[] { 3, 1 };
		ab.version = Application.version;
		var events = Obj("EventSystem", root, true, typeof(UnityEngine.EventSystems.EventSystem), typeof(UnityEngine.EventSystems.TouchInputModule), typeof(TouchActivator));
		// The event system is set as current explicitly, so Program's UI events can mark the
		// selected object on it.
		UnityEngine.EventSystems.EventSystem.current = events.GetComponent<UnityEngine.EventSystems.EventSystem>();
		cam.AddComponent<CameraTriggers>();
		var whisp = anim.swampPlanet.gameObject.AddComponent<WhispScript>();
		whisp.light_animator = Obj("light", anim.swampPlanet.gameObject, true, typeof(Animator), typeof(Light)).GetComponent<Animator>();
		Obj("logo", ui.HomeUI, true, typeof(MeshFilter), typeof(MeshRenderer), typeof(EB_TextureSprite));
		Obj("pause", ui.PauseUI).AddComponent<testenable>();

		// The tree is copied to a list first, because Wire adds new objects under the owners while
		// the loop runs. Objects that Wire makes are wired inside Make itself; they are not in the
		// snapshot, so they are not wired twice.
		foreach (var go in Engine.Tree(root).ToList())
			foreach (var c in go.GetComponents<MonoBehaviour>())
				Wire(c);
		// Place moves labels that Wire has just created, so it must run after the wiring pass.
		Place();
		// These objects exist only once Wire has run. Components added from here on are not passed
		// through Wire, so their fields stay as AddComponent leaves them.
		anim.UFO.gameObject.AddComponent<UfoTriggers>();
		anim.SkyLight.gameObject.AddComponent<PerformanceChecker>();
		var clouds = anim.Clouds.gameObject.AddComponent<InfiniteRotate>();
		clouds.RotateY = clouds.clockwise = true;
		clouds.speed = 0.1f;
		anim.skip.AddComponent<CanvasGroup>();
		anim.skip.AddComponent<SkipScript>();
		ui.unityAdsBtn.AddComponent<AdvancedButton>();
		ui.unityAdsBtn.AddComponent<Image>();
		ui.unityAdsBtn.AddComponent<UnityAdDisable>();

		// what the scene starts with: the intro's animators off, the home planet's music silent
		anim.UFO.enabled = anim.UFOLight.enabled = anim.CamAnim.enabled = false;
		anim.UFO.gameObject.SetActive(false);
		challenge.sp.gameObject.SetActive(false);
		challenge.sp_ui.gameObject.SetActive(false);
		challenge.sp.gameObject.AddComponent<MeshFilter>();
		challenge.sp_ui.gameObject.AddComponent<MeshFilter>();
		anim.UFOLight.gameObject.SetActive(false);
		root.SetActive(true);
	}

	/// <summary>Preference keys are the field names; the defaults are those of a first launch.</summary>
	void SetPreferences()
	{
		// Each public Globals field whose type has a field named "key" gets its own field name
		// written there, so the coins preference gets the key "coins". Fields of other types are
		// skipped.
		foreach (var f in typeof(Globals).GetFields())
		{
			var v = f.GetValue(globals);
			var key = f.FieldType.GetField("key");
			if (key != null) key.SetValue(v, f.Name);
		}
		// These are the first-launch defaults; every other preference keeps its type's default.
		globals.firstSignIn.defaultValue = true;
		globals.showAsk4Rate.defaultValue = true;
		globals.volume_music.defaultValue = 1f;
		globals.volume_sfx.defaultValue = 1f;
	}

	/// <summary>The tutorial steps: one for each tutorial level of the pack, then the arcade's, which Arcade shows as step 6.</summary>
	TutoScript.TutoStep[] TutorialSteps()
	{
		var steps = new List<TutoScript.TutoStep>();
		for (int i = 0; i < PackMaker.TutorialLevels; i++)
		{
			var l = new Level(LevelLoader.PackInfo.Get(i, DebugConfig.PackFile));
			// Step i belongs to pack level i and shows text key res_tuto_(i+1), so level 0 uses
			// res_tuto_1. The player's move is the level's last solution move, and auto_move
			// starts empty.
			steps.Add(new TutoScript.TutoStep { lvl_id = i, img = new Sprite { name = "tuto " + i }, key = "res_tuto_" + (i + 1), auto_move = new List<Move>(), player_move = l.solution[l.solution.Count - 1] });
		}
		// The arcade step follows at index 6, with lvl_id -1 and a move from (-1, -1) to (-1, -1),
		// since no pack level belongs to it.
		steps.Add(new TutoScript.TutoStep { lvl_id = -1, img = new Sprite { name = "tuto arcade" }, key = "res_tuto_arcade", auto_move = new List<Move>(), player_move = new Move(new Cell.Coord(-1, -1), new Cell.Coord(-1, -1)) });
		return steps.ToArray();
	}

	LevelButton LevelButton(GameObject grid)
	{
		// Makes a level button with its animation and an icon child, under the grid.
		var go = Obj("button", grid);
		go.AddComponent<ButtonAnimation>();
		var b = go.AddComponent<LevelButton>();
		Obj("icon", go);
		return b;
	}

	PlanetPack Planet(string pack, int i, bool active)
	{
		// Substring(4) drops the first four characters of the resource name, so "res_forest" makes
		// an object named "forest".
		var go = Obj(pack.Substring(4), root, active);
		go.AddComponent<LerpObject>();
		var p = go.AddComponent<PlanetPack>();
		p.packName = pack;
		// The tint's red channel grows with the index: planet 3 gets 0.3 in both its day and night
		// colours.
		p.skyDayColor = new SkyColor { tint = new Color(0.1f * i, 0.5f, 0.9f), percent = 0f };
		p.skyNightColor = new SkyColor { tint = new Color(0.1f * i, 0.2f, 0.4f), percent = 1f };
		p.lightDayColor = Color.white;
		p.lightNightColor = new Color(0.5f, 0.5f, 0.7f);
		return p;
	}

	GameObject Block(string name)
	{
		var go = new GameObject(name);
		Engine.MakeAsset(go);
		var body = go.AddComponent<MeshRenderer>();
		go.AddComponent<MeshFilter>();
		var cell = go.AddComponent<Cell>();
		go.AddComponent<VisualCell>();
		var drop = go.AddComponent<SquareAnims>();
		go.AddComponent<SwitchSquareMesh>();
		cell.anim = go.AddComponent<Animator>();
		// Adds two eyelid renderers as children of the block.
		cell.eyelids = new[] { Obj("eyelid 0", go), Obj("eyelid 1", go) }.Select(e => e.AddComponent<MeshRenderer>()).ToArray();
		// The drop animation gets three renderers: the body first, then both eyelids.
		drop.m = new[] { body }.Concat(cell.eyelids).ToArray();
		return go;
	}

	/// <summary>One entry a line of the achievements' data file, titled by its strings.</summary>
	IEnumerable<AchievementScript> AchievementEntries()
	{
		// Blank lines and lines starting with "#" are skipped, so an entry's index counts only the
		// kept lines. The entry's name is the first space-separated word of its line.
		var lines = ((TextAsset)Resources.Load("achievements", typeof(TextAsset))).text.Split('\n').Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).ToList();
		for (int i = 0; i < lines.Count; i++)
		{
			string name = lines[i].Split(' ')[0];
			// Entries are made lazily as the sequence is enumerated; the ToArray in Make forces
			// them all.
			var a = Obj(name, root).AddComponent<AchievementScript>();
			a.index = i;
			a.achiev = name;
			a.TitleAchiev = "res_ach_" + name;
			a.DescAchiev = "res_ach_" + name + "_desc";
			// Every entry rewards 50.
			a.reward = 50;
			yield return a;
		}
	}

	/// <summary>
	/// Fills what the inspector would: a null reference to a manager points at the scene's one, any
	/// other null reference gets a plain new object named after the field, under the owner; empty
	/// arrays of the engine's objects get three, and each audio reference gets a clip of one second.
	/// </summary>
	void Wire(Component c)
	{
		// Walks the type chain from the component's own class up to MonoBehaviour, which is
		// excluded. DeclaredOnly lists each class's fields once, at their own level.
		for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// Covers only the fields the inspector would show: public ones, and private ones
				// marked SerializeField.
				if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
				var ft = f.FieldType;
				var v = f.GetValue(c);
				// An existing RefAudioClip keeps any clip it already has; only a null clip is
				// replaced by a one-second clip named after the field.
				if (ft == typeof(RefAudioClip)) ((RefAudioClip)v).clip = ((RefAudioClip)v).clip ?? new AudioClip(f.Name, 1f);
				else if (ft == typeof(RefAudioClip[]) && ((Array)v).Length == 0)
					f.SetValue(c, Enumerable.Range(0, 3).Select(i => new RefAudioClip { clip = new AudioClip(f.Name + " " + i, 1f) }).ToArray());
				else if (ft.IsArray && ((Array)v).Length == 0 && typeof(UnityEngine.Object).IsAssignableFrom(ft.GetElementType()) && ft.GetElementType().Namespace?.StartsWith("UnityEngine") == true)
				{
					var a = Array.CreateInstance(ft.GetElementType(), 3);
					for (int i = 0; i < 3; i++) a.SetValue(Make(ft.GetElementType(), f.Name + " " + i, c.gameObject), i);
					f.SetValue(c, a);
				}
				else if (typeof(UnityEngine.Object).IsAssignableFrom(ft) && (UnityEngine.Object)v == null)
					f.SetValue(c, singletons.TryGetValue(ft, out var s) ? s : Make(ft, f.Name, c.gameObject));
			}
	}

	UnityEngine.Object Make(Type t, string name, GameObject owner)
	{
		// A referenced GameObject starts inactive under its owner.
		if (t == typeof(GameObject)) return Obj(name, owner, false);
		// Sprite, Material and Mesh need no object: they are created directly and named.
		if (t == typeof(Sprite) || t == typeof(Material) || t == typeof(Mesh)) { var o = (UnityEngine.Object)Activator.CreateInstance(t); o.name = name; return o; }
		// Abstract types and other non-components return null, which leaves the field null.
		if (t.IsAbstract || !typeof(Component).IsAssignableFrom(t)) return null;
		// Graphics get an object with a RectTransform, as UI elements have.
		var go = typeof(Graphic).IsAssignableFrom(t) ? Obj(name, owner, true, typeof(RectTransform)) : Obj(name, owner);
		// A Transform field gets the new object's own transform rather than a second transform
		// component.
		var c = typeof(Transform).IsAssignableFrom(t) ? go.transform : go.AddComponent(t);
		// A new script is wired at once, so its own fields are filled before it is returned.
		if (c is MonoBehaviour m) Wire(m);
		return c;
	}

	/// <summary>Puts the labels that the game fills inside the panels that show them.</summary>
	void Place()
	{
		// Uses false, as Obj does, to keep local placement. Moving a label into a panel makes it
		// hide with that panel, and Program's screen lists only texts that are active and enabled.
		void In(Component c, GameObject panel) { c.transform.SetParent(panel.transform, false); }
		In(ui.toWinCoinsLabel, ui.ChallengeUIWithCoins);
		In(ui.scoreLabel, ui.ArcadeUI);
		In(ui.timerFill, ui.ArcadeUI);
		In(ui.lostScore, ui.LostUI);
		In(ui.LeftMovesText, ui.MovesPopUp);
		In(ui.ComboText, ui.ComboLabel);
		In(ui.coins_Challenge, ui.WinUI);
		In(ui.coins_Arcade, ui.LostUI);
		In(ui.level_pause.transform, ui.PauseUI);
		In(ui.LockedPack.transform, ui.LevelUI);
		In(ui.UnlockedPack.transform, ui.LevelUI);
		In(ui.leftArrow.transform, ui.LevelUI);
		In(ui.rightArrow.transform, ui.LevelUI);
		In(anim.chapter, ui.LevelUI);
		In(anim.packname, ui.LevelUI);
		In(tuto.txt, ui.TutoUI);
		In(tuto.img, ui.TutoUI);
		// All three solution states go into the solution panel.
		foreach (var g in new[] { ui.solAvailable, ui.solNonAvailable, ui.solAlreadyUnlocked })
			In(g.transform, ui.SolutionUI);
		In(ui.unityAdsBtn.transform, ui.solNonAvailable);
		In(ui.NOKunityAdsBtn.transform, ui.solNonAvailable);
		// This countdown label is new, made inside the panel that is shown when no solution is
		// available.
		Obj("timer", ui.solNonAvailable).AddComponent<Text>().gameObject.AddComponent<SolutionTimer>();
		In(ads.label, ads.PopUp);
		In(ads.Title, ads.PopUp);
		In(ads.NoButton, ads.PopUp);
		In(rate.AskText, rate.animPanel);
		rate.AskText.text = "Do you like %1s?";
	}
}
