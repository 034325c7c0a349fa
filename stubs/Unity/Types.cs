/*
 * Part of the Unity stand-in: the value types, Debug, Time, Application, Screen, Input, PlayerPrefs,
 * Resources, the yield instructions and the small components (Camera, Canvas, CanvasGroup) that the
 * scripts use, each with only the members they call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using StandIn;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero { get { return new Vector2(0, 0); } }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y); }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
	}

	public struct Quaternion
	{
		public static Quaternion identity { get { return new Quaternion(); } }
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b) : this(r, g, b, 1.0f) { }
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color black { get { return new Color(0, 0, 0, 1); } }
		public static Color white { get { return new Color(1, 1, 1, 1); } }
		public static Color clear { get { return new Color(0, 0, 0, 0); } }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
	}

	public static class Mathf
	{
		/// <summary>
		/// An empty argument list throws here, unlike Unity, which returns 0.
		/// </summary>
		public static float Min(params float[] values) { float m = values[0]; foreach (float v in values) m = Math.Min(m, v); return m; }
		public static float Max(params float[] values) { float m = values[0]; foreach (float v in values) m = Math.Max(m, v); return m; }
		public static float Round(float f) { return (float)Math.Round(f); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static float Sign(float f) { return f >= 0 ? 1.0f : -1.0f; }
	}

	public static class Debug
	{
		static readonly object gate = new object();

		public static void Log(object message)
		{
			string line = message == null ? "Null" : message.ToString();
			lock (gate) Console.WriteLine(line);
			if (Engine.OnLog != null) Engine.OnLog(line);
		}

		public static void LogError(object message) { Log("[error] " + message); }
	}

	public static class Time
	{
		public static float time { get { return Engine.time; } }
		public static float deltaTime { get { return Engine.deltaTime; } }
	}

	public enum RuntimePlatform { Android, IPhonePlayer }

	public static class Application
	{
		public static int targetFrameRate = -1;
		/// <summary>
		/// Fixed values: no splash screen and always Android, whatever the host.
		/// </summary>
		public static bool isShowingSplashScreen { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		/// <summary>APP_DATA_DIR when set (the tests and tries point it elsewhere), else a per-user folder.</summary>
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("APP_DATA_DIR");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "audio-drama-player");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static string streamingAssetsPath
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets"); }
		}

		public static void Quit() { Engine.Quit(); }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public struct Resolution
	{
		public int width, height, refreshRate;
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 640 by 1136 at 320 dpi, unlike Unity, which reports the real screen.
		/// </summary>
		public static int width { get { return 640; } }
		public static int height { get { return 1136; } }
		public static float dpi { get { return 320; } }
		public static int sleepTimeout = SleepTimeout.SystemSetting;
		public static Resolution currentResolution { get { Resolution r; r.width = width; r.height = height; r.refreshRate = 60; return r; } }
	}

	public enum KeyCode { Escape }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public TouchPhase phase;
		public Vector2 position;
	}

	public static class Input
	{
		public static Touch[] touches = new Touch[0];
		public static int touchCount { get { return touches.Length; } }
		public static bool GetKeyDown(KeyCode key) { return Engine.keysDown.Contains(key); }
	}

	public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0, InversedLarge = 1, Small = 2, InversedSmall = 3 }

	public static class Handheld
	{
		/// <summary>
		/// Empty bodies: no activity indicator is ever shown.
		/// </summary>
		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
		public static void StartActivityIndicator() { }
		public static void StopActivityIndicator() { }
	}

	public enum TextureFormat { ARGB4444, RGBA32 }

	public class Texture2D : Object
	{
		public int width, height;
		public byte[] data;
		/// <summary>
		/// Format and mipmap are ignored, and LoadImage keeps the bytes undecoded without changing
		/// width or height, returning true for any non-empty array, unlike Unity, which decodes the
		/// image and returns false on bad data.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; }
		public bool LoadImage(byte[] bytes) { data = bytes; return bytes != null && bytes.Length > 0; }
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		/// <summary>
		/// Rect and pivot are ignored.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { Sprite s = new Sprite(); s.texture = texture; return s; }
	}

	public class Camera : Behaviour
	{
		public Color backgroundColor;

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				foreach (GameObject go in Engine.objects) if (go.activeInHierarchy && go.GetComponent<Camera>() != null) list.Add(go.GetComponent<Camera>());
				return list.ToArray();
			}
		}
	}

	public class Canvas : Behaviour
	{
		public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1.0f;
	}

	public static class Resources
	{
		public static Object Load(string path) { return Engine.LoadPrefab(path); }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds, until;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Routine routine;
		internal Coroutine(Routine routine) { this.routine = routine; }
	}

	/// <summary>Kept in a file under persistentDataPath and written by Save.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				string path = FilePath;
				if (values == null || loadedFrom != path)
				{
					values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
					loadedFrom = path;
				}
				return values;
			}
		}

		internal static void Forget() { values = null; }

		static string Get(string key) { string v; return Values.TryGetValue(key, out v) ? v : null; }

		/// <summary>
		/// All types share one table, so GetInt on a key stored by SetFloat with a fraction, such
		/// as "1.5", throws here, unlike Unity, which keeps types apart and returns the default.
		/// </summary>
		public static int GetInt(string key, int def) { string v = Get(key); return v == null ? def : int.Parse(v, CultureInfo.InvariantCulture); }
		public static float GetFloat(string key, float def) { string v = Get(key); return v == null ? def : float.Parse(v, CultureInfo.InvariantCulture); }
		public static string GetString(string key, string def) { return Get(key) ?? def; }
		public static void SetInt(string key, int value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); }
		public static void SetFloat(string key, float value) { Values[key] = value.ToString("R", CultureInfo.InvariantCulture); }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static void DeleteAll() { Values.Clear(); }
		public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values)); }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get { return true; } }
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName, false); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.LoadScene(sceneName, mode == LoadSceneMode.Additive); }
		/// <summary>
		/// Loads at once and hands back an operation whose isDone is always true, unlike Unity,
		/// which loads over later frames.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string sceneName) { Engine.LoadScene(sceneName, false); return new AsyncOperation(); }
		public static bool UnloadScene(string sceneName) { Engine.UnloadScene(sceneName); return true; }
	}
}
