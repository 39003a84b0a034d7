// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform): the members the game's scripts call, with the lifecycle messages that
// the engine sends. The frame loop that drives them is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string _name;
		internal bool destroyed;

		public virtual string name { get { return _name; } set { _name = value; } }

		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object ob ? this == ob : o == null && destroyed; }
		public override int GetHashCode() { return base.GetHashCode(); }
		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static void Destroy(Object o) { Destroy(o, 0f); }
		public static void Destroy(Object o, float t)
		{
			// Unlike Unity, which destroys at the end of the frame or after t, this stub hands the
			// object to Engine's schedule.
			if (!IsNull(o)) Engine.ScheduleDestroy(o, t);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			if (original is GameObject go) return (T)(Object)Engine.Clone(go);
			if (original is Component c)
			{
				var copy = Engine.Clone(c.gameObject);
				return (T)(Object)copy.GetComponent(c.GetType());
			}
			return (T)original.MemberwiseClone();
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (var go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				var c = go.GetComponent(typeof(T));
				if (c != null) return (T)(Object)c;
			}
			return null;
		}

		internal Object CloneShallow() { return (Object)MemberwiseClone(); }
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool asset;
		bool _active = true;

		public string tag = "Untagged";
		public int layer;
		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
			transform.gameObject = this;
			components.Add(transform);
			Engine.Register(this);
			foreach (var t in types)
				if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		public bool activeSelf { get { return _active; } }
		public bool activeInHierarchy
		{
			get { return !destroyed && !asset && _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		public GameObject gameObject { get { return this; } }

		public void SetActive(bool value)
		{
			if (_active == value) return;
			bool was = activeInHierarchy;
			_active = value;
			bool now = activeInHierarchy;
			if (!was && now) Engine.Activated(this);
			else if (was && !now) Engine.Deactivated(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type t)
		{
			var c = (Component)Activator.CreateInstance(t, true);
			c.gameObject = this;
			Serializer.FillDefaults(c);
			components.Add(c);
			if (activeInHierarchy) Engine.Awaken(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type t)
		{
			foreach (var c in components)
				if (!c.destroyed && t.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }
		public T GetComponentInChildren<T>()
		{
			var all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>()
		{
			var res = new List<T>();
			foreach (var go in Engine.Tree(this))
				if (go == this || go.activeInHierarchy) res.AddRange(go.GetComponents<T>());
			return res.ToArray();
		}
		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t.parent)
			{
				var c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		public void SendMessage(string method) { SendMessage(method, null); }
		public void SendMessage(string method, object value)
		{
			bool found = false;
			foreach (var c in components.ToArray())
				found |= Engine.Call(c, method, value);
			// Unity only logs an error for a message without a receiver; this stub throws.
			if (!found) throw new MissingMethodException("SendMessage " + method + " has no receiver on " + name);
		}

		public static GameObject Find(string name)
		{
			// Unity follows the whole path; this stub matches only the last name.
			if (name.Contains("/")) name = name.Substring(name.LastIndexOf('/') + 1);
			return Engine.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.SceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}
	}

	public class Component : Object
	{
		GameObject _go;
		public GameObject gameObject { get { return _go; } internal set { _go = value; } }
		public Transform transform { get { return _go.transform; } }
		public string tag { get { return _go.tag; } set { _go.tag = value; } }
		public override string name { get { return _go != null ? _go.name : base.name; } set { if (_go != null) _go.name = value; else base.name = value; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type t) { return gameObject.GetComponent(t); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
		public void SendMessage(string method, object value = null) { gameObject.SendMessage(method, value); }
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (gameObject != null && gameObject.activeInHierarchy)
				{
					if (value) Engine.Enabled(this);
					else Engine.Call(this, "OnDisable", null);
				}
			}
		}
		public bool isActiveAndEnabled { get { return _enabled && gameObject != null && gameObject.activeInHierarchy; } }
	}

	public sealed class Coroutine
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal object waiting;
		internal float resumeAt;
		internal bool done;
		internal int startFrame;
	}

	public class MonoBehaviour : Behaviour
	{
		internal List<Coroutine> coroutines = new List<Coroutine>();
		internal List<KeyValuePair<float, string>> invokes = new List<KeyValuePair<float, string>>();

		internal void ResetState()
		{
			coroutines = new List<Coroutine>();
			invokes = new List<KeyValuePair<float, string>>();
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine { routine = routine, owner = this, startFrame = Time.frameCount };
			coroutines.Add(co);
			Engine.Advance(co);
			return co;
		}
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var co in coroutines.Where(c => c.routine == routine).ToList()) { co.done = true; coroutines.Remove(co); }
		}
		public void StopAllCoroutines()
		{
			foreach (var co in coroutines) co.done = true;
			coroutines.Clear();
		}
		public void Invoke(string method, float time)
		{
			invokes.Add(new KeyValuePair<float, string>(Time.time + time, method));
		}
		public void CancelInvoke() { invokes.Clear(); }
	}

	public class Transform : Component, IEnumerable
	{
		Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get { return _parent; } set { SetParent(value); } }
		public int childCount { get { return children.Count; } }
		public Vector3 position
		{
			// Only the parent's position is added; Unity also applies the parent's rotation and
			// scale.
			get { return _parent == null ? localPosition : _parent.position + localPosition; }
			set { localPosition = _parent == null ? value : value - _parent.position; }
		}
		/// <summary>
		/// Local and world rotation are the same field here, unlike in Unity.
		/// </summary>
		public Quaternion localRotation { get { return rotation; } set { rotation = value; } }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			bool was = gameObject.activeInHierarchy;
			Vector3 world = position;
			if (_parent != null) _parent.children.Remove(this);
			_parent = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays) position = world;
			bool now = gameObject.activeInHierarchy;
			if (!was && now) Engine.Activated(gameObject);
			else if (was && !now) Engine.Deactivated(gameObject);
		}
		public Transform GetChild(int i) { return children[i]; }
		public int GetSiblingIndex() { return _parent == null ? 0 : _parent.children.IndexOf(this); }
		public void SetSiblingIndex(int i)
		{
			if (_parent == null) return;
			_parent.children.Remove(this);
			_parent.children.Insert(Math.Max(0, Math.Min(i, _parent.children.Count)), this);
		}
		/// <summary>
		/// Unity also resolves "a/b" paths; this stub checks direct children only.
		/// </summary>
		public Transform Find(string n) { return children.FirstOrDefault(c => c.name == n); }
		public void Rotate(Vector3 axis, float angle) { rotation = Quaternion.Euler(rotation.eulerAngles + axis * angle); }
		/// <summary>
		/// Unity applies rotation and scale; this stub returns the vector unchanged.
		/// </summary>
		public Vector3 TransformVector(Vector3 v) { return v; }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta = new Vector2(1080f, 1920f);
	}

	/// <summary>What the scripts yield: each resumes the coroutine as Engine.Advance says.</summary>
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float s) { seconds = s; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	/// <summary>Fills the null collection and [Serializable] fields of a new component, as the engine's serializer does.</summary>
	internal static class Serializer
	{
		internal static void FillDefaults(object o, int depth = 0)
		{
			if (depth > 6) return;
			for (var t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (f.IsInitOnly || f.GetValue(o) != null) continue;
					var ft = f.FieldType;
					object v = null;
					if (ft == typeof(string)) v = "";
					else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
					else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft.GetCustomAttribute<SerializableAttribute>() != null && !ft.IsAbstract)
					{
						v = ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
							? Activator.CreateInstance(ft, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(ft);
						FillDefaults(v, depth + 1);
					}
					if (v != null) f.SetValue(o, v);
				}
			}
		}
	}
}
