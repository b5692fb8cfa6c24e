// Part of the Unity engine stand-in: Debug, Application, PlayerPrefs, SystemInfo, Screen, Input, Caching, Random, JsonUtility, GUILayout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine {
	public sealed class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
	}

	public enum RuntimePlatform { Android = 11 }
	public enum UserAuthorization { WebCam = 1 }

	public sealed class Application {
		public static string persistentDataPath { get; internal set; }
		public static string dataPath { get; internal set; }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		/// <summary>
		/// Always Android and never the editor here, whatever machine runs the code; Unity reports
		/// the real platform.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isShowingSplashScreen { get { return false; } }
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); Engine.OpenedUrls.Add(url); }
		public static void Quit() { Debug.Log("Application.Quit"); Engine.QuitRequested = true; }
		public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) { return new AsyncOperation(); }
		/// <summary>
		/// Authorization is always granted here, and the request's operation is already done; in
		/// Unity both reflect the user's answer.
		/// </summary>
		public static bool HasUserAuthorization(UserAuthorization mode) { return true; }
	}

	// Kept in memory and written to persistentDataPath/PlayerPrefs.json on every change.
	public sealed class PlayerPrefs {
		static Dictionary<string, object> prefs = new Dictionary<string, object>();
		static string File_ { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		internal static void Load() {
			prefs = new Dictionary<string, object>();
			if (!File.Exists(File_)) return;
			foreach (JProperty p in JObject.Parse(File.ReadAllText(File_)).Properties())
				prefs[p.Name] = p.Value.Type == JTokenType.Integer ? (object)(int)p.Value : (string)p.Value;
		}
		static void Set(string key, object value) { prefs[key] = value; Save(); }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static bool HasKey(string key) { return prefs.ContainsKey(key); }
		public static void Save() { File.WriteAllText(File_, JsonConvert.SerializeObject(prefs, Formatting.Indented)); }
	}

	public sealed class SystemInfo {
		public static string deviceModel { get { return "StandIn Phone"; } }
		// Stable per data folder: derived from the persistent data path.
		public static string deviceUniqueIdentifier {
			get { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Application.persistentDataPath))).ToLowerInvariant(); }
		}
	}

	public sealed class Screen {
		/// <summary>
		/// Fixed at 1080 by 1920 here, unlike Unity, where width and height give the current screen
		/// or window size.
		/// </summary>
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public sealed class SleepTimeout {
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum KeyCode { F = 102 }
	public sealed class Input {
		/// <summary>
		/// Always false here, since no input exists; Unity reports whether the key was released
		/// this frame.
		/// </summary>
		public static bool GetKeyUp(KeyCode key) { return false; }
	}

	public sealed class Caching {
		public static bool ready { get { return true; } }
	}

	// Seeded anew by Engine.Reset, so runs repeat.
	public sealed class Random {
		/// <summary>
		/// Unity seeds its generator differently on each run unless code sets the seed.
		/// </summary>
		internal static System.Random rng = new System.Random(1);
		public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
	}

	public sealed class JsonUtility {
		public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json); }
	}

	public sealed class GUILayoutOption { }
	// Immediate-mode GUI: draws nothing; Button returns true once for each label posted by Engine.ClickGui; a Label logs its
	// text when it differs from what the same label (the n-th of the frame's OnGUI pass) showed last.
	public class GUILayout {
		public static bool Button(string text, params GUILayoutOption[] options) { return Engine.guiClicks.Remove(text); }
		public static void Label(string text, params GUILayoutOption[] options) {
			if (Engine.guiLabel == Engine.guiLabels.Count) Engine.guiLabels.Add(null);
			if (Engine.guiLabels[Engine.guiLabel] != text) Debug.Log("GUILayout.Label: " + text);
			Engine.guiLabels[Engine.guiLabel++] = text;
		}
		public static void Space(float pixels) { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
	}
}

namespace UnityEngine.Networking {
	public class UnityWebRequest { }
}

namespace UnityEngine.SceneManagement {
	public class SceneManager { }
}
