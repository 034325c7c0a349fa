/*
 * Part of the Unity stand-in: UnityEvent, the UI components (Text, Image, Button, Slider, ScrollRect,
 * CanvasScaler) and the event system (EventSystem.current, EventTrigger, the pointer handlers),
 * each with only the members the scripts call. Taps are fed in by the start, not by a renderer.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		readonly List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	using UnityEngine.Events;

	public class EventSystem : MonoBehaviour
	{
		/// <summary>One per scene: the last scene loaded with one makes it current.</summary>
		public static EventSystem current;

		void Awake()
		{
			current = this;
		}
	}

	public class BaseEventData { }
	public class PointerEventData : BaseEventData { }

	public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }

	public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick }

	public class EventTrigger : MonoBehaviour
	{
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		public class Entry
		{
			public EventTriggerType eventID;
			public TriggerEvent callback = new TriggerEvent();
		}

		public List<Entry> triggers = new List<Entry>();
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Text : Behaviour
	{
		public string text = string.Empty;
		public int fontSize;
	}

	public class Image : Behaviour
	{
		public Color color = Color.white;
		public Sprite sprite;
		public float fillAmount = 1.0f;
	}

	public class Button : Behaviour
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		public bool interactable = true;
	}

	public class Slider : Behaviour
	{
		public class SliderEvent : UnityEvent<float> { }

		public SliderEvent onValueChanged = new SliderEvent();
		float current;

		/// <summary>As in Unity, a new value calls onValueChanged.</summary>
		public float value
		{
			get { return current; }
			set
			{
				float v = Math.Max(0.0f, Math.Min(1.0f, value));
				if (v == current) return;
				current = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class ScrollRect : Behaviour
	{
		public RectTransform content;
	}

	public class CanvasScaler : Behaviour
	{
		public Vector2 referenceResolution = new Vector2(640, 1136);
		public float scaleFactor = 1.0f;
	}
}
