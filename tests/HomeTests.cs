// From loading to Home (first load, asset loading and sorting, the new-content dialogs) and the home screen's jobs.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drives the app from a fresh or seeded data folder through loading to Home, then checks what
/// loading left on disk and in AssetLoader's lists, and exercises Home's carousels, buttons and
/// camera handling. Video seeds user video folders, CheckForNewContent runs loading up to the
/// server content check, and AssertCentred compares world-space centres. Dialog answers go into
/// NativeDialogs.Answers before the code that shows the dialog runs, one answer for each dialog, in
/// the order the dialogs appear. One test adds an entry to the shared server's seed and removes it
/// in a finally block, so later tests see the original version list.
/// </summary>
public class HomeTests : AppTest {
	/// <summary>
	/// Shortcut to the singleton so state checks read as SM.Home, SM.NoCamera and so on.
	/// </summary>
	static StateMachine SM { get { return StateMachine.Instance; } }
	/// <summary>
	/// Tpl is only a prefix: template ids are Tpl plus a two-digit number, from "01" to "25" in the
	/// checks below.
	/// </summary>
	const string Song1 = "58a1c0de0000000000000001", Song2 = "58a1c0de0000000000000002", Tpl = "58b2c0de00000000000000";

	/// <summary>
	/// Returns whether done became true within a limit of 30, the same limit the load tests pass to
	/// RunUntil directly.
	/// </summary>
	static bool Until(Func<bool> done) { return Engine.RunUntil(done, 30); }

	/// <summary>
	/// Unity fills the corners in the order bottom-left, top-left, top-right, bottom-right, so
	/// averaging corners 0 and 3 gives the centre x of the bottom edge, which is the rect's centre
	/// x when it is not rotated.
	/// </summary>
	static float CenterX(Component c) {
		var corners = new Vector3[4];
		c.GetComponent<RectTransform>().GetWorldCorners(corners);
		return (corners[0].x + corners[3].x) / 2;
	}

	// The item with this label sits in the middle of its carousel.
	static void AssertCentred(CarouselBase carousel, string label) {
		// First throws when no item has the label, so a missing item fails the test here rather
		// than at the position check.
		var item = carousel.content.GetComponentsInChildren<CarouselItemBase>().First(i => i.label.GetComponent<Text>().text == label);
		// The precision argument rounds both x values to one decimal place before comparing, which
		// absorbs small layout offsets.
		Assert.Equal(CenterX(carousel), CenterX(item), 1);
	}

	// A folder of the user's videos; without its json it is incomplete.
	void Video(string id, bool json = true) {
		string dir = Path.Combine(Data, "MyVideoAssets", id);
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "video.mp4"), "mp4");
		// The "broken" folder in the sort test is written with json false and is expected to be
		// left out of myVideoDataList.
		if (json) File.WriteAllText(Path.Combine(dir, "RawJson.json"), "{\"id\":\"" + id + "\"}");
		File.WriteAllBytes(Path.Combine(dir, "thumb.jpeg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
	}

	/// <summary>
	/// Projects to ids so that the expected order can be compared as a plain array.
	/// </summary>
	static string[] Ids(System.Collections.Generic.IEnumerable<ContentJSON> items) { return items.Select(d => d.id).ToArray(); }

	[Fact]
	public void FirstLoadCopiesAndCachesTheShippedBundlesThenLoads() {
		// Seeds a stale bundle and a stale id list; a first load must replace both rather than add
		// to them.
		Directory.CreateDirectory(Path.Combine(Data, "MusicAssets"));
		File.WriteAllText(Path.Combine(Data, "MusicAssets", "stale.unityBundle"), "old");
		File.WriteAllText(Path.Combine(Data, "DownloadedIDs.txt"), "stale");
		GoHome();
		Assert.False(File.Exists(Path.Combine(Data, "MusicAssets", "stale.unityBundle")));
		// Only the shipped bundles remain: two songs and 25 templates.
		Assert.Equal(2, Directory.GetFiles(Path.Combine(Data, "MusicAssets"), "*.unityBundle").Length);
		Assert.Equal(25, Directory.GetFiles(Path.Combine(Data, "TemplateAssets"), "*.unityBundle").Length);
		string ids = File.ReadAllText(Path.Combine(Data, "DownloadedIDs.txt"));
		Assert.DoesNotContain("stale", ids);
		Assert.Contains(Song2, ids);
		Assert.Contains(Tpl + "25", ids);
		// The expected path is built with "/" separators and the id directly followed by the song
		// name, which is why it uses concatenation instead of Path.Combine.
		Assert.Equal(Data + "/MusicAssets/" + Song2 + "Moonwalk.unityBundle", ContentDownload.Instance.GetFilepathForID(Song2));
		// With no saved order file the songs load in id order, Song1 first.
		Assert.Equal(new[] { Song1, Song2 }, Ids(AssetLoader.Instance.musicDataList.Select(m => m.data)));
		Assert.Equal(25, AssetLoader.Instance.templateDataList.Count);
	}

	// A later start posts OnLocalFilesInitFinished at once: nothing is copied, what is in the data folder loads.
	[Fact]
	public void LaterStartLoadsWhatIsThereWithoutCopying() {
		Directory.CreateDirectory(Path.Combine(Data, "MusicAssets"));
		Directory.CreateDirectory(Path.Combine(Data, "TemplateAssets"));
		// Only Song2's bundle is placed in the data folder, so the loaded lists can show that
		// nothing else was copied.
		File.Copy(Path.Combine(Application.streamingAssetsPath, "MusicAssets", Song2 + "Moonwalk.unityBundle"), Path.Combine(Data, "MusicAssets", Song2 + "Moonwalk.unityBundle"));
		BuildScene();
		NotificationCenter.DefaultCenter.PostNotification(null, "OnCameraAllowed");
		// Posting the notification directly skips the copying step that InitLocalFiles would run.
		NotificationCenter.DefaultCenter.PostNotification(null, "OnLocalFilesInitFinished");
		Assert.True(Engine.RunUntil(() => IsState(SM.Home), 30));
		Assert.Single(Directory.GetFiles(Path.Combine(Data, "MusicAssets")));
		Assert.Empty(Directory.GetFiles(Path.Combine(Data, "TemplateAssets")));
		Assert.Equal(new[] { Song2 }, Ids(AssetLoader.Instance.musicDataList.Select(m => m.data)));
		Assert.Empty(AssetLoader.Instance.templateDataList);
	}

	// Sorting by the saved order files; the user's complete video folders; no camera → NoCamera.
	[Fact]
	public void LoadSortsBySavedOrderLoadsVideosAndGoesNoCameraWithoutCamera() {
		// Each line is id||position; Song1 at 7 and Song2 at 3, so Song2 sorts first.
		File.WriteAllLines(Path.Combine(Data, "SavedMusicOrder.txt"), new[] { Song1 + "||7", Song2 + "||3" });
		// Template 25 at 0 moves to the front and 01 at 30 to the end (index 24), the line with an
		// unknown id has no effect on the order, and 02 follows 25.
		File.WriteAllLines(Path.Combine(Data, "SavedTemplateOrder.txt"), new[] { Tpl + "25||0", Tpl + "01||30", "unknown||2" });
		Video("v1");
		Video("v2");
		Video("broken", false);
		BuildScene();
		// Clearing and re-running InitLocalFiles repeats the load without posting OnCameraAllowed,
		// so loading ends in NoCamera rather than Home.
		AssetLoader.Instance.ClearFiles();
		AssetLoader.Instance.InitLocalFiles();
		Assert.True(Engine.RunUntil(() => IsState(SM.NoCamera), 30), "the app did not reach NoCamera");
		var loader = AssetLoader.Instance;
		Assert.Equal(new[] { Song2, Song1 }, Ids(loader.musicDataList.Select(m => m.data)));
		var templates = Ids(loader.templateDataList.Select(t => t.data));
		Assert.Equal(Tpl + "25", templates[0]);
		Assert.Equal(Tpl + "02", templates[1]);
		Assert.Equal(Tpl + "01", templates[24]);
		// Only the two folders with json load, v2 first.
		Assert.Equal(new[] { "v2", "v1" }, loader.myVideoDataList.Select(v => v.data.id).ToArray());
		Assert.False(Find<HomeStateController>().homeView.activeSelf);
		Assert.True(Find<NoCameraStateController>().noCameraView.activeInHierarchy);
	}

	// What the online branch of OnLocalFilesInitFinished runs: the server lists a song not copied yet.
	void CheckForNewContent() {
		BuildScene();
		var loading = Find<LoadingStateController>();
		NotificationCenter.DefaultCenter.PostNotification(null, "OnCameraAllowed");
		// Removing the loading controller's observer stops it running its own online branch when
		// local files finish, so the check runs only when called below.
		NotificationCenter.DefaultCenter.RemoveObserver(loading, "OnLocalFilesInitFinished");
		// The controller's completion handler is hooked up here by hand so that downloads
		// finishing still move loading on.
		ContentDownload.Instance.OnAllDownloadsComplete += () => Call(loading, "ContentDownload_OnAllDownloadsComplete");
		AssetLoader.Instance.ClearFiles();
		AssetLoader.Instance.InitLocalFiles();
		// The id list is written once the local files are in place; one more step lets that frame
		// finish before the check is called.
		Assert.True(Engine.RunUntil(() => File.Exists(Path.Combine(Data, "DownloadedIDs.txt")), 10));
		Engine.Step();
		Call(loading, "CheckForNewContent");
	}

	[Fact]
	public void NewContentYesDownloadsFromTheServerThenLoads() {
		// The answer goes into the queue before the dialog exists, because the check shows the
		// dialog as soon as it runs.
		NativeDialogs.Answers.Enqueue("Yes");
		CheckForNewContent();
		Assert.True(Until(() => IsState(SM.Home)), "the app did not reach Home");
		Assert.Equal(new[] { "App updates are available. Would you like to download them now?" }, NativeDialogs.Shown.ToArray());
		// The third song exists only on the server, so it must have been requested and saved
		// beside the shipped bundles.
		Assert.Contains(Server.Requests, r => r.Path == "/bundles/58a1c0de0000000000000003Starlight.unityBundle");
		Assert.True(File.Exists(Path.Combine(Data, "MusicAssets", "58a1c0de0000000000000003Starlight.unityBundle")));
		// The id list line starts with the id, then the relative bundle path, separated by ||.
		Assert.Contains(File.ReadAllLines(Path.Combine(Data, "DownloadedIDs.txt")), l => l.StartsWith("58a1c0de0000000000000003||/MusicAssets/58a1c0de0000000000000003Starlight.unityBundle||"));
		Assert.Equal(3, AssetLoader.Instance.musicDataList.Count);
	}

	[Fact]
	public void NewContentNotNowLoadsWhatIsThere() {
		NativeDialogs.Answers.Enqueue("Not now");
		// Bundle requests are counted before and after, because the server and its request log are
		// shared with other tests.
		int before = Server.Requests.Count(r => r.Path.StartsWith("/bundles/"));
		CheckForNewContent();
		Assert.True(Until(() => IsState(SM.Home)), "the app did not reach Home");
		Assert.Single(NativeDialogs.Shown);
		Assert.Equal(before, Server.Requests.Count(r => r.Path.StartsWith("/bundles/")));
		Assert.Equal(2, AssetLoader.Instance.musicDataList.Count);
	}

	// A version on the server newer than this build's 13: its dialog's Not now goes on to the content check, Yes opens the store.
	[Fact]
	public void NewAppVersionDialogGoesOnToTheContentCheckOrOpensTheStore() {
		// Reads the server's private seed dictionary through reflection to add a newer version
		// entry for this test only.
		var seed = (System.Collections.Generic.Dictionary<string, JToken>)typeof(CmsServer).GetField("seed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Server);
		JArray versions = (JArray)seed["versions"]["versions"];
		// Edits to the seed are made under a lock on the server.
		lock (Server) versions.Add(new JObject { ["version"] = 14 });
		try {
			// Two answers: the first dismisses the version dialog, the second the content dialog
			// it leads on to.
			NativeDialogs.Answers.Enqueue("Not now");
			NativeDialogs.Answers.Enqueue("Not now");
			CheckForNewContent();
			Assert.True(Until(() => IsState(SM.Home)), "the app did not reach Home");
			Assert.Equal(2, NativeDialogs.Shown.Count);
			// Index 1 is the content dialog, so the version dialog was shown first.
			Assert.Equal("App updates are available. Would you like to download them now?", NativeDialogs.Shown[1]);
			Assert.Empty(Engine.OpenedUrls);
			// With a Yes for the version dialog, a second check opens the store link and asks the
			// app to quit.
			NativeDialogs.Answers.Enqueue("Yes");
			Call(Find<LoadingStateController>(), "CheckForNewContent");
			Assert.True(Until(() => Engine.QuitRequested));
			Assert.Contains("market://details?id=com.example.musicapp", Engine.OpenedUrls);
		} finally {
			// Removes the version entry added above even when an assertion fails.
			lock (Server) versions.Last.Remove();
		}
	}

	[Fact]
	public void HomeFillsTheCarouselsWithUnlockedItemsAndSelectsTheFirst() {
		// A template is locked through the PlayerPrefs key made of its id plus "IsLocked", which
		// leaves 24 of the 25 in the carousel.
		PlayerPrefs.SetInt(Tpl + "02IsLocked", 1);
		GoHome();
		var home = Find<HomeStateController>();
		Assert.True(home.homeView.activeInHierarchy);
		Assert.Equal(24, home.templateCarousel.GetItemCount());
		Assert.Equal(2, home.musicCarousel.GetItemCount());
		var items = home.templateCarousel.content.GetComponentsInChildren<TemplateCarouselItem>();
		// The test expects the "AppleHead" label to be absent once template 02 is locked.
		Assert.DoesNotContain(items, i => i.label.GetComponent<Text>().text == "AppleHead");
		Assert.True(home.musicCarousel.IsItemSelected(0));
		AssertCentred(home.templateCarousel, "Alien");
		// The name label shows the template name, a dash and its performer count.
		Assert.Equal("Alien - 3 Performers", home.templateCarousel.selectedNameLabel.GetComponent<Text>().text);
		Assert.Equal("Sunrise", home.musicCarousel.selectedNameLabel.GetComponent<Text>().text);
	}

	[Fact]
	public void ChoosingATemplateCreatesItAndRegistersItWithTheTracker() {
		GoHome();
		var home = Find<HomeStateController>();
		var controller = Find<TemplateController>();
		// Field reads the controller's private activeTemplate; before any choice it is the Alien
		// template.
		Assert.IsType<AlienTemplate>(Field<TemplateBase>(controller, "activeTemplate"));
		var items = home.templateCarousel.content.GetComponentsInChildren<TemplateCarouselItem>();
		Engine.Click(items.First(i => i.label.GetComponent<Text>().text == "AppleHead").gameObject);
		// Runs for two seconds so that the carousel finishes scrolling to the clicked item.
		Engine.Run(2);
		var active = Field<TemplateBase>(controller, "activeTemplate");
		Assert.IsType<AppleHeadTemplate>(active);
		AssertCentred(home.templateCarousel, "AppleHead");
		Assert.True(active.gameObject.activeInHierarchy);
		// Null arrays on the template are compared as empty, because the tracker holds lists.
		Assert.Equal(active.trackedMeshes ?? new Renderer[0], Field<System.Collections.Generic.List<Renderer>>(home.tracker, "trackedMeshes"));
		Assert.Equal(active.trackedObjects ?? new GameObject[0], Field<System.Collections.Generic.List<GameObject>>(home.tracker, "trackedObjects"));
		Assert.Equal("AppleHead - 1 Performer", home.templateCarousel.selectedNameLabel.GetComponent<Text>().text);
	}

	[Fact]
	public void ChoosingASongPreviewsItThroughTheDelayMixer() {
		GoHome();
		var home = Find<HomeStateController>();
		// Position 1 is the second song in the carousel.
		var second = home.musicCarousel.content.GetComponentsInChildren<MusicCarouselItem>().First(i => i.position == 1);
		Engine.Click(second.gameObject);
		Engine.Run(1);
		var song = AssetLoader.Instance.musicDataList[1];
		Assert.Same(song, Field<MusicData>(Find<MusicController>(), "currentMusic"));
		var sources = AudioManager.Instance.GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying).ToArray();
		Assert.Single(sources);
		Assert.Same(song.MusicClip, sources[0].clip);
		Assert.Equal("Master", sources[0].outputAudioMixerGroup.name);
		// GetFloat fails when the mixer has no exposed Delay parameter, so the check needs both a
		// found parameter and the value 50.
		Assert.True(sources[0].outputAudioMixerGroup.audioMixer.GetFloat("Delay", out float delay) && delay == 50);
		Assert.Equal("Moonwalk", home.musicCarousel.selectedNameLabel.GetComponent<Text>().text);
	}

	// The camera starts once; later visits only resume feed and tracking. SwitchCamera, the badge. Gallery and Menu leave
	// through the home view's fade-out, then its notification changes the state.
	[Fact]
	public void HomeButtonsCameraAndBadge() {
		Video("v1");
		GoHome();
		var home = Find<HomeStateController>();
		var tracker = home.tracker;
		// The first visit to Home initialises the camera and turns on both the feed and tracking.
		Assert.True(tracker.cameraInitialised && tracker.cameraFeedEnabled && tracker.trackingEnabled);
		Assert.True(home.myVideosBadge.activeInHierarchy);
		Assert.Equal("1", home.myVideosBadge.transform.Find("Text").GetComponent<Text>().text);
		Engine.Click(home.rotateCameraButton);
		// One click switches the camera away from the front camera.
		Assert.False(tracker.frontCamera);
		Engine.Click(home.galleryButton);
		// The state is still Home right after the click; it changes only once the fade-out has
		// finished.
		Assert.True(IsState(SM.Home));
		Assert.True(Engine.RunUntil(() => IsState(SM.Gallery), 2));
		Assert.False(home.homeView.activeSelf);
		// Clearing these flags shows that returning from Gallery resumes the feed without
		// initialising the camera again.
		tracker.cameraInitialised = false;
		tracker.SetCameraFeedEnabled(false);
		Engine.Click(Find<GalleryStateController>().closeButton);
		Assert.True(Engine.RunUntil(() => IsState(SM.Home), 2));
		Assert.False(tracker.cameraInitialised);
		Assert.True(tracker.cameraFeedEnabled);
		// Waits for the return to Home to settle before the menu button is clicked.
		Engine.Run(1);
		Engine.Click(home.menuButton);
		Assert.True(IsState(SM.Home));
		Assert.True(Engine.RunUntil(() => IsState(SM.Menu), 2));
		Assert.False(home.homeView.activeSelf);
	}

	// The blocker popup, shown as LoadingStateController.Init's blocked branch shows it, closes through CloseBlockPopup.
	[Fact]
	public void CloseBlockPopupDestroysThePopups() {
		BuildScene();
		// Runs for 1.5 seconds so the loading screen exists before its popup is shown.
		Engine.Run(1.5f);
		var popup = Find<LoadingStateController>().blockerPopup;
		popup.SetActive(true);
		Assert.True(Engine.Click(popup.transform.Find("CloseButton").gameObject));
		// One step gives the destroy time to take effect; Unity's == overload then reports the
		// destroyed object as null.
		Engine.Step();
		Assert.True(popup == null);
	}
}
