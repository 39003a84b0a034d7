// Stand-in for the Unity engine's player loop: the scene's objects, the messages sent to scripts
// (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), Invoke, coroutines, delayed
// destroys and Instantiate's copy of a tree. Engine itself is stand-in-only API for the driver.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<KeyValuePair<float, Object>> destroys = new List<KeyValuePair<float, Object>>();
		static readonly HashSet<Component> awoken = new HashSet<Component>();
		static readonly HashSet<Component> started = new HashSet<Component>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		/// <summary>Exceptions thrown by scripts during the loop; the loop logs them and goes on, as the engine does.</summary>
		public static readonly List<Exception> Errors = new List<Exception>();
		public static bool QuitRequested;

		/// <summary>Removes every object and resets time, input and errors, for a new scene.</summary>
		public static void Reset()
		{
			foreach (var g in objects)
			{
				g.destroyed = true;
				foreach (var c in g.components) c.destroyed = true;
			}
			objects.Clear(); destroys.Clear(); awoken.Clear(); started.Clear(); Errors.Clear();
			Time.Reset();
			Input.Reset();
			QuitRequested = false;
		}

		internal static void Register(GameObject go) { objects.Add(go); }
		internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(g => !g.destroyed && !g.asset).ToList(); }

		/// <summary>Marks a built tree as an asset (a prefab): kept out of the scene, copied by Instantiate.</summary>
		public static void MakeAsset(GameObject go)
		{
			foreach (var g in Tree(go)) { Deactivated(g, false); g.asset = true; }
		}

		/// <summary>The object and all below it, depth first.</summary>
		public static IEnumerable<GameObject> Tree(GameObject root)
		{
			yield return root;
			foreach (var c in root.transform.children.ToList())
				foreach (var g in Tree(c.gameObject)) yield return g;
		}

		internal static void Activated(GameObject root)
		{
			foreach (var go in Tree(root).ToList())
			{
				if (!go.activeInHierarchy) continue;
				foreach (var c in go.components.ToList()) Awaken(c);
			}
		}

		internal static void Awaken(Component c)
		{
			if (c.destroyed || !c.gameObject.activeInHierarchy) return;
			if (awoken.Add(c)) Call(c, "Awake", null);
			if (c is Behaviour b && b.enabled && !c.destroyed) Call(c, "OnEnable", null);
		}

		internal static void Enabled(Behaviour b)
		{
			if (!awoken.Contains(b)) Awaken(b);
			else Call(b, "OnEnable", null);
		}

		internal static void Deactivated(GameObject root, bool notify = true)
		{
			foreach (var go in Tree(root).ToList())
				foreach (var c in go.components.ToList())
				{
					if (notify && c is Behaviour b && b.enabled && awoken.Contains(c)) Call(c, "OnDisable", null);
					if (c is MonoBehaviour m) m.StopAllCoroutines();
				}
		}

		/// <summary>Calls a message method by name, whatever its access; false when the object has none.</summary>
		internal static bool Call(object target, string method, object arg)
		{
			var m = Find(target.GetType(), method, arg);
			if (m == null) return false;
			try
			{
				m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException);
			}
			return true;
		}

		static MethodInfo Find(Type t, string method, object arg)
		{
			string key = t.FullName + ":" + method + ":" + (arg == null ? "" : arg.GetType().Name);
			if (methods.TryGetValue(key, out var found)) return found;
			for (var tt = t; tt != null && found == null; tt = tt.BaseType)
			{
				var all = tt.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(x => x.Name == method).ToList();
				found = all.FirstOrDefault(x => x.GetParameters().Length == 1 && arg != null && x.GetParameters()[0].ParameterType.IsInstanceOfType(arg))
					?? all.FirstOrDefault(x => x.GetParameters().Length == 0 || x.GetParameters().All(p => p.HasDefaultValue) && arg == null);
			}
			methods[key] = found;
			return found;
		}

		/// <summary>Sends a message (a method name, as an animation event or a button's persistent call names it) to one object.</summary>
		public static bool Send(object target, string method, object arg = null) { return Call(target, method, arg); }

		static void Report(Exception e)
		{
			Errors.Add(e);
			// An exception from a script goes to the console's error stream and to Errors here,
			// not to Unity's own log as in the engine.
			Console.Error.WriteLine("Exception: " + e);
		}

		internal static void ScheduleDestroy(Object o, float delay)
		{
			destroys.Add(new KeyValuePair<float, Object>(Time.time + delay, o));
		}

		/// <summary>Runs one frame of dt seconds: Start, Update, due Invoke calls, coroutines, LateUpdate, then destroys.</summary>
		public static void Step(float dt)
		{
			Time.Advance(dt);
			// A frame here runs no FixedUpdate and no physics step, unlike Unity's player loop,
			// which calls FixedUpdate at a fixed rate ahead of Update.
			foreach (var b in Behaviours())
				if (b.isActiveAndEnabled && started.Add(b)) Call(b, "Start", null);
			foreach (var b in Behaviours())
				if (b.isActiveAndEnabled && started.Contains(b)) Call(b, "Update", null);
			foreach (var b in Behaviours().OfType<MonoBehaviour>())
				foreach (var inv in b.invokes.Where(i => i.Key <= Time.time + 1e-4f).ToList())
				{
					if (b.destroyed) break;
					b.invokes.Remove(inv);
					if (!Call(b, inv.Value, null)) Debug.Log("Trying to Invoke method: " + b.GetType().Name + "." + inv.Value + " couldn't be called.");
				}
			foreach (var b in Behaviours().OfType<MonoBehaviour>())
				foreach (var co in b.coroutines.ToList())
					if (!co.done && Due(co)) Advance(co);
			foreach (var b in Behaviours())
				if (b.isActiveAndEnabled && started.Contains(b)) Call(b, "LateUpdate", null);
			foreach (var d in destroys.Where(d => d.Key <= Time.time).ToList())
			{
				destroys.Remove(d);
				DestroyNow(d.Value);
			}
			Input.EndFrame();
		}

		/// <summary>Runs frames of dt seconds until the given game time has passed.</summary>
		public static void Run(float seconds, float dt = 1f / 30f)
		{
			float end = Time.time + seconds - dt / 2f;
			do Step(dt); while (Time.time < end && !QuitRequested);
		}

		static List<Behaviour> Behaviours()
		{
			var res = new List<Behaviour>();
			foreach (var go in objects.ToList())
				if (!go.destroyed && go.activeInHierarchy)
					foreach (var c in go.components.ToList())
						if (c is Behaviour b && !b.destroyed) res.Add(b);
			return res;
		}

		static bool Due(Coroutine co)
		{
			if (Time.frameCount <= co.startFrame) return false;
			switch (co.waiting)
			{
				case WaitForSeconds _: return Time.time + 1e-4f >= co.resumeAt;
				case Coroutine c: return c.done;
				case WWW w: return w.isDone;
				// Any other yield value, WaitForEndOfFrame included, resumes on the next frame's
				// coroutine pass in this stub, while Unity resumes WaitForEndOfFrame at the end of
				// the same frame, after rendering.
				default: return true;
			}
		}

		internal static void Advance(Coroutine co)
		{
			if (co.done) return;
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Report(e); more = false; }
			if (co.done) return;
			if (!more)
			{
				co.done = true;
				co.owner.coroutines.Remove(co);
				return;
			}
			object y = co.routine.Current;
			co.startFrame = Time.frameCount;
			if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
			if (y is IEnumerator e2) y = co.owner.StartCoroutine(e2);
			co.waiting = y;
		}

		static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject go)
			{
				var tree = Tree(go).ToList();
				if (go.activeInHierarchy) Deactivated(go);
				foreach (var g in tree)
				{
					foreach (var c in g.components.ToList())
					{
						if (awoken.Contains(c)) Call(c, "OnDestroy", null);
						c.destroyed = true;
					}
					g.destroyed = true;
					objects.Remove(g);
				}
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			}
			else if (o is Component c)
			{
				if (c is Behaviour b && b.enabled && c.gameObject.activeInHierarchy) Call(c, "OnDisable", null);
				if (c is MonoBehaviour m) m.StopAllCoroutines();
				if (awoken.Contains(c)) Call(c, "OnDestroy", null);
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			}
			else o.destroyed = true;
		}

		/// <summary>Instantiate: copies the tree and its components; references inside the tree point to the copies.</summary>
		internal static GameObject Clone(GameObject original)
		{
			var map = new Dictionary<Object, Object>();
			var copy = CloneTree(original, map);
			copy.name = original.name + "(Clone)";
			foreach (var kv in map)
				if (kv.Value is Component c && !(c is Transform)) Remap(c, map);
			if (copy.activeInHierarchy) Activated(copy);
			return copy;
		}

		static GameObject CloneTree(GameObject g, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(g.name, g.transform.GetType());
			copy.tag = g.tag;
			copy.layer = g.layer;
			if (!g.activeSelf) copy.SetActive(false);
			copy.transform.localPosition = g.transform.localPosition;
			copy.transform.rotation = g.transform.rotation;
			copy.transform.localScale = g.transform.localScale;
			map[g] = copy;
			map[g.transform] = copy.transform;
			foreach (var c in g.components)
			{
				if (c is Transform || c.destroyed) continue;
				var cc = (Component)c.CloneShallow();
				cc.gameObject = copy;
				if (cc is MonoBehaviour m) m.ResetState();
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (var child in g.transform.children.ToList())
				CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
			return copy;
		}

		static void Remap(object o, Dictionary<Object, Object> map)
		{
			for (var t = o.GetType(); t != null && t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					var v = f.GetValue(o);
					if (v is Object uo && map.TryGetValue(uo, out var to)) f.SetValue(o, to);
					else if (v is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
					{
						var na = (Array)a.Clone();
						for (int i = 0; i < na.Length; i++)
							if (na.GetValue(i) is Object e && map.TryGetValue(e, out var ne)) na.SetValue(ne, i);
						f.SetValue(o, na);
					}
					else if (v is IList l && v.GetType().IsGenericType && typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0]))
					{
						var nl = (IList)Activator.CreateInstance(v.GetType());
						foreach (var e in l) nl.Add(e is Object eo && map.TryGetValue(eo, out var ne) ? ne : e);
						f.SetValue(o, nl);
					}
				}
		}
	}
}
