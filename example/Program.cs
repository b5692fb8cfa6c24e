// The start, playing Unity's part: dotnet run --project example [-- <ComponentName>] [--data <folder>] [--seconds N] [--click "<label>"]... [--call <Method>]...
// Resets the engine (persistentDataPath = the data folder, default ./data; dataPath = this program's folder), starts the
// content-server stand-in in-process when CMS_URL is not set, builds the scene (or the named component in its own objects,
// MainScene.Example), runs frames until Application.Quit() or the time limit, and prints the active objects and texts
// (and, for a component, the UI objects' places and sizes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program {

	static int Main(string[] args) {
		string component = null, data = "data";
		float seconds = 30f;
		var clicks = new List<string>();
		var calls = new List<string>();
		for (int i = 0; i < args.Length; i++) {
			switch (args[i]) {
			case "--data": data = args[++i]; break;
			case "--seconds": seconds = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
			case "--click": clicks.Add(args[++i]); break;
			case "--call": calls.Add(args[++i]); break;
			default: component = args[i]; break;
			}
		}
		data = Path.GetFullPath(data);
		Directory.CreateDirectory(data);

		CmsServer server = null;
		if (Environment.GetEnvironmentVariable("CMS_URL") == null) {
			server = StartServer();
			Console.WriteLine("Content server stand-in at " + server.Url);
		}

		Engine.Reset(data, AppContext.BaseDirectory.TrimEnd('/', '\\'));
		GameObject root;
		if (component == null) {
			MainScene.Build();
			root = MainScene.Root;
		} else {
			Type type = typeof(StateMachine).Assembly.GetTypes().FirstOrDefault(t => (t.Name == component || t.FullName == component) && typeof(MonoBehaviour).IsAssignableFrom(t));
			if (type == null) {
				Console.Error.WriteLine("No MonoBehaviour named " + component + " in the game assembly.");
				return 1;
			}
			root = MainScene.Example(type);
		}
		foreach (string label in clicks) Engine.ClickGui(label);
		if (calls.Count > 0) {
			// After a second, each named method is called once, as a button wired to it in the scene would.
			Engine.Run(1);
			foreach (string method in calls) root.SendMessage(method);
		}
		Engine.Run(seconds);

		Console.WriteLine("--- Screen after " + Time.time.ToString("0.0", CultureInfo.InvariantCulture) + " s" + (Engine.QuitRequested ? " (quit)" : ""));
		Print(root.transform, 0);
		if (server != null) server.Stop();
		return 0;
	}

	// The content-server stand-in on a free loopback port, with every address setting pointed at it.
	public static CmsServer StartServer() {
		CmsServer s = CmsServer.Start();
		Environment.SetEnvironmentVariable("CMS_URL", s.Url);
		Environment.SetEnvironmentVariable("PROFANITY_URL", s.Url + "files/profanity_list.json");
		Environment.SetEnvironmentVariable("THUMBNAIL_SAMPLE_URL", s.Url + "files/sample_video.mp4");
		Environment.SetEnvironmentVariable("AUDIOMUXER_SAMPLE_AUDIO_URL", s.Url + "files/TestAudio.wav");
		Environment.SetEnvironmentVariable("AUDIOMUXER_SAMPLE_VIDEO_URL", s.Url + "files/TestVideo.mp4");
		Environment.SetEnvironmentVariable("CMSTEST_VIDEO_PATH", AppContext.BaseDirectory + "StreamingAssets/TipsVideo/tips_video.mp4");
		Environment.SetEnvironmentVariable("CMSTEST_THUMBNAIL_PATH", AppContext.BaseDirectory + "data/files/hot_thumb.png");
		return s;
	}

	static void Print(Transform t, int depth) {
		if (!t.gameObject.activeSelf) return;
		Text text = t.GetComponent<Text>();
		RectTransform r = t as RectTransform;
		Console.WriteLine(new string(' ', 2 * depth) + t.name + (text != null && !string.IsNullOrEmpty(text.text) ? ": " + text.text : "")
			+ (r != null && MainScene.Root == null ? " at " + r.anchoredPosition + ", size " + r.sizeDelta : ""));
		foreach (Transform child in t) Print(child, depth + 1);
	}
}
