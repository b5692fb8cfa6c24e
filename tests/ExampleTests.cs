// The app's example and test components, each run as its author ran it: alone on a GameObject "Examples"
// (or in the small object tree its fields expect), then frames, OnGUI buttons clicked with Engine.ClickGui
// and public button handlers called by message as a button's persistent call would.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using com.ixvotra.calromex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ExampleTests : AppTest {
	static T Example<T>() where T : Component { return new GameObject("Examples").AddComponent<T>(); }

	// What the run printed (Debug.Log and print go to the console).
	static string Logged(Action run) {
		TextWriter old = Console.Out;
		StringWriter w = new StringWriter();
		Console.SetOut(w);
		try { run(); } finally { Console.SetOut(old); }
		return w.ToString();
	}

	// A live copy of an object tree written as a prefab (the scene's asset format, ' for "), from an in-memory bundle.
	// Each name in wavs becomes a 10 s silent WAV beside it.
	static GameObject Build(string json, params string[] wavs) {
		MemoryStream m = new MemoryStream();
		using (ZipArchive zip = new ZipArchive(m, ZipArchiveMode.Create, true)) {
			using (StreamWriter w = new StreamWriter(zip.CreateEntry("tree.prefab").Open())) w.Write(json.Replace('\'', '"'));
			foreach (string name in wavs)
				using (BinaryWriter w = new BinaryWriter(zip.CreateEntry(name).Open())) {
					w.Write("RIFF".ToCharArray()); w.Write(36 + 80000); w.Write("WAVEfmt ".ToCharArray());
					w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
					w.Write("data".ToCharArray()); w.Write(80000); w.Write(Enumerable.Repeat((byte)128, 80000).ToArray());
				}
		}
		return (GameObject)UnityEngine.Object.Instantiate(AssetBundle.LoadFromMemory(m.ToArray()).LoadAsset("tree.prefab", typeof(GameObject)));
	}

	static GameObject Child(GameObject root, string path) { return root.transform.Find(path).gameObject; }

	[Fact]
	public void ClipboardValidatorAndNetworkExamplesReport() {
		string log = Logged(() => {
			Example<ClipboardExample>();
			Example<ValidatorExample>();
			Example<NetworkConnectivityExample>();
			Engine.Step();
		});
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
		string log = RunUntilLogged("ProfanityFilter.Initialize()");
		Assert.True(Wait(() => Server.Requests.Any(r => r.Path == "/files/profanity_list.json")));
		Assert.True(Wait(() => (log += Logged(() => ex.SendMessage("ProfanityTest"))).Contains("Does")), log);
		string[] yes = { "Lorem Cock Blah", "Lorem Ipcuntsum Blah", "Lorem IpCUNTsum Blah", "h293hb1tch0193u", "nananaf u c k e rbababa", "hohom0f00001010101", "23764mo-fo shaha aha aha ", "Lorem s.o.b. ipsum", "Lorem sh!+ ipsum", "s_h_i_t" };
		foreach (string t in yes) Assert.Contains("Does '" + t + "' contains profanity? Yes.", log);
		Assert.Contains("Does 'Lorem Ipsum Blah' contains profanity? No.", log);
		Assert.Contains("Does 'Lorem sh!b ipsum' contains profanity? No.", log);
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
		CalromexLib.InstalledApps = new HashSet<string> { "email" };
		var ex = Example<ShareExample>();
		ex.whatsappButton = new GameObject("Whatsapp");
		ex.emailButton = new GameObject("Email");
		ex.smsButton = new GameObject("SMS");
		Engine.Step();
		Assert.False(ex.whatsappButton.activeSelf);
		Assert.True(ex.emailButton.activeSelf);
		Assert.False(ex.smsButton.activeSelf);
		foreach (string m in new[] { "ShareToFacebookClicked", "ShareToTwitterClicked", "ShareToWhatsappClicked", "ShareEmailClicked", "ShareSMSClicked" }) ex.SendMessage(m);
		const string url = "https://www.youtube.com/watch?v=8nA5FJL_CoA";
		Assert.Equal(new[] { "facebook||" + url, "twitter|Share message|" + url, "whatsapp|Share message|" + url, "email|Share message|" + url + "|", "sms|Share message|" + url }, CalromexLib.Shares.ToArray());
	}

	[Fact]
	public void ThumbnailExampleDownloadsTheVideoAndShowsItsThumbnail() {
		var ex = Example<ThumbnailExample>();
		ex.outputTexture = new GameObject("Output").AddComponent<Image>();
		Engine.Step();
		ex.SendMessage("DownloadVideoAndGenerateThumbnail");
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
		Assert.True(Wait(() => File.Exists(dst)), "no muxed video");
		byte[] video = File.ReadAllBytes(Path.Combine(Data, "TestVideo.mp4")), aac = File.ReadAllBytes(Path.Combine(Data, "encAac.aac")), outp = File.ReadAllBytes(dst);
		Assert.True(File.Exists(Path.Combine(Data, "TestAudio.wav")));
		Assert.Equal(new byte[] { 0xFF, 0xF1 }, aac.Take(2).ToArray());
		Assert.Equal(video.Length + 8 + aac.Length, outp.Length);
		Assert.Equal(video, outp.Take(video.Length).ToArray());
		Assert.Equal("free", System.Text.Encoding.ASCII.GetString(outp, video.Length + 4, 4));
	}

	static string Click(string label) { return Logged(() => { Engine.ClickGui(label); Engine.Step(); }); }

	[Fact]
	public void StateMachineExampleButtonsChangeStatesAndPostNotifications() {
		Example<StateMachineExample>();
		Engine.Step();
		string log = Click("Change to Home state");
		Assert.True(IsState(StateMachine.Instance.Home));
		Assert.Contains("Loading exit!", log);
		Assert.Contains("Home enter, previous state: State: Loading", log);
		log = Click("Change to loading state");
		Assert.True(IsState(StateMachine.Instance.Loading));
		Assert.Contains("Home exit!", log);
		Assert.Contains("Loading enter!", log);
		Assert.Contains("Received test notification", Click("Send test notification"));
		Assert.Contains("This Is Dynamic Data", Click("Send test notification with data"));
		Assert.Contains("This is typed dynamic data", Click("Send test notification with typed data"));
		log = Click("Run notification performance test");
		Assert.Contains("Adding: 10000 observers took: ", log);
		Assert.Contains("Posting: 10000 notifications took: ", log);
	}

	static bool Wait(Func<bool> done, float seconds = 15) { return Engine.RunUntil(done, seconds); }

	// Frames until the console shows the text (printed by any thread); what was printed on the way.
	static string RunUntilLogged(string text) {
		TextWriter old = Console.Out;
		StringWriter w = new StringWriter();
		Console.SetOut(w);
		Func<string> log = () => { lock (Console.Out) return w.ToString(); };
		try { Wait(() => log().Contains(text)); } finally { Console.SetOut(old); }
		return log();
	}

	[Fact]
	public void CmsRequestTestsListsCheckAndDownloadFromTheServer() {
		var ex = Example<CMSRequestTests>();
		Engine.Step();
		Engine.ClickGui("Get Audio List");
		string log = RunUntilLogged("Starlight");
		Assert.Contains("Sunrise", log);
		Assert.Contains("Moonwalk", log);
		Engine.ClickGui("Get Template List");
		log = RunUntilLogged("PuzzleV2_Prototype");
		Assert.Contains("Alien", log);
		Engine.ClickGui("Get Hot Videos");
		Assert.Contains("HELLO LIST", RunUntilLogged("HELLO LIST"));
		Engine.ClickGui("Is missing Audio?");
		Assert.True(Wait(() => Field<bool>(ex, "isMissing")));
		Engine.ClickGui("Download Missing Assets");
		Engine.Step();
		Assert.Equal("Downloading...", Field<string>(ex, "status"));
		Assert.True(Wait(() => Field<string>(ex, "status") == "Finished!", 60), "downloads did not finish");
		Assert.True(File.Exists(Path.Combine(Data, "MusicAssets", "58a1c0de0000000000000003Starlight.unityBundle")));
		Assert.True(File.Exists(Path.Combine(Data, "TemplateAssets", "58b2c0de0000000000000001Alien.unityBundle")));
		Engine.ClickGui("Is missing templates?");
		Engine.ClickGui("Is missing Audio?");
		Assert.True(Wait(() => !Field<bool>(ex, "isMissing")));
	}

	[Fact]
	public void CmsRequestTestsUploadsEditsAndDeletesItsVideo() {
		// The record's files are the author's Windows paths: here names in the working folder.
		string video = "C:\\Users\\Tester\\Downloads\\big_buck_bunny.mp4", mask = "C:\\Users\\Tester\\Downloads\\faceMesh.png";
		File.WriteAllBytes(video, new byte[] { 1, 2, 3 });
		File.WriteAllBytes(mask, new byte[] { 4, 5 });
		try {
			var ex = Example<CMSRequestTests>();
			Engine.Step();
			Engine.ClickGui("Upload video");
			Assert.Contains("Receiverd vid upload id: ", RunUntilLogged("Receiverd vid upload id: "));
			string id = Field<MyVideoData>(ex, "videoUploaded").data.id;
			Assert.False(string.IsNullOrEmpty(id));
			Assert.Contains(Server.Requests, r => r.Method == "POST" && r.Path == "/videos/" && r.Form["userContact"] == "TestUser");
			Engine.ClickGui("Edit video");
			Assert.Contains("Modified appear on tv", RunUntilLogged("Modified appear on tv"));
			Assert.Contains(Server.Requests, r => r.Path == "/videos/" + id + "/ontv");
			Engine.ClickGui("Delete Video");
			Assert.Contains("Deleted video", RunUntilLogged("Deleted video"));
			Assert.Null(Field<MyVideoData>(ex, "videoUploaded"));
			Assert.True(Wait(() => Server.Requests.Any(r => r.Path == "/videos/" + id + "/remove")));
		} finally {
			File.Delete(video);
			File.Delete(mask);
		}
	}

	[Fact]
	public void AudioManagerTestStepsThroughItsClips() {
		var clips = Build("{'name':'Clips','components':[{'type':'AudioManagerTest','musicClipsList':['m0.wav','m1.wav','m2.wav'],'soundsClipsList':['s0.wav','s1.wav']}]}", "m0.wav", "m1.wav", "m2.wav", "s0.wav", "s1.wav").GetComponent<AudioManagerTest>();
		var ex = Example<AudioManagerTest>();
		ex.musicClipsList = clips.musicClipsList;
		ex.soundsClipsList = clips.soundsClipsList;
		Engine.Step();
		Func<string[]> playing = () => AudioManager.Instance.GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying).Select(s => s.clip.name).OrderBy(n => n).ToArray();
		ex.PlayNextMusic();
		Engine.Run(1);
		Assert.Equal(new[] { "m1" }, playing());
		ex.PlayNextMusicLoop();
		ex.PlayNextSound();
		Engine.Run(1);
		Assert.Equal(new[] { "m2", "s1" }, playing());
		ex.PlayNextMusic();
		ex.PlayNextSoundIsolated();
		Engine.Run(1);
		Assert.Equal(new[] { "m0", "s0" }, playing());
		ex.StopMusic();
		Engine.Run(1);
		Assert.Equal(new[] { "s0" }, playing());
		ex.PlayNextSound();
		ex.StopAll();
		Engine.Run(1);
		Assert.Empty(playing());
	}

	[Fact]
	public void CarouselViewTestFillsTheCarouselAndLogsSelections() {
		GameObject tree = Build("{'name':'Canvas','components':[{'type':'RectTransform','sizeDelta':[1080,600]}],'children':[" +
			"{'name':'Carousel','components':[{'type':'RectTransform','sizeDelta':[300,300]},{'type':'CustomScrollRect','content':'Carousel/Content'},{'type':'CarouselView','content':'Carousel/Content'}]," +
			"'children':[{'name':'Content','components':[{'type':'RectTransform'}]}]}]}");
		var ex = Example<CarouselViewTest>();
		ex.carouselView = tree.GetComponentInChildren<CarouselView>();
		Engine.Step();
		Transform content = ex.carouselView.content.transform;
		Assert.Equal(12, content.childCount);
		Assert.Equal("Item 3", content.GetChild(3).gameObject.GetComponentInChildren<Text>().text);
		string log = Logged(() => { Engine.Click(content.GetChild(3).gameObject); Engine.Run(2); });
		Assert.Contains("HandleCarouselSelectionWithName :EventName 3", log);
		Assert.True(ex.carouselView.IsItemSelected(3));
	}

	[Fact]
	public void ScrollScaleTestSizesItemsByTheirDistanceFromTheCentre() {
		Func<string, int, string> item = (n, x) => "{'name':'" + n + "','components':[{'type':'RectTransform','anchoredPosition':[" + x + ",0]},{'type':'ScrollTestItem','image':'Examples/Content/" + n + "/Image'}]," +
			"'children':[{'name':'Image','components':[{'type':'RectTransform','sizeDelta':[100,100]}]}]}";
		GameObject tree = Build("{'name':'Canvas','components':[{'type':'RectTransform','sizeDelta':[1080,600]}],'children':[" +
			"{'name':'Examples','components':[{'type':'RectTransform','sizeDelta':[200,200]},{'type':'CustomScrollRect','content':'Examples/Content'},{'type':'ScrollScaleTest','content':'Examples/Content','itemWidth':200}]," +
			"'children':[{'name':'Content','components':[{'type':'RectTransform','sizeDelta':[480,200]}],'children':[" + item("A", -200) + "," + item("B", 0) + "," + item("C", 200) + "]}]}]}");
		Engine.Step();
		var scroll = tree.GetComponentInChildren<CustomScrollRect>();
		Func<string, float> size = n => tree.transform.Find("Examples/Content/" + n + "/Image").GetComponent<RectTransform>().sizeDelta.x;
		Func<float, float[]> at = x => { scroll.normalizedPosition = new Vector2(x, 0f); Engine.Step(); return new[] { size("A"), size("B"), size("C") }.Select(v => (float)Math.Round(v, 2)).ToArray(); };
		// Three items 200 wide: the centre is at x -140 at the start, 140 at the end and 0 in the middle.
		Assert.Equal(new[] { 95.5f, 89.5f, 74.5f }, at(0f));
		Assert.Equal(new[] { 74.5f, 89.5f, 95.5f }, at(1f));
		Assert.Equal(new[] { 85f, 100f, 85f }, at(0.5f));
	}

	[Fact]
	public void VideoTestGuiButtonsDriveTheScenesRecorder() {
		BuildScene();
		Capture capture = Find<Capture>();
		Example<VideoTestGUI>();
		Engine.Step();
		Click("Start Recording");
		Assert.True(capture.isRecording);
		Engine.Run(1);
		Click("Pause Recording");
		Engine.Run(1);
		Click("Resume Recording");
		Engine.Run(1);
		string log = Click("Stop Recording");
		Assert.False(capture.isRecording);
		Assert.Contains("Capture: wrote " + Data + "/MyVideoAssets/Video_", log);
		Assert.Contains("(2.07 s)", log);  // the paused second is not recorded
		Assert.Single(Directory.GetFiles(Path.Combine(Data, "MyVideoAssets"), "*.mp4"));
	}

	[Fact]
	public void DebugMenuSwitchesPanels() {
		string panel = "'components':[{'type':'RectTransform','anchoredPosition':[606,0]},{'type':'MenuPanel','backButton':'{0}/Back'}],'children':[{'name':'Back','components':[{'type':'Button'}]}]";
		GameObject menu = Build("{'name':'Menu','components':[{'type':'RectTransform'},{'type':'MenuController','mainMenuPanel':'Main','textTestPanel':'Text','imageTestPanel':'Image'," +
			"'captureTestPanel':'Capture','carouselTestPanel':'Carousel','textTestBtn':'Main/TextBtn','carouselTestBtn':'Main/CarouselBtn','imageTestBtn':'Main/ImageBtn','captureTestBtn':'Main/CaptureBtn'}],'children':[" +
			"{'name':'Main','components':[{'type':'RectTransform'},{'type':'MenuPanel'}],'children':[{'name':'TextBtn','components':[{'type':'Button'}]},{'name':'CarouselBtn','components':[{'type':'Button'}]}," +
			"{'name':'ImageBtn','components':[{'type':'Button'}]},{'name':'CaptureBtn','components':[{'type':'Button'}]}]}," +
			"{'name':'Text'," + panel.Replace("{0}", "Text") + "},{'name':'Image'," + panel.Replace("{0}", "Image") + "},{'name':'Carousel'," + panel.Replace("{0}", "Carousel") + "}," +
			"{'name':'Capture','components':[{'type':'RectTransform','anchoredPosition':[606,0]},{'type':'CapturePanel','backButton':'Capture/Back','trackedHeadModel':'Head','renderCameras':['Cam1','Cam2'],'tracker':'Tracker'}]," +
			"'children':[{'name':'Back','components':[{'type':'Button'}]}]}," +
			"{'name':'Head','active':false},{'name':'Cam1','components':[{'type':'Camera'}]},{'name':'Cam2','components':[{'type':'Camera'}]},{'name':'Tracker','components':[{'type':'Tracker'}]}]}");
		menu.name = "Examples";
		Engine.Step();
		Func<string, Vector2> at = n => Child(menu, n).GetComponent<RectTransform>().anchoredPosition;
		Assert.True(Engine.Click(Child(menu, "Main/TextBtn")));
		Engine.Run(1);
		Assert.Equal(new Vector2(-606, 0), at("Main"));
		Assert.Equal(Vector2.zero, at("Text"));
		Assert.True(Engine.Click(Child(menu, "Text/Back")));
		Engine.Run(1);
		Assert.Equal(Vector2.zero, at("Main"));
		Assert.Equal(new Vector2(-606, 0), at("Text"));
		Assert.True(Engine.Click(Child(menu, "Main/CaptureBtn")));
		Engine.Run(1);
		Assert.Equal(Vector2.zero, at("Capture"));
		var capture = menu.GetComponentInChildren<CapturePanel>();
		capture.StartTrackingPressed();
		Assert.True(Child(menu, "Head").activeSelf);
		Assert.True(menu.GetComponentInChildren<Tracker>().trackingEnabled);
		Assert.True(Engine.Click(Child(menu, "Capture/Back")));
		Engine.Run(1);
		Assert.Equal(new Vector3(101, 0, 0), Child(menu, "Cam1").transform.localPosition);
		Assert.Equal(new Vector3(101, 0, 0), Child(menu, "Cam2").transform.localPosition);
		Assert.Equal(Vector2.zero, at("Main"));
		capture.StopTrackingPressed();
		Assert.False(Child(menu, "Head").activeSelf);
		Assert.False(menu.GetComponentInChildren<Tracker>().trackingEnabled);
	}

	[Fact]
	public void SeeMoreLinkButtonOpensTheTourPage() {
		Example<SeeMoreLinkButton>().SendMessage("ButtonClicked");
		Assert.Equal(new[] { "http://www.tourinfo.example/tour" }, Engine.OpenedUrls.ToArray());
	}

	[Fact]
	public void DeviceHelperReportsTraitsAndRecordingResolution() {
		int sdk = android.os.Build.VERSION.SDK_INT;
		try {
			DeviceHelper helper = DeviceHelper.Instance;
			CalromexLib.DeviceYear = 2013;
			Assert.True(helper.IsLowEndDevice());
			CalromexLib.DeviceYear = 2014;
			Assert.False(helper.IsLowEndDevice());
			// A 1080x1920 portrait screen: the width follows the screen's ratio, 0.5625.
			Assert.True(helper.IsTabletDevice());
			Assert.False(helper.IsIPhone5Family());
			DeviceResolution r = helper.GetRecordResolution();
			Assert.Equal(new[] { 405, 720, 405, 720 }, new[] { r.camWidth, r.camHeight, r.vidWidth, r.vidHeight });
			android.os.Build.VERSION.SDK_INT = 20;
			r = helper.GetRecordResolution();
			Assert.Equal(new[] { 304, 540, 304, 540 }, new[] { r.camWidth, r.camHeight, r.vidWidth, r.vidHeight });
		} finally {
			android.os.Build.VERSION.SDK_INT = sdk;
		}
	}
}
