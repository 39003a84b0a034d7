// Stand-in for Unity's UI, event-system, event and assertion modules: widgets that hold the values
// the game's scripts set and read, a button's click event, and the pointer state the driver sets.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[System.Serializable]
	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction a) { listeners.Add(a); }
		public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
	}

	[System.Serializable]
	public class UnityEvent<T>
	{
		readonly List<System.Action<T>> listeners = new List<System.Action<T>>();
		public void AddListener(System.Action<T> a) { listeners.Add(a); }
		public void Invoke(T v) { foreach (var l in listeners.ToArray()) l(v); }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic
	{
		float _fill = 1f;
		public Sprite sprite;
		public float fillAmount { get { return _fill; } set { _fill = Mathf.Clamp01(value); } }
	}

	/// <summary>A toggle; a change of isOn raises onValueChanged, as the engine's does.</summary>
	public class Toggle : Behaviour
	{
		[System.Serializable]
		public class ToggleEvent : Events.UnityEvent<bool> { }
		bool _isOn;
		public ToggleEvent onValueChanged = new ToggleEvent();
		public bool isOn
		{
			get { return _isOn; }
			set
			{
				if (_isOn == value) return;
				_isOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Outline : Behaviour { }

	public class Button : Behaviour
	{
		[System.Serializable]
		public class ButtonClickedEvent : Events.UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		public bool interactable = true;
	}
}

namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public Vector2 position;
	}
	public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }

	/// <summary>The pointer state that the driver sets: whether the pointer is over a UI object, and the one last clicked.</summary>
	public class EventSystem : Behaviour
	{
		static EventSystem _current;
		public static EventSystem current { get { if (_current == null) _current = new GameObject("EventSystem").AddComponent<EventSystem>(); return _current; } set { _current = value; } }
		public bool pointerOverUI;
		public GameObject currentSelectedGameObject;
		public bool IsPointerOverGameObject() { return pointerOverUI; }
	}

	public class TouchInputModule : Behaviour { }
}

namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static bool raiseExceptions;
	}
}
