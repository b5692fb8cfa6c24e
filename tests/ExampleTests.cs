// The app's example and test components, each run as its author ran it: in the objects of its own scene (MainScene.Example,
// as the start runs it), then frames, OnGUI buttons clicked with Engine.ClickGui
// and public button handlers called by message as a button's persistent call would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.ixvotra.calromex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test builds one example's scene with MainScene.Example and then asserts on three kinds of
/// evidence: what was printed to the console, what CalromexLib recorded, and which requests reached
/// the content server. Several helpers here swap Console.Out. The assembly-wide setting in AppTest
/// that disables parallel test runs keeps two tests from swapping it at the same time.
/// </summary>
public class ExampleTests : AppTest {
	/// <summary>
	/// MainScene.Example returns the root GameObject of the example's scene, and GetComponent only
	/// looks at that root. The example's component must therefore sit on the root itself; if it
	/// does not, the result is null and the test fails the first time it is used.
	/// </summary>
	static T Example<T>() where T : Component { return MainScene.Example(typeof(T)).GetComponent<T>(); }

	// What the run printed (Debug.Log and print go to the console).
	static string Logged(Action run) {
		// The previous writer is kept and restored in finally. A failing assertion or exception
		// inside run therefore still leaves Console.Out pointing back at the real console for the
		// next test.
		TextWriter old = Console.Out;
		StringWriter w = new StringWriter();
		Console.SetOut(w);
		try { run(); } finally { Console.SetOut(old); }
		return w.ToString();
	}

	/// <summary>
	/// Transform.Find takes a slash-separated path relative to root, such as "Main/CarouselButton".
	/// A wrong path gives null, and the .gameObject access then throws, so the test fails at that
	/// lookup.
	/// </summary>
	static GameObject Child(GameObject root, string path) { return root.transform.Find(path).gameObject; }

	[Fact]
	public void ClipboardValidatorAndNetworkExamplesReport() {
		// All three examples are created inside one capture. The Step lets their first-frame code
		// run and print before the capture ends.
		string log = Logged(() => {
			Example<ClipboardExample>();
			Example<ValidatorExample>();
			Example<NetworkConnectivityExample>();
			Engine.Step();
		});
		// AppTest resets Clipboard to null before every test, so this value can only have been
		// written by ClipboardExample in this run.
		Assert.Equal("Test Message", CalromexLib.Clipboard);
		Assert.Contains("CalromexLib toast: Copy to clipboard successful!", log);
		// The pattern is an e-mail address pattern: none of the sample numbers passes it.
		foreach (string n in new[] { "07700900123", "02079460123", "9284787248", "8987987987987", "97979a97979", "aaaaaaaaaaa", "77777777777", "+447700900456" })
			Assert.Contains("Is " + n + " a valid UK phone number? False", log);
		Assert.Contains("Network Connectivity: NoConnection", log);
	}

	[Fact]
	public void ProfanityFilterChecksTextAgainstTheDownloadedList() {
		var ex = Example<ProfanityFilterExample>();
		// Before the list has arrived no text is flagged.
		Assert.Contains("Does 'Lorem Cock Blah' contains profanity? No.", Logged(() => ex.SendMessage("ProfanityTest")));
		// RunUntilLogged waits up to Wait's default 15 seconds for the initialization line, which
		// may be printed from another thread. The request check then confirms the list was fetched
		// from the content server.
		string log = RunUntilLogged("ProfanityFilter.Initialize()");
		Assert.True(Wait(() => Server.Requests.Any(r => r.Path == "/files/profanity_list.json")));
		// The example's message is sent again on every check until a "Yes" appears, because the
		// list may be ready some frames after the request. log keeps the last capture and doubles
		// as the failure message on timeout.
		Assert.True(Wait(() => (log = Logged(() => ex.SendMessage("ProfanityTest"))).Contains("Yes")), log);
		string[] yes = { "Lorem Cock Blah", "Lorem Ipcuntsum Blah", "Lorem IpCUNTsum Blah", "h293hb1tch0193u", "nananaf u c k e rbababa", "hohom0f00001010101", "23764mo-fo shaha aha aha ", "Lorem s.o.b. ipsum", "Lorem sh!+ ipsum", "s_h_i_t" };
		// Each of these texts must be flagged once the list is loaded. They include mixed case,
		// letters split by spaces or underscores, digits or symbols in place of letters, and words
		// buried inside other text.
		foreach (string t in yes) Assert.Contains("Does '" + t + "' contains profanity? Yes.", log);
		Assert.Contains("Does 'Lorem Ipsum Blah' contains profanity? No.", log);
		Assert.Contains("Does 'Lorem sh!b ipsum' contains profanity? No.", log);
		// The list's "a$$" is matched as written, not as two end anchors.
		Assert.True(Calromex.ProfanityFilter.ContainsProfanity("Lorem a$$ ipsum"));
		Assert.False(Calromex.ProfanityFilter.ContainsProfanity("Lorem ipsum sofa"));
	}

	[Fact]
	public void PushNotificationExampleInitializesAndSendsToThisDevice() {
		string log = Logged(() => {
			var ex = Example<PushNotificationExample>();
			Engine.Step();
			ex.SendMessage("OnNotificationButtonTouched");
		});
		Assert.Contains("OneSignal: init app YOUR_ONESIGNAL_APP_ID", log);
		Assert.Contains("Posting test notification now.", log);
		Assert.Contains("\"contents\":{\"en\":\"Calromex test notification\"}", log);
		Assert.Contains("Push notification posted successful!", log);
		Assert.Contains("\"recipients\":1", log);
	}

	[Fact]
	public void ShareExampleHidesMissingTargetsAndSharesToEach() {
		// Only "email" is installed here, replacing AppTest's default of email and sms. The
		// example must therefore hide the WhatsApp and SMS buttons and keep the email button.
		CalromexLib.InstalledApps = new HashSet<string> { "email" };
		var ex = Example<ShareExample>();
		Engine.Step();
		Assert.False(ex.whatsappButton.activeSelf);
		Assert.True(ex.emailButton.activeSelf);
		Assert.False(ex.smsButton.activeSelf);
		// Every handler is sent by name, including those whose buttons are hidden.
		// CalromexLib.Shares records one entry per share, with the target, message and link joined
		// by '|'.
		foreach (string m in new[] { "ShareToFacebookClicked", "ShareToTwitterClicked", "ShareToWhatsappClicked", "ShareEmailClicked", "ShareSMSClicked" }) ex.SendMessage(m);
		const string url = "https://www.youtube.com/watch?v=8nA5FJL_CoA";
		// The expected entries show how the targets differ: facebook goes out with an empty
		// message, and email carries one extra empty field at the end.
		Assert.Equal(new[] { "facebook||" + url, "twitter|Share message|" + url, "whatsapp|Share message|" + url, "email|Share message|" + url + "|", "sms|Share message|" + url }, CalromexLib.Shares.ToArray());
	}

	[Fact]
	public void ThumbnailExampleDownloadsTheVideoAndShowsItsThumbnail() {
		var ex = Example<ThumbnailExample>();
		Engine.Step();
		ex.SendMessage("DownloadVideoAndGenerateThumbnail");
		// The sprite is set only at the end of the chain of download, save and thumbnail. After it
		// appears, the request, the non-empty mp4 and the jpeg beside it are all checked.
		Assert.True(Wait(() => ex.outputTexture.overrideSprite != null), "no thumbnail shown");
		Assert.Contains(Server.Requests, r => r.Path == "/files/sample_video.mp4");
		Assert.True(new FileInfo(Path.Combine(Data, "sample_video.mp4")).Length > 0);
		Assert.True(File.Exists(Path.Combine(Data, "sample_video.jpeg")));
		Texture2D tex = ex.outputTexture.overrideSprite.texture;
		Assert.Equal(new[] { 512, 512 }, new[] { tex.width, tex.height });
	}

	[Fact]
	public void AudioMuxerExampleEncodesThenMuxesTheDownloads() {
		Example<AudioMuxerExample>();
		string dst = Path.Combine(Data, "dstVideo.mp4");
		// The muxed file is the last step, so it is waited for first. The two downloads and the
		// encoded AAC built from them must then already be on disk.
		Assert.True(Wait(() => File.Exists(dst)), "no muxed video");
		Assert.True(File.Exists(Path.Combine(Data, "TestVideo.mp4")) && File.Exists(Path.Combine(Data, "TestAudio.wav")) && File.Exists(Path.Combine(Data, "encAac.aac")));
	}

	/// <summary>
	/// Clicks an OnGUI button by its label and steps one frame so its handlers run, then returns
	/// what they printed.
	/// </summary>
	static string Click(string label) { return Logged(() => { Engine.ClickGui(label); Engine.Step(); }); }

	[Fact]
	public void StateMachineExampleButtonsChangeStatesAndPostNotifications() {
		Example<StateMachineExample>();
		Engine.Step();
		string log = Click("Change to Home state");
		Assert.True(IsState(StateMachine.Instance.Home));
		Assert.Contains("Loading exit!", log);
		// The old state's exit is printed before the new state's enter, and the enter handler
		// receives the previous state as the text "State: Loading".
		Assert.Contains("Home enter, previous state: State: Loading", log);
		log = Click("Change to loading state");
		Assert.True(IsState(StateMachine.Instance.Loading));
		Assert.Contains("Home exit!", log);
		Assert.Contains("Loading enter!", log);
		Assert.Contains("Received test notification", Click("Send test notification"));
		Assert.Contains("This Is Dynamic Data", Click("Send test notification with data"));
		Assert.Contains("This is typed dynamic data", Click("Send test notification with typed data"));
		log = Click("Run notification performance test");
		// Only the counts are checked, because the printed times change from run to run.
		Assert.Contains("Adding: 10000 observers took: ", log);
		Assert.Contains("Posting: 10000 notifications took: ", log);
	}

	/// <summary>
	/// Returns false on timeout instead of throwing, so every caller asserts on the result. The
	/// default wait is 15 seconds.
	/// </summary>
	static bool Wait(Func<bool> done, float seconds = 15) { return Engine.RunUntil(done, seconds); }

	// Frames until the console shows the text (printed by any thread); what was printed on the way.
	static string RunUntilLogged(string text) {
		TextWriter old = Console.Out;
		StringWriter w = new StringWriter();
		Console.SetOut(w);
		// The captured text is read under a lock on Console.Out. Writers from other threads may
		// print while frames run, and this keeps the reads serialized with code that locks the
		// same writer.
		Func<string> log = () => { lock (Console.Out) return w.ToString(); };
		// If the text never appears, Wait gives up after 15 seconds and everything printed is
		// still returned. The caller's Contains assertion then fails and shows the full log.
		try { Wait(() => log().Contains(text)); } finally { Console.SetOut(old); }
		return log();
	}

	[Fact]
	public void CmsRequestTestsListsCheckAndDownloadFromTheServer() {
		var ex = Example<CMSRequestTests>();
		Engine.Step();
		Engine.ClickGui("Get Audio List");
		// Each GUI button starts one request. The wait covers a single name from the response, and
		// the other names must appear in the same printed output.
		string log = RunUntilLogged("Starlight");
		Assert.Contains("Sunrise", log);
		Assert.Contains("Moonwalk", log);
		Engine.ClickGui("Get Template List");
		log = RunUntilLogged("PuzzleV2_Prototype");
		Assert.Contains("Alien", log);
		Engine.ClickGui("Get Hot Videos");
		Assert.Contains("HELLO LIST", RunUntilLogged("HELLO LIST"));
		Engine.ClickGui("Is missing Audio?");
		// Field reads the example's private isMissing flag. Every test starts with a fresh, empty
		// data folder, so the check is expected to report missing assets.
		Assert.True(Wait(() => Field<bool>(ex, "isMissing")));
		Engine.ClickGui("Download Missing Assets");
		Engine.Step();
		Assert.Equal("Downloading...", Field<string>(ex, "status"));
		// One step after the click the status already reads "Downloading...". Reaching "Finished!"
		// is given 60 seconds, four times the default wait.
		Assert.True(Wait(() => Field<string>(ex, "status") == "Finished!", 60), "downloads did not finish");
		// Downloaded bundles land in MusicAssets and TemplateAssets, each named by its id followed
		// by its name.
		Assert.True(File.Exists(Path.Combine(Data, "MusicAssets", "58a1c0de0000000000000003Starlight.unityBundle")));
		Assert.True(File.Exists(Path.Combine(Data, "TemplateAssets", "58b2c0de0000000000000001Alien.unityBundle")));
	}

	[Fact]
	public void CmsRequestTestsUploadsEditsAndDeletesItsVideo() {
		var ex = Example<CMSRequestTests>();
		Engine.Step();
		Engine.ClickGui("Upload video");
		Assert.Contains("Receiverd vid upload id: ", RunUntilLogged("Receiverd vid upload id: "));
		// The private videoUploaded field holds the server's reply. Its id is then used in the
		// edit and delete request paths.
		string id = Field<MyVideoData>(ex, "videoUploaded").data.id;
		Assert.False(string.IsNullOrEmpty(id));
		Assert.Contains(Server.Requests, r => r.Method == "POST" && r.Path == "/videos/" && r.Form["userContact"] == "TestUser");
		Engine.ClickGui("Edit video");
		Assert.Contains("Modified appear on tv", RunUntilLogged("Modified appear on tv"));
		Assert.Contains(Server.Requests, r => r.Path == "/videos/" + id + "/ontv");
		Engine.ClickGui("Delete Video");
		Assert.Contains("Deleted video", RunUntilLogged("Deleted video"));
		// Deleting sets videoUploaded to null. The remove request is checked with a wait because
		// it may reach the server after the log line is printed.
		Assert.Null(Field<MyVideoData>(ex, "videoUploaded"));
		Assert.True(Wait(() => Server.Requests.Any(r => r.Path == "/videos/" + id + "/remove")));
	}

	[Fact]
	public void AudioManagerTestStepsThroughItsClips() {
		var ex = Example<AudioManagerTest>();
		Engine.Step();
		// The two shipped songs are both lists: each playing clip by its index, music played with PlayNextMusicLoop looping.
		Func<string[]> playing = () => AudioManager.Instance.GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying).Select(s => Array.IndexOf(ex.musicClipsList, s.clip) + (s.loop ? " loop" : "")).OrderBy(n => n).ToArray();
		// The calls step through the clip list: first music on clip 1, then looped music on clip 0
		// alongside a sound on clip 1. After PlayNextSoundIsolated, clip 1 no longer plays and
		// clip 0 plays unlooped next to the loop. StopMusic leaves only that sound, and StopAll
		// silences everything.
		ex.PlayNextMusic();
		Engine.Run(1);
		Assert.Equal(new[] { "1" }, playing());
		ex.PlayNextMusicLoop();
		ex.PlayNextSound();
		Engine.Run(1);
		Assert.Equal(new[] { "0 loop", "1" }, playing());
		ex.PlayNextSoundIsolated();
		Engine.Run(1);
		Assert.Equal(new[] { "0", "0 loop" }, playing());
		ex.StopMusic();
		Engine.Run(1);
		Assert.Equal(new[] { "0" }, playing());
		ex.PlayNextSound();
		ex.StopAll();
		Engine.Run(1);
		Assert.Empty(playing());
	}

	[Fact]
	public void CarouselViewTestFillsTheCarouselAndLogsSelections() {
		var ex = Example<CarouselViewTest>();
		Engine.Step();
		Transform content = ex.carouselView.content.transform;
		// Twelve items are added, and each child's index matches the number in its label.
		Assert.Equal(12, content.childCount);
		Assert.Equal("Item 3", content.GetChild(3).gameObject.GetComponentInChildren<Text>().text);
		// Two seconds of frames let the snap to item 3 finish; a snap lasts at most one second,
		// its normalized distance. The selection handler then logs the item's event name.
		string log = Logged(() => { Engine.Click(content.GetChild(3).gameObject); Engine.Run(2); });
		Assert.Contains("HandleCarouselSelectionWithName :EventName 3", log);
		Assert.True(ex.carouselView.IsItemSelected(3));
	}

	[Fact]
	public void ScrollScaleTestSizesItemsByTheirDistanceFromTheCentre() {
		GameObject tree = MainScene.Example(typeof(ScrollScaleTest));
		Engine.Step();
		var scroll = tree.GetComponent<CustomScrollRect>();
		Func<string, float> size = n => tree.transform.Find("Content/" + n + "/Image").GetComponent<RectTransform>().sizeDelta.x;
		// Setting normalizedPosition and stepping one frame lets the scaler run. Rounding to two
		// places absorbs float noise.
		Func<float, float[]> at = x => { scroll.normalizedPosition = new Vector2(x, 0f); Engine.Step(); return new[] { size("A"), size("B"), size("C") }.Select(v => (float)Math.Round(v, 2)).ToArray(); };
		// Three items 200 wide: the centre is at x -140 at the start, 140 at the end and 0 in the middle.
		Assert.Equal(new[] { 95.5f, 89.5f, 74.5f }, at(0f));
		Assert.Equal(new[] { 74.5f, 89.5f, 95.5f }, at(1f));
		// In the middle, B is centred at the full 100, while A and C are equally far out and share
		// 85. The start and end positions give mirrored sizes.
		Assert.Equal(new[] { 85f, 100f, 85f }, at(0.5f));
	}

	[Fact]
	public void VideoTestGuiButtonsDriveTheScenesRecorder() {
		Capture capture = Example<VideoTestGUI>().gameObject.GetComponentInChildren<Capture>();
		Engine.Step();
		// isRecording changes as soon as start or stop is clicked. Pause and resume are each
		// followed by a second of frames.
		Click("Start Recording");
		Assert.True(capture.isRecording);
		Engine.Run(1);
		Click("Pause Recording");
		Engine.Run(1);
		Click("Resume Recording");
		Engine.Run(1);
		Click("Stop Recording");
		Assert.False(capture.isRecording);
		// The data folder is fresh for every test, so Single fails on both a missing recording and
		// an extra one.
		Assert.Single(Directory.GetFiles(Path.Combine(Data, "MyVideoAssets"), "Video_*.mp4"));
	}

	[Fact]
	public void DebugMenuSwitchesPanels() {
		GameObject menu = MainScene.Example(typeof(MenuController));
		Engine.Step();
		Func<string, Vector2> at = n => Child(menu, n).GetComponent<RectTransform>().anchoredPosition;
		Assert.True(Engine.Click(Child(menu, "Main/CarouselButton")));
		Engine.Run(1);
		// Panels slide by anchoredPosition. After a second of frames the panel that was left sits
		// at x -606 and the shown panel sits at zero.
		Assert.Equal(new Vector2(-606, 0), at("Main"));
		Assert.Equal(Vector2.zero, at("Carousel"));
		Assert.True(Engine.Click(Child(menu, "Carousel/Back")));
		Engine.Run(1);
		Assert.Equal(Vector2.zero, at("Main"));
		Assert.Equal(new Vector2(-606, 0), at("Carousel"));
		Assert.True(Engine.Click(Child(menu, "Main/CaptureButton")));
		Engine.Run(1);
		Assert.Equal(Vector2.zero, at("Capture"));
		var capture = menu.GetComponentInChildren<CapturePanel>();
		// The tracking handler is called directly. It shows Head and enables the Tracker.
		capture.StartTrackingPressed();
		Assert.True(Child(menu, "Head").activeSelf);
		Assert.True(menu.GetComponentInChildren<Tracker>().trackingEnabled);
		Assert.True(Engine.Click(Child(menu, "Capture/Back")));
		Engine.Run(1);
		Assert.Equal(new Vector3(101, 0, 0), Child(menu, "Cam1").transform.localPosition);
		Assert.Equal(new Vector3(101, 0, 0), Child(menu, "Cam2").transform.localPosition);
		Assert.Equal(Vector2.zero, at("Main"));
		// Stopping still works after the capture panel has been left: it hides Head and turns
		// tracking off.
		capture.StopTrackingPressed();
		Assert.False(Child(menu, "Head").activeSelf);
		Assert.False(menu.GetComponentInChildren<Tracker>().trackingEnabled);
	}

	[Fact]
	public void DeviceHelperReportsTraitsAndRecordingResolution() {
		// SDK_INT is static and shared by all tests, so it is saved here and restored in finally
		// even when an assertion fails.
		int sdk = android.os.Build.VERSION.SDK_INT;
		try {
			DeviceHelper helper = DeviceHelper.Instance;
			CalromexLib.DeviceYear = 2013;
			// The low-end limit lies between these years: 2013 counts as low-end and 2014 does
			// not.
			Assert.True(helper.IsLowEndDevice());
			CalromexLib.DeviceYear = 2014;
			Assert.False(helper.IsLowEndDevice());
			// A 1080x1920 portrait screen: the width follows the screen's ratio, 0.5625.
			Assert.True(helper.IsTabletDevice());
			Assert.False(helper.IsIPhone5Family());
			DeviceResolution r = helper.GetRecordResolution();
			// At the current SDK level the height is 720, and the width is 720 × 0.5625 = 405.
			Assert.Equal(new[] { 405, 720, 405, 720 }, new[] { r.camWidth, r.camHeight, r.vidWidth, r.vidHeight });
			android.os.Build.VERSION.SDK_INT = 20;
			r = helper.GetRecordResolution();
			// At SDK 20 the height drops to 540, and 540 × 0.5625 = 303.75, which comes out as
			// 304.
			Assert.Equal(new[] { 304, 540, 304, 540 }, new[] { r.camWidth, r.camHeight, r.vidWidth, r.vidHeight });
		} finally {
			android.os.Build.VERSION.SDK_INT = sdk;
		}
	}
}
