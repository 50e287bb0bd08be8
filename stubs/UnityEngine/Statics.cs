// Stand-in for the engine's static services the game calls: Time, Input, Screen, Application, Debug,
// PlayerPrefs, SystemInfo, Handheld. Settings come from the environment (see the README).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double lastFrame;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float unscaledTime { get { return realtimeSinceStartup; } }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

		internal static void BeginFrame()
		{
			double now = clock.Elapsed.TotalSeconds;
			// The first frame always gets a delta of zero. After that, the delta is the wall-clock
			// time since the last frame, capped at maximumDeltaTime.
			unscaledDeltaTime = frameCount == 0 ? 0f : (float)Math.Min(now - lastFrame, maximumDeltaTime);
			lastFrame = now;
			deltaTime = unscaledDeltaTime * timeScale;
			time += deltaTime;
			frameCount++;
		}
		internal static void Reset() { time = 0; deltaTime = 0; timeScale = 1f; frameCount = 0; }
	}

	public enum KeyCode { None = 0, Escape = 27, Space = 32, LeftArrow = 276, RightArrow = 275, UpArrow = 273, DownArrow = 274, Return = 13 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>The device's input as the host sets it from typed commands; keys pressed last one frame.</summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		static int downFrame = -1;
		public static Vector3 acceleration { get; set; }
		public static Vector3 mousePosition { get; set; }
		public static List<Touch> touches { get; } = new List<Touch>();
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }
		public static bool GetKeyDown(KeyCode key) { return downFrame == Time.frameCount && down.Contains(key); }
		/// <summary>
		/// This always gives false in this stub, unlike Unity, which reports the button pressed
		/// during that frame.
		/// </summary>
		public static bool GetMouseButtonDown(int button) { return false; }
		public static void ResetInputAxes() { down.Clear(); }
		/// <summary>Host side: the key counts as pressed during the next frame.</summary>
		public static void PressKey(KeyCode key)
		{
			if (downFrame != Time.frameCount + 1) down.Clear();
			down.Add(key);
			downFrame = Time.frameCount + 1;
		}
	}

	public static class Screen
	{
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static int sleepTimeout { get; set; }
	}
	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum RuntimePlatform { Android = 11, IPhonePlayer = 8, WindowsEditor = 7 }

	public static class Application
	{
		public static int targetFrameRate { get; set; } = -1;
		public static string version { get; set; } = "1.0.0";
		/// <summary>
		/// These are fixed values here, unlike Unity, which reports the platform the game really
		/// runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return true; } }
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.CurrentDirectory, "game-data");
				Directory.CreateDirectory(path);
				return path;
			}
		}
		/// <summary>
		/// This folder sits inside persistentDataPath in this stub, unlike Unity, whose streaming
		/// assets are kept apart from the persistent data folder.
		/// </summary>
		public static string streamingAssetsPath { get { return Path.Combine(persistentDataPath, "StreamingAssets"); } }
		/// <summary>
		/// This is the same folder as persistentDataPath here, unlike Unity, which gives a separate
		/// cache folder.
		/// </summary>
		public static string temporaryCachePath { get { return persistentDataPath; } }
		public static NetworkReachability internetReachability
		{
			get
			{
				string net = Environment.GetEnvironmentVariable("GAME_NETWORK");
				return net == "wifi" ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.ReachableViaCarrierDataNetwork;
			}
		}
		/// <summary>
		/// This only prints the address, unlike Unity, which opens it.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("[OpenURL] " + url); }
		public static void Quit()
		{
			Console.WriteLine("[Application] Quit");
			PlayerPrefs.Save();
			Engine.QuitRequested = true;
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild { get; set; }
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
	}

	/// <summary>Typed key/values kept in memory and written to prefs.json under persistentDataPath on Save.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string loadedFrom;
		static string File { get { return Path.Combine(Application.persistentDataPath, "prefs.json"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null || loadedFrom != File)
				{
					loadedFrom = File;
					values = System.IO.File.Exists(File)
						? JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, object>();
				}
				return values;
			}
		}
		/// <summary>Forgets what is in memory, so the next read loads the file again (a new process).</summary>
		public static void Reload() { values = null; }
		public static void SetInt(string key, int value) { Values[key] = (long)value; }
		public static void SetFloat(string key, float value) { Values[key] = (double)value; }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out object v) && v is long l ? (int)l : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out object v) && v is double d ? (float)d : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void DeleteAll() { Values.Clear(); }
		public static void Save() { System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(Values)); }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// These are fixed values, unlike Unity, which reports the running device.
		/// </summary>
		public static string deviceModel { get { return "Pixel 7"; } }
		public static string deviceUniqueIdentifier { get { return "device-" + Environment.MachineName.ToLowerInvariant(); } }
		public static string operatingSystem { get { return "Android OS 13 / API-33"; } }
	}

	public static class Handheld
	{
		/// <summary>
		/// This only prints a line, unlike Unity, which vibrates the device.
		/// </summary>
		public static void Vibrate() { Console.WriteLine("[Handheld] Vibrate"); }
	}
}
