// NotificationCenter's dispatch rules, the first-start copy and cache of the shipped bundles read back by
// AssetLoader.Init, and the stand-ins' rules that the screens rest on, through the app's own code.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CoreTests : AppTest {
	static readonly List<string> Log = new List<string>();

	class Probe : MonoBehaviour {
		public NotificationCenter Center { get { return NotificationCenter.DefaultCenter; } }
		public Probe addOnPing;
		void Ping() {
			Log.Add(name + " ping");
			if (addOnPing) {
				Center.RemoveObserver(this, "Ping");
				Center.AddObserver(addOnPing, "Ping");
				Center.PostNotification(this, "Pong");
			}
		}
		void Pong(Notification n) { Log.Add(name + " pong " + n.name); }
		void HomeOnEnter(StateMachine.State.StateEnterNotification n) { Log.Add(name + " home from " + n.previousState); }
		void OnLocalFilesInitFinished() {
			Log.Add("init " + Directory.GetFiles(Application.persistentDataPath, "*.unityBundle", SearchOption.AllDirectories).Length
				+ " " + File.ReadAllLines(Application.persistentDataPath + "/DownloadedIDs.txt").Length);
			AssetLoader.Instance.Init();
		}
		void OnAllAssetsLoaded() { Log.Add("all loaded"); }
	}

	static Probe NewProbe(string name) { return new GameObject(name).AddComponent<Probe>(); }

	[Fact]
	public void NotificationsDispatchSynchronouslyAndSafely() {
		Log.Clear();
		NotificationCenter nc = NotificationCenter.DefaultCenter;
		Probe a = NewProbe("a"), b = NewProbe("b"), c = NewProbe("c"), d = NewProbe("d"), gone = NewProbe("gone");
		a.addOnPing = d;
		nc.AddObserver(a, "Ping");
		nc.AddObserver(a, "Ping");
		nc.AddObserver(b, "Ping");
		nc.AddObserver(gone, "Ping");
		nc.AddObserver(c, new Notification(null, "Pong"));
		Object.Destroy(gone.gameObject);
		Engine.Step();
		// a removes itself, adds d and posts Pong, which c gets before b gets Ping; d joins from the next post.
		nc.PostNotification(a, "Ping");
		Assert.Equal(new[] { "a ping", "c pong Pong", "b ping" }, Log);
		Log.Clear();
		nc.PostNotification(a, "Ping", "data");
		Assert.Equal(new[] { "b ping", "d ping" }, Log);

		// The state machine posts through its own center: a state change reaches HomeOnEnter with the state left.
		Log.Clear();
		StateMachine.NC.AddObserver(b, StateMachine.Instance.Home.OnEnter);
		nc.PostNotification(a, "HomeOnEnter");
		Assert.Empty(Log);
		StateMachine.Instance.ChangeState(StateMachine.Instance.Home);
		Assert.Equal(new[] { "b home from State: Loading" }, Log);
		Assert.True(IsState(StateMachine.Instance.Home));
	}

	[Fact]
	public void ShippedBundlesAreCopiedCachedAndLoadedInOrder() {
		Log.Clear();
		Probe p = NewProbe("p");
		NotificationCenter.DefaultCenter.AddObserver(p, "OnLocalFilesInitFinished");
		NotificationCenter.DefaultCenter.AddObserver(p, "OnAllAssetsLoaded");
		AssetLoader.Instance.ClearFiles();
		File.WriteAllText(Path.Combine(Data, "SavedTemplateOrder.txt"), "58b2c0de0000000000000025||0\n");
		AssetLoader.Instance.InitLocalFiles();
		Assert.True(Engine.RunUntil(() => Log.Contains("all loaded"), 30));
		// Every bundle was written before OnLocalFilesInitFinished, and each has its line in DownloadedIDs.txt.
		Assert.Equal(new[] { "init 27 27", "all loaded" }, Log);

		string shipped = Path.Combine(Application.streamingAssetsPath, "TemplateAssets", "58b2c0de0000000000000003DayOfTheDead.unityBundle");
		Assert.Equal(File.ReadAllBytes(shipped), File.ReadAllBytes(Path.Combine(Data, "TemplateAssets", Path.GetFileName(shipped))));
		string line = File.ReadAllLines(Path.Combine(Data, "DownloadedIDs.txt")).First(l => l.StartsWith("58a1c0de0000000000000002"));
		Assert.Matches(@"^58a1c0de0000000000000002\|\|/MusicAssets/58a1c0de0000000000000002Moonwalk\.unityBundle\|\|\d+\|\|0$", line);
		Assert.Equal(Data + "/MusicAssets/58a1c0de0000000000000002Moonwalk.unityBundle", ContentDownload.Instance.GetFilepathForID("58a1c0de0000000000000002"));
		Assert.Equal(Data + "/TemplateAssets/58b2c0de0000000000000025Test.unityBundle", ContentDownload.Instance.GetFilepathForID("58b2c0de0000000000000025"));

		AssetLoader loader = AssetLoader.Instance;
		Assert.Equal(new[] { "Sunrise", "Moonwalk" }, loader.musicDataList.Select(m => m.data.title));
		Assert.NotEmpty(loader.musicDataList[0].beatTimes);
		var titles = loader.templateDataList.Select(t => t.data.title).ToList();
		Assert.Equal(25, titles.Count);
		Assert.Equal(new[] { "Test", "Alien", "AppleHead", "DayOfTheDead" }, titles.Take(4));
		Assert.Equal("TeddyBoy", titles.Last());
		Assert.Empty(loader.myVideoDataList);
	}
	[Fact]
	public void AskedCameraAnswerAndHomeFadeReachTheScreens() {
		BuildScene();
		AllowCameraPlugin.Instance.AskCameraPermissions();
		AssetLoader.Instance.ClearFiles();
		AssetLoader.Instance.InitLocalFiles();
		Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.Home) || IsState(StateMachine.Instance.NoCamera), 30));
		Assert.True(IsState(StateMachine.Instance.Home));
		Engine.Run(2);

		// The menu button fades Home out over 0.2 s; OnGoMenu is posted when the tween ends, not before.
		CanvasGroup home = Find<HomeStateController>().homeView.GetComponent<CanvasGroup>();
		Assert.Equal(1f, home.alpha);
		Assert.True(Engine.Click(FindObject("MenuButton")));
		for (int i = 0; i < 4; i++) Engine.Step();
		Assert.True(IsState(StateMachine.Instance.Home));
		Assert.InRange(home.alpha, 0.01f, 0.99f);
		Engine.Run(0.2f);
		Assert.True(IsState(StateMachine.Instance.Menu));
		Assert.Equal(0f, home.alpha);
	}

	[Fact]
	public void TipsVideoEndReachesTheFullScreenPlayer() {
		BuildScene();
		var player = Find<FullScreenVideoPlayerController>();
		StateMachine.Instance.ChangeState(StateMachine.Instance.Menu);
		Engine.Run(1);
		Assert.True(Engine.Click(FindObject("TipsButton")));
		Engine.Run(1);
		Assert.True(player.videoPlayback.activeSelf);
		Assert.True(player.pauseBtn.activeSelf);
		Engine.Run(1.5f);
		Assert.True(player.videoPlayback.activeSelf);
		// tips_video.mp4's header says 3 s: its end runs the player's OnVideoFinished.
		Engine.Run(1);
		Assert.False(player.videoPlayback.activeSelf);
		Assert.False(player.pauseBtn.activeSelf);
	}
}
