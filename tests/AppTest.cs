// Shared set-up of the tests: one content-server stand-in for the run, and per test a fresh data folder,
// fresh host settings of the device stand-ins and (on demand) the app's scene from MainScene.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using com.ixvotra.calromex;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class AppTest : IDisposable {
	protected static readonly CmsServer Server = Program.StartServer();
	protected readonly string Data;

	// Explicit, so the server is started and the settings set before the first test's code runs.
	static AppTest() { }

	protected AppTest() {
		Data = Path.Combine(Path.GetTempPath(), "apptest-" + Guid.NewGuid().ToString("N"));
		NativeDialogs.Answers.Clear();
		NativeDialogs.Shown.Clear();
		AllowCameraPlugin.PermissionType = 2;
		AllowCameraPlugin.AllowWhenAsked = true;
		CalromexLib.ConnectionType = "WIFI";
		CalromexLib.DeviceYear = 2016;
		CalromexLib.StoreVersion = "1.0";
		CalromexLib.InstalledApps = new System.Collections.Generic.HashSet<string> { "email", "sms" };
		CalromexLib.Clipboard = null;
		CalromexLib.Shares.Clear();
		Tracker.TrackedFaces = 1;
		Engine.Reset(Data, AppContext.BaseDirectory.TrimEnd('/', '\\'));
	}

	public void Dispose() {
		try { Directory.Delete(Data, true); } catch (IOException) { }
	}

	// The scene, with the intro video's end (LoadingStateController.Init and its date check, which ends the app)
	// taken out: tests begin behind that check by calling what runs after it.
	protected void BuildScene() {
		MainScene.Build();
		UnityEngine.Object.Destroy(Find<LoadingStateController>().introVideo.GetComponent<MediaPlayerCtrl>());
		Engine.Step();
	}

	// What LoadingStateController.Init runs behind its date check on a first start, the camera allowed when asked,
	// then the frames until the app is Home.
	protected void GoHome() {
		BuildScene();
		AllowCameraPlugin.Instance.AskCameraPermissions();
		AssetLoader.Instance.ClearFiles();
		AssetLoader.Instance.InitLocalFiles();
		Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.Home), 30), "the app did not reach Home");
		Engine.Run(2);
	}

	// A private method or field of the app's code that a test calls or reads, where the program reaches it behind a check.
	protected static object Call(object target, string method, params object[] args) {
		return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
	}

	// Runs the frames with the engine's log captured; returns its error and exception lines.
	protected static System.Collections.Generic.List<string> Errors(Action run) {
		TextWriter stdout = Console.Out;
		var log = new StringWriter();
		Console.SetOut(log);
		try { run(); } finally { Console.SetOut(stdout); }
		return log.ToString().Split('\n').Where(l => l.StartsWith("Error:") || l.StartsWith("Exception:")).ToList();
	}

	protected static T Field<T>(object target, string name) {
		return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
	}

	protected static bool IsState(StateMachine.State s) { return StateMachine.Instance.IsStateCurrent(s); }

	protected static T Find<T>() where T : Component { return MainScene.Root.GetComponentsInChildren<T>(true).First(); }

	protected static GameObject FindObject(string name) {
		return MainScene.Root.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
	}
}
