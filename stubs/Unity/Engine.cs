/*
 * Part of the Unity stand-in: the engine loop that Unity itself runs. It keeps the live objects,
 * builds and unloads scenes through the builders that the start registers, makes prefab copies,
 * calls the life-cycle methods by name (Awake, Start, Update, OnDestroy, OnApplicationQuit,
 * OnApplicationPause) and resumes coroutines once a frame, on the real clock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Host")]

namespace StandIn
{
	public static class Engine
	{
		public const string DONT_DESTROY = "DontDestroyOnLoad";

		internal static readonly List<GameObject> objects = new List<GameObject>();
		public static readonly List<string> loadedScenes = new List<string>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
		static readonly List<Action> pending = new List<Action>();
		static List<MonoBehaviour> awakeLater;
		static string buildScene;

		internal static readonly Queue<Touch[]> touchQueue = new Queue<Touch[]>();
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> keysNext = new HashSet<KeyCode>();

		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double lastFrame = -1;
		internal static float time, deltaTime;
		public static int frameCount;
		public static bool HasQuit;
		public static int Errors;

		/// <summary>Called with every line that Debug.Log prints.</summary>
		public static Action<string> OnLog;

		public static void RegisterScene(string name, Action builder) { scenes[name] = builder; }
		public static void RegisterPrefab(string path, Func<GameObject> builder) { prefabs[path] = builder; }

		/// <summary>The scene that new objects join: the one being built, else the last single load.</summary>
		internal static string CurrentScene
		{
			get { return buildScene ?? (loadedScenes.Count > 0 ? loadedScenes[0] : string.Empty); }
		}

		/// <summary>Destroys everything and forgets the frame state, for a fresh start in the same process.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (go.transform.parent == null) UnityEngine.Object.Destroy(go);
			}
			objects.Clear();
			loadedScenes.Clear();
			pending.Clear();
			touchQueue.Clear();
			keysDown.Clear();
			keysNext.Clear();
			UnityEngine.EventSystems.EventSystem.current = null;
			PlayerPrefs.Forget();
			Application.targetFrameRate = -1;
			HasQuit = false;
			lastFrame = -1;
		}

		/// <summary>Builds a scene the way a scene file would be loaded: objects first, then Awake.</summary>
		static void Build(string name, bool additive)
		{
			Action builder;
			if (!scenes.TryGetValue(name, out builder))
			{
				UnityEngine.Debug.LogError("Scene '" + name + "' couldn't be loaded");
				return;
			}
			if (!additive)
			{
				foreach (GameObject go in objects.ToArray())
				{
					if (go.scene != DONT_DESTROY && go.transform.parent == null) UnityEngine.Object.Destroy(go);
				}
				loadedScenes.Clear();
			}
			loadedScenes.Add(name);
			Construct(name, builder);
			UnityEngine.Debug.Log("[scene] " + name + " loaded");
		}

		internal static void Construct(string scene, Action builder)
		{
			string before = buildScene;
			List<MonoBehaviour> outer = awakeLater;
			buildScene = scene;
			awakeLater = new List<MonoBehaviour>();
			try
			{
				builder();
			}
			finally
			{
				List<MonoBehaviour> list = awakeLater;
				awakeLater = outer;
				buildScene = before;
				foreach (MonoBehaviour mb in list) Awake(mb);
			}
		}

		internal static GameObject Instantiate(GameObject original)
		{
			if (original.factory == null) throw new InvalidOperationException("only registered prefabs can be instantiated");
			GameObject made = null;
			Construct(CurrentScene, () => { made = original.factory(); });
			return made;
		}

		public static UnityEngine.Object LoadPrefab(string path)
		{
			Func<GameObject> builder;
			if (!prefabs.TryGetValue(path, out builder)) return null;
			GameObject template = new GameObject(path, false);
			template.factory = builder;
			return template;
		}

		public static void LoadScene(string name, bool additive)
		{
			pending.Add(() => Build(name, additive));
		}

		public static void UnloadScene(string name)
		{
			pending.Add(() =>
			{
				foreach (GameObject go in objects.ToArray())
				{
					if (go.scene == name && go.transform.parent == null) UnityEngine.Object.Destroy(go);
				}
				loadedScenes.Remove(name);
				UnityEngine.Debug.Log("[scene] " + name + " unloaded");
			});
		}

		/// <summary>Loads the first scene at once (Unity does so before the first frame).</summary>
		public static void Boot(string name)
		{
			Build(name, false);
		}

		internal static void Added(MonoBehaviour mb)
		{
			if (awakeLater != null) awakeLater.Add(mb);
			else Awake(mb);
		}

		internal static void Awake(MonoBehaviour mb)
		{
			if (mb.awoken || mb == null || !mb.gameObject.activeInHierarchy) return;
			mb.awoken = true;
			Call(mb, "Awake");
		}

		internal static void Activated(GameObject go)
		{
			if (awakeLater != null) return;
			foreach (Component c in go.GetComponentsInChildren<Component>(true))
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) Awake(mb);
			}
		}

		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		static MethodInfo Find(Type type, string name, Type[] args)
		{
			string key = type.FullName + "." + name;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
			}
			methods[key] = m;
			return m;
		}

		internal static void Call(MonoBehaviour mb, string name, params object[] args)
		{
			Type[] types = args.Length == 0 ? Type.EmptyTypes : new[] { typeof(bool) };
			MethodInfo m = Find(mb.GetType(), name, types);
			if (m == null) return;
			try
			{
				m.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException);
			}
		}

		internal static void Report(Exception e)
		{
			Errors++;
			UnityEngine.Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray())
			{
				foreach (Component c in go.components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null) list.Add(mb);
				}
			}
			return list;
		}

		static bool Live(MonoBehaviour mb)
		{
			return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
		}

		public static void Frame()
		{
			Frame(null);
		}

		/// <summary>One frame: Start where due, the input (taps reach buttons as the EventSystem's Update would), Update, coroutines, then the scene loads asked for.</summary>
		public static void Frame(Action input)
		{
			double now = clock.Elapsed.TotalSeconds;
			if (lastFrame >= 0)
			{
				int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
				double wait = lastFrame + 1.0 / fps - now;
				if (wait > 0) System.Threading.Thread.Sleep((int)(wait * 1000));
				now = clock.Elapsed.TotalSeconds;
				deltaTime = (float)Math.Min(now - lastFrame, 0.3333);
			}
			else
			{
				deltaTime = 0.0f;
			}
			lastFrame = now;
			time += deltaTime;
			frameCount++;

			keysDown.Clear();
			keysDown.UnionWith(keysNext);
			keysNext.Clear();
			Input.touches = touchQueue.Count > 0 ? touchQueue.Dequeue() : new Touch[0];

			StartDue();
			if (input != null) input();
			foreach (MonoBehaviour mb in Behaviours())
			{
				if (Live(mb) && mb.started) Call(mb, "Update");
			}
			foreach (MonoBehaviour mb in Behaviours())
			{
				if (mb == null || !mb.gameObject.activeInHierarchy) mb.routines.Clear();
				else mb.RunRoutines();
			}

			List<Action> todo = new List<Action>(pending);
			pending.Clear();
			foreach (Action a in todo) a();
			// Nothing can happen between two frames, so what the next frame would start first is started now.
			StartDue();
		}

		static void StartDue()
		{
			foreach (MonoBehaviour mb in Behaviours())
			{
				if (Live(mb) && !mb.started)
				{
					mb.started = true;
					Call(mb, "Start");
				}
			}
		}

		/// <summary>Runs frames for the given seconds of real time.</summary>
		public static void RunFor(float seconds)
		{
			double end = clock.Elapsed.TotalSeconds + seconds;
			do
			{
				Frame();
			} while (clock.Elapsed.TotalSeconds < end && !HasQuit);
		}

		public static void PressKey(KeyCode key) { keysNext.Add(key); }

		public static void Quit()
		{
			foreach (MonoBehaviour mb in Behaviours()) if (mb != null) Call(mb, "OnApplicationQuit");
			// Unity writes PlayerPrefs to disk when the app quits.
			PlayerPrefs.Save();
			HasQuit = true;
		}

		public static void Pause(bool pause)
		{
			foreach (MonoBehaviour mb in Behaviours()) if (Live(mb)) Call(mb, "OnApplicationPause", pause);
		}
	}

	/// <summary>A running coroutine: a stack of routines (a yielded IEnumerator runs nested) and what it waits on.</summary>
	internal class Routine
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal bool done;

		bool Waiting()
		{
			if (wait == null) return false;
			WaitForSeconds ws = wait as WaitForSeconds;
			if (ws != null) return Time.time < ws.until;
			Coroutine co = wait as Coroutine;
			if (co != null) return !co.routine.done;
			PropertyInfo isDone = wait.GetType().GetProperty("isDone");
			if (isDone != null) return !(bool)isDone.GetValue(wait, null);
			return false;
		}

		/// <summary>Resumes the routine unless what it waits on is still pending; first=true runs it at once.</summary>
		internal void Step(bool first)
		{
			if (!first && Waiting()) return;
			wait = null;
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Engine.Report(e);
					stack.Clear();
					break;
				}
				if (!more)
				{
					stack.Pop();
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null)
				{
					stack.Push(nested);
					continue;
				}
				WaitForSeconds ws = y as WaitForSeconds;
				if (ws != null) ws.until = Time.time + ws.seconds;
				wait = y;
				return;
			}
			done = true;
		}
	}
}
