/*
 * The start's part of Unity: it creates the objects that live across scenes, registers the scene and
 * prefab builders, loads Logo and runs frames, and carries out the typed commands (tap, swipe, back,
 * slide, wait, look, pause, resume, quit) as a finger and the phone would.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
	public static class Driver
	{
		/// <summary>
		/// Stays false only until the first Start, so every later call takes the reset path.
		/// </summary>
		static bool started;

		/// <summary>Starts the app as the phone would: a later call is a fresh start of the same install.</summary>
		public static void Start()
		{
			if (started)
			{
				// Resets the engine before the type initializers are rerun.
				Engine.Reset();
				// A new process would begin with every static of the app at its initial value.
				foreach (Type t in typeof(Top).Assembly.GetTypes())
				{
					// Rerunning a type initializer sets that type's static fields back to their
					// initial values. Types with open generic parameters are skipped because their
					// initializers cannot run without type arguments.
					if (!t.ContainsGenericParameters && t.TypeInitializer != null) t.TypeInitializer.Invoke(null, null);
				}
			}
			started = true;
			// The lists still hold the objects of the previous run, which BlockedBy and Look would
			// otherwise scan.
			Build.guards.Clear();
			Build.covers.Clear();
			Build.pictures.Clear();
			// Register must come before Boot so the Logo scene has a builder.
			Build.Register();
			Build.Persistent();
			Engine.Boot("Logo");
		}

		public static void Wait(float seconds)
		{
			Engine.RunFor(seconds);
		}

		/// <summary>Carries out one command line and returns what it prints.</summary>
		public static string Execute(string line)
		{
			// Empty entries are dropped, so "  tap   Button_x " gives ["tap", "Button_x"]. Words
			// after the ones a command uses are ignored.
			string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) return string.Empty;
			switch (w[0])
			{
				case "tap": return w.Length > 1 ? Tap(w[1]) : "usage: tap NAME";
				// Any word other than "left" swipes right.
				case "swipe": return w.Length > 1 ? Swipe(w[1] == "left") : "usage: swipe left|right";
				case "back":
					Engine.PressKey(KeyCode.Escape);
					Engine.Frame();
					return "back";
				// A value that is not a number makes float.Parse throw, and the exception leaves
				// this method.
				case "slide": return w.Length > 2 ? Slide(w[1], float.Parse(w[2], CultureInfo.InvariantCulture)) : "usage: slide NAME VALUE";
				case "wait":
					// With no argument, wait runs for 1 second.
					Wait(w.Length > 1 ? float.Parse(w[1], CultureInfo.InvariantCulture) : 1.0f);
					return string.Empty;
				case "look": return Look();
				case "pause":
					Engine.Pause(true);
					return "paused";
				case "resume":
					Engine.Pause(false);
					return "resumed";
				case "quit":
					Application.Quit();
					return "quit";
			}
			return "unknown command: " + w[0];
		}

		/// <summary>Screens drawn later lie above; the dialog lies above them all.</summary>
		static int Layer(GameObject go)
		{
			// A scene loaded later gets a higher index. A scene not in loadedScenes gets -1, below
			// every other layer.
			if (go.scene == Engine.DONT_DESTROY) return int.MaxValue;
			return Engine.loadedScenes.IndexOf(go.scene);
		}

		static bool Within(GameObject inner, GameObject outer)
		{
			// The walk starts at inner itself, so an object counts as within itself.
			for (Transform t = inner.transform; t != null; t = t.parent)
			{
				if (t.gameObject == outer) return true;
			}
			return false;
		}

		/// <summary>
		/// A cover blocks only the object that is its direct parent. A guard blocks a target on a
		/// lower layer, or on its own layer when the target is not inside it. The first match in
		/// list order is the name that gets reported.
		/// </summary>
		static GameObject BlockedBy(GameObject target)
		{
			foreach (GameObject c in Build.covers)
			{
				if (c != null && c.activeInHierarchy && c.transform.parent == target.transform) return c;
			}
			int layer = Layer(target);
			foreach (GameObject g in Build.guards)
			{
				if (g == null || !g.activeInHierarchy) continue;
				int gl = Layer(g);
				if (gl > layer || (gl == layer && !Within(target, g))) return g;
			}
			return null;
		}

		/// <summary>What look and tap call an object: an episode button by its episode id.</summary>
		static string NameOf(GameObject go)
		{
			EpisodeButton ep = go.GetComponent<EpisodeButton>();
			return ep != null ? "Button_episode" + ep.EpisodeId : go.name;
		}

		static List<GameObject> Shown()
		{
			List<GameObject> list = new List<GameObject>();
			// Iterates over a copy of the engine's list. OrderBy is stable, so objects on the same
			// layer keep their list order.
			foreach (GameObject go in new List<GameObject>(Engine.objects))
			{
				if (go != null && go.activeInHierarchy) list.Add(go);
			}
			return list.OrderBy(Layer).ToList();
		}

		public static string Tap(string name)
		{
			string result = null;
			// The press runs inside a frame, and the result is captured from it.
			Engine.Frame(() => result = Press(name));
			return result;
		}

		static string Press(string name)
		{
			GameObject target = null;
			// The search runs from the top layer down, so when several shown screens have a button
			// with the same name, such as Button_menu, the topmost one is pressed.
			foreach (GameObject go in Enumerable.Reverse(Shown()))
			{
				if (go.GetComponent<Button>() != null && NameOf(go) == name)
				{
					target = go;
					break;
				}
			}
			if (target == null) return "no button " + name;
			// Refusals are checked in a fixed order: no button found, input off, button disabled,
			// then covered.
			if (EventSystem.current == null || !EventSystem.current.enabled) return "refused: input is off";
			Button button = target.GetComponent<Button>();
			if (!button.interactable) return "refused: " + name + " is disabled";
			GameObject guard = BlockedBy(target);
			if (guard != null) return "refused: " + guard.name + " covers " + name;

			PointerEventData e = new PointerEventData();
			// The calls follow a finger's order: down handlers, then up handlers, then onClick,
			// then the click triggers.
			foreach (IPointerDownHandler h in target.GetComponents<IPointerDownHandler>()) h.OnPointerDown(e);
			Trigger(target, EventTriggerType.PointerDown);
			foreach (IPointerUpHandler h in target.GetComponents<IPointerUpHandler>()) h.OnPointerUp(e);
			Trigger(target, EventTriggerType.PointerUp);
			try
			{
				// An exception from a handler is reported, and the tap still returns "tapped".
				button.onClick.Invoke();
			}
			catch (Exception ex)
			{
				Engine.Report(ex);
			}
			Trigger(target, EventTriggerType.PointerClick);
			return "tapped " + name;
		}

		static void Trigger(GameObject go, EventTriggerType type)
		{
			EventTrigger trigger = go.GetComponent<EventTrigger>();
			if (trigger == null) return;
			foreach (EventTrigger.Entry entry in trigger.triggers)
			{
				// Each matching entry receives its own new PointerEventData.
				if (entry.eventID == type) entry.callback.Invoke(new PointerEventData());
			}
		}

		/// <summary>A finger moving across the screen: left goes to the next character.</summary>
		public static string Swipe(bool left)
		{
			// The finger starts at (320, 568) and ends at x = 20 for left or x = 620 for right, a
			// move of 300 either way. The two frames let the start and the end be seen on separate
			// frames.
			Touch begin = new Touch { phase = TouchPhase.Began, position = new Vector2(320, 568) };
			Touch end = new Touch { phase = TouchPhase.Ended, position = new Vector2(left ? 20 : 620, 568) };
			Engine.touchQueue.Enqueue(new[] { begin });
			Engine.touchQueue.Enqueue(new[] { end });
			Engine.Frame();
			Engine.Frame();
			return "swiped " + (left ? "left" : "right");
		}

		public static string Slide(string name, float value)
		{
			string result = null;
			Engine.Frame(() => result = Move(name, value));
			return result;
		}

		static string Move(string name, float value)
		{
			foreach (GameObject go in Shown())
			{
				Slider slider = go.GetComponent<Slider>();
				if (slider == null || go.name != name) continue;
				if (EventSystem.current == null || !EventSystem.current.enabled) return "refused: input is off";
				// Setting value raises onValueChanged, which reaches the screen's handler through
				// Slider in Build.
				slider.value = value;
				// The printed value is read back from the slider, so it shows the value the slider
				// kept.
				return name + " = " + slider.value.ToString("0.00", CultureInfo.InvariantCulture);
			}
			return "no slider " + name;
		}

		/// <summary>The loaded scenes' active objects: texts, buttons with their state, sliders, pictures, an open dialog.</summary>
		public static string Look()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("scenes: ").Append(string.Join(", ", Engine.loadedScenes.ToArray()));
			if (EventSystem.current == null || !EventSystem.current.enabled) sb.Append(" (input off)");
			sb.Append('\n');
			foreach (GameObject go in Shown())
			{
				Button button = go.GetComponent<Button>();
				Slider slider = go.GetComponent<Slider>();
				Text text = go.GetComponent<Text>();
				// Each object gets at most one line, from the first branch that fits: button,
				// slider, text, guard, then picture.
				if (button != null)
				{
					Text label = go.GetComponentInChildren<Text>();
					sb.Append("  button ").Append(NameOf(go));
					if (label != null && label.text != string.Empty) sb.Append(" \"").Append(label.text).Append('"');
					if (!button.interactable) sb.Append(" (disabled)");
					if (BlockedBy(go) != null) sb.Append(" (covered)");
					sb.Append('\n');
				}
				else if (slider != null)
				{
					sb.Append("  slider ").Append(go.name).Append(' ').Append(slider.value.ToString("0.00", CultureInfo.InvariantCulture)).Append('\n');
				}
				else if (text != null && text.text != string.Empty && (go.transform.parent == null || go.transform.parent.gameObject.GetComponent<Button>() == null || go.name != "Text"))
				{
					// Line breaks in the text are printed as " / ".
					sb.Append("  text ").Append(go.name).Append(": ").Append(text.text.Replace("\n", " / ")).Append('\n');
				}
				else if (Build.guards.Contains(go))
				{
					sb.Append("  [").Append(go.name).Append(" blocks taps]\n");
				}
				else if (Build.pictures.Contains(go) || go.name.StartsWith("profileView_"))
				{
					// Profile views print their anchored x position, and other pictures print
					// their fill when it is below 1, otherwise their alpha when it is below 1.
					Image img = go.GetComponent<Image>();
					sb.Append("  picture ").Append(go.name);
					if (go.name.StartsWith("profileView_")) sb.Append(" x=").Append(((RectTransform)go.transform).anchoredPosition.x.ToString("0", CultureInfo.InvariantCulture));
					else if (img != null && img.fillAmount < 1.0f) sb.Append(" fill=").Append(img.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
					else if (img != null && img.color.a < 1.0f) sb.Append(" alpha=").Append(img.color.a.ToString("0.00", CultureInfo.InvariantCulture));
					sb.Append('\n');
				}
			}
			return sb.ToString();
		}
	}
}
