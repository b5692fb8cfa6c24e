// Recording a video, begun behind GoCountdown's date check: countdown, recording, finished, appear on TV, upload.
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test starts from Home through the helpers below and drives the state machine from Countdown
/// to Recording, then RecordingFinished, then Upload or Home. It checks the files written under
/// Data and the notifications that Listener catches.
/// </summary>
public class RecordingTests : AppTest {
	/// <summary>
	/// Registered with NotificationCenter by method name, it counts MusicBeatEvent posts and keeps
	/// the data of the last FinishedScreenRecording post. While finished is null, no recording has
	/// been reported.
	/// </summary>
	class Listener : MonoBehaviour {
		public int beats; public string finished;
		void MusicBeatEvent() { beats++; }
		void FinishedScreenRecording(Notification n) { finished = (string)n.data; }
	}

	Listener listener;
	/// <summary>
	/// The muxed video lands in this folder, and an upload moves it into a subfolder here named
	/// after the video.
	/// </summary>
	string Videos { get { return Path.Combine(Data, "MyVideoAssets"); } }

	// Home with the first shipped template and song, as the carousels choose them, then what GoCountdown runs behind its date check.
	void GoCountdown() {
		GoHome();
		// The listener is registered before the countdown starts, so a beat posted during the
		// countdown would be counted; CancelledCountdownGoesHomeAndReplaysTheSong relies on that
		// when it expects zero beats.
		listener = new GameObject("Listener").AddComponent<Listener>();
		NotificationCenter.DefaultCenter.AddObserver(listener, "MusicBeatEvent");
		NotificationCenter.DefaultCenter.AddObserver(listener, "FinishedScreenRecording");
		StateMachine.Instance.ChangeState(StateMachine.Instance.Countdown);
		// One step lets the Countdown state show its view, so a test can read the "3" at once.
		Engine.Step();
	}

	float recordingStart;
	void GoRecording() {
		GoCountdown();
		Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.Recording), 5));
		// This marks the first frame seen in Recording. FinishedRecordingIsMuxedIntoANewVideo
		// measures the clip length from it.
		recordingStart = Time.time;
	}

	void GoRecordingFinished() {
		GoRecording();
		Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.RecordingFinished), 20));
		// The finished-screen tests read the venue options, which fill in after the state change
		// once the /venues answer arrives, so this waits for them too.
		Assert.True(Engine.RunUntil(() => Find<AppearOnTVController>().cityDropdown.options.Count > 0, 10));
	}

	/// <summary>
	/// The tests read this twice, one second apart, to show that the song is advancing.
	/// </summary>
	static float MusicTime() { return AudioManager.Instance.CurrentTimeInMusic(); }
	/// <summary>
	/// One Text gives just its text, and several give their texts joined by "|", so an extra
	/// visible line makes the comparison with a single lyric fail.
	/// </summary>
	static string Lyric() { return string.Join("|", Find<LyricsManager>().GetComponentsInChildren<Text>().Select(t => t.text)); }

	[Fact]
	public void CountdownPreparesTheTemplateThenStartsRecording() {
		GoCountdown();
		var countdown = Find<CountdownStateController>();
		Assert.True(countdown.countdownView.activeInHierarchy);
		Assert.Equal("3", countdown.countdownText.text);
		// A run of 1.1 s crosses one count boundary, so the text drops from 3 to 2.
		Engine.Run(1.1f);
		Assert.Equal("2", countdown.countdownText.text);
		Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.Recording), 3));
		// One more step lets the Recording state hide the countdown view.
		Engine.Step();
		Assert.False(countdown.countdownView.activeInHierarchy);
		Assert.True(Find<RecordingStateController>().recordingView.activeInHierarchy);
		Assert.True(Find<RecordController>().captureGO.GetComponent<Capture>().isRecording);
		float t = MusicTime();
		Engine.Run(1);
		Assert.True(MusicTime() > t);
	}

	[Fact]
	public void CancelledCountdownGoesHomeAndReplaysTheSong() {
		GoCountdown();
		Engine.Run(1);
		Assert.True(Engine.Click(Find<CountdownStateController>().cancelButton));
		Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.Home), 3));
		// Running 4 s, longer than the three-count countdown, shows that nothing left over from
		// the cancelled countdown moves the app into Recording.
		Engine.Run(4);
		Assert.True(IsState(StateMachine.Instance.Home));
		Assert.True(Find<HomeStateController>().homeView.activeInHierarchy);
		Assert.False(Find<RecordController>().captureGO.GetComponent<Capture>().isRecording);
		float t = MusicTime();
		Engine.Run(1);
		Assert.True(MusicTime() > t, "the song is not replayed");
		// Neither the cancelled countdown nor the song replaying on Home posted a beat.
		Assert.Equal(0, listener.beats);
	}

	[Fact]
	public void RecordingPlaysLyricsBeatsAndProgress() {
		GoRecording();
		var bar = Find<RecordingStateController>().progressBar;
		var lines = AssetLoader.Instance.musicDataList[0].lyricList;
		Engine.Run(2);
		Assert.True(bar.activeInHierarchy);
		Assert.InRange(bar.transform.localScale.x, 2 / 16.1f - 0.02f, 2 / 16.1f + 0.02f);
		Assert.Equal(lines[0].line, Lyric());
		Assert.Equal(1f, Find<LyricsManager>().GetComponent<CanvasGroup>().alpha);
		Engine.Run(3);
		Assert.Equal(lines[1].line, Lyric());
		Assert.InRange(bar.transform.localScale.x, 5 / 16.1f - 0.02f, 5 / 16.1f + 0.02f);
		// due counts the song's beat times already passed. One fewer is allowed because a beat in
		// the last step may not have been posted yet.
		int due = AssetLoader.Instance.musicDataList[0].beatTimes.Count(b => b <= MusicTime());
		Assert.InRange(listener.beats, due - 1, due);
	}

	[Fact]
	public void CancelAndAppPauseDiscardTheRecording() {
		GoRecording();
		Engine.Run(2);
		// A resume (false) leaves the recording going; only a pause (true) discards it and returns
		// Home.
		Engine.ApplicationPause(false);
		Assert.True(IsState(StateMachine.Instance.Recording));
		Engine.ApplicationPause(true);
		Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.Home), 3));
		// The discard leaves no mp4 anywhere under Data and removes the raw audio capture.
		Assert.Empty(Directory.GetFiles(Data, "*.mp4", SearchOption.AllDirectories));
		Assert.False(File.Exists(Path.Combine(Data, "RawAudioCapture.wav")));
		Assert.Null(listener.finished);

		// The next recording's song beats from its start again.
		int first = listener.beats;
		StateMachine.Instance.ChangeState(StateMachine.Instance.Countdown);
		Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.Recording), 5));
		Engine.Run(2);
		// Two seconds of the second recording should bring about as many beats as the first two
		// seconds did. For example, first = 4 allows 3 to 5 new beats, which shows that the beat
		// schedule restarts with the song.
		Assert.InRange(listener.beats - first, first - 1, first + 1);
		Assert.True(Engine.Click(Find<RecordingStateController>().cancelButton));
		Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.Home), 3));
		Assert.Empty(Directory.GetFiles(Data, "*.mp4", SearchOption.AllDirectories));
		Assert.Null(listener.finished);
	}

	[Fact]
	public void FinishedRecordingIsMuxedIntoANewVideo() {
		GoRecording();
		// The limit of 17 covers the 16.1 s recording plus muxing.
		Assert.True(Engine.RunUntil(() => listener.finished != null, 17));
		Assert.InRange(Time.time - recordingStart, 16.1f, 16.5f);
		string video = Assert.Single(Directory.GetFiles(Videos, "*.mp4"));   // the muxed copy; the silent capture is gone
		Assert.Equal("file://" + video, listener.finished);
		// The AAC audio made for the mux stays in Data.
		Assert.True(File.Exists(Path.Combine(Data, "AACAudio.aac")));
		// The state changes only after the finished notification.
		Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.RecordingFinished), 3));
	}

	[Fact]
	public void FinishedScreenListsVenuesPlaysThePreviewAndDeletes() {
		GoRecordingFinished();
		var tv = Find<AppearOnTVController>();
		// The options keep the server list's order, and the caption prompts until a venue is
		// picked.
		Assert.Equal(new[] { "London Palladium", "Manchester Arena & Bar", "Glasgow Hydro" }, tv.cityDropdown.options.Select(o => o.text));
		Assert.Equal("Select a venue", tv.cityDropdown.captionText.text);
		Assert.Contains(Server.Requests, r => r.Path.StartsWith("/venues"));
		var player = Find<PreviewVideoPlayerController>().videoPlayback.GetComponent<MediaPlayerCtrl>();
		string video = Directory.GetFiles(Videos, "*.mp4").Single();
		// The preview player reaches PLAYING on the muxed file itself.
		Assert.True(Engine.RunUntil(() => player.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, 3));
		Assert.Contains(Path.GetFileName(video), player.m_strFileName);

		// Preview hides the appear-on-TV panel, and the finished screen's cancel brings it back.
		Assert.True(Engine.Click(FindObject("PreviewButton")));
		Engine.Run(1);
		Assert.False(tv.gameObject.activeSelf);
		Assert.True(Engine.Click(Find<RecordingFinishedStateController>().cancelButton));
		Engine.Run(1);
		Assert.True(tv.gameObject.activeInHierarchy);

		// Answers queues the reply to the next native dialog. "No" keeps the video and the state.
		NativeDialogs.Answers.Enqueue("No");
		Assert.True(Engine.Click(FindObject("DeleteButton")));
		Engine.Run(1);
		Assert.Contains("Are you sure you want to delete this video?", NativeDialogs.Shown);
		Assert.True(IsState(StateMachine.Instance.RecordingFinished));
		// "Yes" removes the video's files and its list entry, then goes Home.
		NativeDialogs.Answers.Enqueue("Yes");
		Assert.True(Engine.Click(FindObject("DeleteButton")));
		Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.Home), 3));
		Assert.Empty(Directory.GetFileSystemEntries(Videos));
		Assert.Empty(AssetLoader.Instance.myVideoDataList);
	}

	[Fact]
	public void AppearOnTVNeedsAVenueAndAConnectionAndNotNowGoesOn() {
		GoRecordingFinished();
		var tv = Find<AppearOnTVController>();
		Assert.True(Engine.Click(FindObject("YesButton")));
		Engine.Run(1);
		// Yes with no venue picked shows no dialog and does nothing the test can see.
		Assert.Empty(NativeDialogs.Shown);
		tv.cityDropdown.value = 1;
		// Changing the dropdown value stores the index in PlayerPrefs at once.
		Assert.Equal(1, PlayerPrefs.GetInt("CitySelected"));
		Assert.Equal("Manchester Arena & Bar", tv.cityDropdown.captionText.text);
		Assert.True(Engine.Click(FindObject("YesButton")));
		Engine.Run(1);
		// With a venue picked but no connection, Yes shows only the internet-error dialog.
		Assert.Equal(new[] { GlobalStrings.DIALOGUE_INTERNET_ERROR }, NativeDialogs.Shown);
		Assert.True(Calromex.Validator.IsValidUKPhoneNumber("fan@example.co.uk"));
		Assert.False(Calromex.Validator.IsValidUKPhoneNumber("07700 900123"));

		// Not Now asks for confirmation: "OK" stays on the finished screen, and "Cancel" goes on
		// to Upload.
		NativeDialogs.Answers.Enqueue("OK");
		Assert.True(Engine.Click(FindObject("NotNowButton")));
		Engine.Run(1);
		Assert.True(IsState(StateMachine.Instance.RecordingFinished));
		NativeDialogs.Answers.Enqueue("Cancel");
		Assert.True(Engine.Click(FindObject("NotNowButton")));
		Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.Upload), 3));
	}

	// Upload with no connection: the video kept in the user's videos and read back on the next start.
	string UploadOffline() {
		GoRecordingFinished();
		Find<AppearOnTVController>().cityDropdown.value = 2;
		string name = Path.GetFileNameWithoutExtension(listener.finished);
		NativeDialogs.Answers.Enqueue("Cancel");
		Assert.True(Engine.Click(FindObject("NotNowButton")));
		Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.Upload), 3));
		// Offline, the upload screen saves the video and returns Home within 10.
		Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.Home), 10));
		return name;
	}

	[Fact]
	public void UploadKeepsTheVideoForTheNextStart() {
		string name = UploadOffline();
		string dir = Path.Combine(Videos, name);
		// The ordinal sort makes the comparison independent of the order the file system lists the
		// files in.
		Assert.Equal(new[] { "RawJson.json", name + ".jpeg", name + ".mp4" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f, System.StringComparer.Ordinal));
		// The loose muxed copy has been moved into the folder.
		Assert.Empty(Directory.GetFiles(Videos));
		var json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(dir, "RawJson.json")));
		Assert.Equal(name, (string)json["name"]);
		Assert.Equal(AssetLoader.Instance.musicDataList[0].data.id, (string)json["audioId"]);
		Assert.Equal(AssetLoader.Instance.templateDataList[0].data.id, (string)json["templateId"]);
		Assert.Equal("5886133a60786266048b456a", (string)json["cityID"]);
		// The flag is false because the video went through Not Now.
		Assert.False((bool)json["appearOnTv"]);
		Assert.Equal(name, Assert.Single(AssetLoader.Instance.myVideoDataList).data.name);
		Assert.Equal("1", Find<HomeStateController>().myVideosBadge.GetComponentInChildren<Text>().text);

		// Reset restarts the app on the same Data folder, so GoHome loads the saved video from
		// disk.
		Engine.Reset(Data, System.AppContext.BaseDirectory.TrimEnd('/', '\\'));
		GoHome();
		MyVideoData again = Assert.Single(AssetLoader.Instance.myVideoDataList);
		Assert.Equal(name, again.data.name);
		Assert.Equal(Path.Combine(dir, name + ".mp4"), again.videoPath.Replace("file://", ""));
		// The cover comes from the saved jpeg, which is 1280 pixels wide.
		Assert.Equal(1280, again.coverTexture.width);
	}

	[Fact]
	public void UploadThatCannotGoOnGoesHome() {
		// A thumbnail that cannot be made (the recording unreadable) closes the upload screen.
		GoRecordingFinished();
		// With the muxed file gone, no thumbnail can be made.
		File.Delete(listener.finished.Replace("file://", ""));
		NativeDialogs.Answers.Enqueue("Cancel");
		Assert.True(Engine.Click(FindObject("NotNowButton")));
		Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.Home), 10));
		// Closing the upload screen also hides its loading view.
		Assert.False(Find<UploadStateController>().loadingView.activeSelf);
	}

	[Fact]
	public void OnlineUploadSharesTheReturnedLink() {
		string name = UploadOffline();
		MyVideoData vid = AssetLoader.Instance.myVideoDataList.Single();
		var upload = Find<UploadStateController>();
		// What CreateVideo runs in its online branch, behind the network check, with the video it has just saved and not yet
		// listed (the upload screen is not entered again: the recording it reported has been moved, so its thumbnail would
		// fail and close the screen). The video is listed as the upload starts, so a lost connection that cancels it keeps it.
		AssetLoader.Instance.myVideoDataList.Remove(vid);
		// Call invokes the non-public UploadVideo by reflection.
		Call(upload, "UploadVideo", vid);
		// The same instance is listed again as the upload starts.
		Assert.Same(vid, Assert.Single(AssetLoader.Instance.myVideoDataList));
		Assert.True(Engine.RunUntil(() => upload.sharePanel.activeInHierarchy, 10));
		// The trailing slash is ignored, so either form of the POST path matches.
		var req = Server.Requests.Last(r => r.Method == "POST" && r.Path.TrimEnd('/') == "/videos");
		var json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(Videos, name, "RawJson.json")));
		// The link the server returned is written back into RawJson.json and is the one shown in
		// the share panel.
		string link = (string)json["shareUrl"];
		Assert.StartsWith(Server.Url + "uploads/", link);
		Assert.Equal(link, upload.sharePanel.GetComponent<SharePanel>().linkLabel.GetComponent<Text>().text);
		Assert.False(upload.loadingView.activeSelf);
		// The form carries the id of the venue picked in UploadOffline, the same one saved as
		// cityID.
		Assert.Equal("5886133a60786266048b456a", req.Form["venueId"]);
		Assert.Contains(Server.Requests, r => r.Path.StartsWith("/uploads") || r.Path.StartsWith("/videos"));
	}
}
