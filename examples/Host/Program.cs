// The start: builds the scene, runs the engine loop and takes the player's input as lines on
// standard input, printing after each line what the screen would show.
//   <object> <method> [argument]   a UI event, as a button's persistent call names it
//   swipe <x> <y> <left|right|up|down>   drags the block at that grid position
//   tap [x y]   the mouse button pressed at a screen point
//   key <R|Space|Escape>   a key pressed
//   wait <seconds>   lets the game run
//   ads ready|notready|Finished|Skipped|Failed   the ad stand-in's readiness or the result it reports
// "--make-pack FILE" writes a new level pack instead (see README).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public static class Program
{
	/// <summary>Game time run after each line, so that its invokes, moves and combos settle.</summary>
	public const float Settle = 3f;

	public static int Main(string[] args)
	{
		if (args.Length == 2 && args[0] == "--make-pack")
		{
			PackMaker.Make(args[1]);
			return 0;
		}
		var scene = Scene.Build();
		Engine.Run(Settle);
		Console.WriteLine(Screen(scene));
		string line;
		while ((line = Console.ReadLine()) != null && !Engine.QuitRequested)
		{
			if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			string error = Execute(scene, line);
			if (error != null) Console.WriteLine(error);
			else Console.WriteLine(Screen(scene));
		}
		return 0;
	}

	/// <summary>Plays one line of input; returns what was wrong with it, or null.</summary>
	public static string Execute(Scene scene, string line)
	{
		var w = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		float f;
		switch (w[0])
		{
			case "wait":
				Engine.Run(w.Length > 1 && float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 1f);
				return null;
			case "tap":
				var p = w.Length > 2 ? new Vector3(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture)) : Vector3.zero;
				Input.PressMouse(p);
				Engine.Run(Settle);
				return null;
			case "key":
				KeyCode k;
				if (w.Length < 2 || !Enum.TryParse(w[1], out k)) return "unknown key: " + line;
				Input.PressKey(k);
				Engine.Run(Settle);
				return null;
			case "ads":
				ShowResult r;
				if (w.Length > 1 && (w[1] == "ready" || w[1] == "notready")) Advertisement.Ready = w[1] == "ready";
				else if (w.Length > 1 && Enum.TryParse(w[1], out r)) Advertisement.Result = r;
				else return "unknown ads setting: " + line;
				return null;
			case "swipe":
				return Swipe(scene, line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
		}
		return UIEvent(scene, line);
	}

	static string Swipe(Scene scene, string[] parts)
	{
		int x, y;
		if (parts.Length != 4 || !int.TryParse(parts[1], out x) || !int.TryParse(parts[2], out y)) return "usage: swipe <x> <y> <left|right|up|down>";
		var cell = scene.game.mode == null ? null : scene.game.mode[x, y];
		if (cell == null) return "no block at " + x + " " + y;
		var d = parts[3] == "right" ? new Vector3(1, 0) : parts[3] == "left" ? new Vector3(-1, 0) : parts[3] == "up" ? new Vector3(0, 1) : parts[3] == "down" ? new Vector3(0, -1) : Vector3.zero;
		if (d == Vector3.zero) return "unknown direction: " + parts[3];
		var visual = cell.GetComponent<VisualCell>();
		var start = Camera.main.WorldToScreenPoint(cell.transform.position);
		Input.mousePosition = start;
		Engine.Send(visual, "OnMouseDown");
		for (int i = 1; i <= 4; i++)
		{
			Engine.Step(1f / 30f);
			Input.mousePosition = start + d * (20f * i);
			Engine.Send(visual, "OnMouseDrag");
		}
		Engine.Send(visual, "OnMouseUp");
		// a long chain of combos takes more than the usual settle time
		Engine.Run(Settle);
		for (int i = 0; i < 20 && scene.game.mode.locked; i++)
			Engine.Run(0.5f);
		return null;
	}

	/// <summary>Calls a public method of a component on the named object, as a button's click would.</summary>
	static string UIEvent(Scene scene, string line)
	{
		var w = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		var go = FindAny(scene, w[0]);
		if (go == null) return "unknown object: " + w[0];
		if (w.Length < 2) return "no method given for " + w[0];
		foreach (var c in go.GetComponents<Component>())
			foreach (var m in c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == w[1]))
			{
				var ps = m.GetParameters();
				if (ps.Length != (w.Length > 2 ? 1 : 0)) continue;
				object[] a = null;
				if (ps.Length == 1)
				{
					var t = ps[0].ParameterType;
					if (t == typeof(GameObject)) a = new object[] { FindAny(scene, w[2]) };
					else if (t == typeof(string)) a = new object[] { w[2] };
					else try { a = new object[] { Convert.ChangeType(w[2], t, CultureInfo.InvariantCulture) }; } catch (Exception) { continue; }
					if (a[0] == null) return "unknown object: " + w[2];
				}
				UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject = go;
				try { m.Invoke(c, a); }
				catch (TargetInvocationException e) { Engine.Errors.Add(e.InnerException); Console.Error.WriteLine("Exception: " + e.InnerException); }
				Engine.Run(Settle);
				return null;
			}
		return "unknown method: " + w[0] + " " + w[1];
	}

	/// <summary>The scene's object of that name, an active one first.</summary>
	public static GameObject FindAny(Scene scene, string name)
	{
		return GameObject.Find(name) ?? Engine.Tree(scene.root).FirstOrDefault(g => g.name == name);
	}

	/// <summary>What the screen shows: the active panels, the texts they show, and the board.</summary>
	public static string Screen(Scene scene)
	{
		var sb = new StringBuilder();
		var panels = typeof(UIManager).GetFields().Where(f => f.FieldType == typeof(GameObject) && f.Name != "currentUI").Select(f => (GameObject)f.GetValue(scene.ui))
			.Concat(new[] { scene.ads.PopUp, scene.rate.animPanel, scene.achievements.ASPan, scene.tuto.hand.gameObject, scene.challenge.sp.gameObject, scene.challenge.sp_ui.gameObject })
			.Where(g => g.activeInHierarchy).Select(g => g.name);
		sb.AppendLine("panels: " + string.Join(", ", panels));
		if (scene.tuto.hand.gameObject.activeInHierarchy)
		{
			Cell.Coord from = scene.tuto.GetPlayerMove(-1), to = scene.tuto.GetPlayerEnd(-1);
			sb.AppendLine("hand: " + from.x + " " + from.y + " -> " + to.x + " " + to.y);
		}
		foreach (var t in Engine.Tree(scene.canvas).Select(g => g.GetComponent<Text>()).Where(t => t != null && t.isActiveAndEnabled && t.text.Length > 0))
			sb.AppendLine("  " + t.name + ": " + t.text.Replace("\n", " / "));
		var mode = scene.game.mode;
		if (mode != null && mode.cells.Count > 0)
		{
			sb.AppendLine("board (" + mode.sx + "x" + mode.sy + ")" + (mode is Challenge ch ? ", moves " + ch.moves : ""));
			for (int y = mode.sy - 1; y >= 0; y--)
			{
				sb.Append("  " + y + " ");
				for (int x = 0; x < mode.sx; x++)
				{
					var c = mode[x, y];
					sb.Append(c == null ? " . " : " " + "PCBRFY"[c.colorId % 6] + (c.locked ? "#" : c.only_horizontal ? "-" : c.only_vertical ? "|" : c.h == 2 ? "2" : " "));
				}
				sb.AppendLine();
			}
			sb.AppendLine("    " + string.Concat(Enumerable.Range(0, mode.sx).Select(x => " " + x + " ")));
		}
		return sb.ToString().TrimEnd();
	}
}
