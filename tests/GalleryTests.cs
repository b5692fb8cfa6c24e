// The gallery (my videos, top picks, playing, deleting, the TV entry) and the terms modal's routes, through MainScene's buttons;
// paths behind the app's network check begin with the code that runs after it.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test writes its videos to disk before GoHome. This way they are present when GoHome's
/// InitLocalFiles loads the local files.
/// </summary>
public class GalleryTests : AppTest {
	/// <summary>
	/// Newer differs from Older only in its time digits and sorts after it. The gallery is expected
	/// to list Newer first.
	/// </summary>
	const string Older = "Video_181226_120000_000", Newer = "Video_181226_130000_000";

	// A video as UploadStateController saves it: MyVideoAssets/<name>/ with <name>.mp4, its .jpeg thumbnail (width x 16) and RawJson.json.
	string MakeVideo(string name, string template, string audio, int thumbWidth, string id = null) {
		string dir = Path.Combine(Data, "MyVideoAssets", name);
		Directory.CreateDirectory(dir);
		// The sample video shipped in the build output's data/files folder is copied in, so the
		// player gets a real file.
		File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "files", "sample_video.mp4"), Path.Combine(dir, name + ".mp4"));
		File.WriteAllBytes(Path.Combine(dir, name + ".jpeg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0, 11, 8, 0, 16, 0, (byte)thumbWidth, 1, 1, 0x11, 0, 0xFF, 0xD9 });
		// shareUrl is built from the server's r/ path and the id only when an id is given. Without
		// one, both stay null, as for a video that was never uploaded.
		File.WriteAllText(Path.Combine(dir, "RawJson.json"), JsonConvert.SerializeObject(new MyVideoData.MyVideoJSON {
			id = id, name = name, numberOfUsers = 1, audioId = audio, templateId = template, shareUrl = id == null ? null : Server.Url + "r/" + id }));
		// The folder is returned so tests can check that it was deleted or read its RawJson.json
		// back.
		return dir;
	}

	GalleryStateController OpenGallery() {
		// Click returns whether the click landed. The state must then change within 5 seconds, and
		// two more seconds of frames let the carousel fill and its transitions end.
		Assert.True(Engine.Click(Find<HomeStateController>().galleryButton));
		Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.Gallery), 5));
		Engine.Run(2);
		return Find<GalleryStateController>();
	}

	static GalleryCarouselItem[] Items(GalleryStateController g) {
		// The Where keeps only transforms that Unity's object check still counts as alive, so
		// children that are already destroyed are skipped.
		return g.galleryCarousel.content.transform.Cast<Transform>().Where(t => t).Select(t => t.GetComponent<GalleryCarouselItem>()).ToArray();
	}

	static string Label(GameObject go) { return go.GetComponent<Text>().text; }

	[Fact]
	public void MyVideosAreListedNewestFirstWithLabelsAndThumbnails() {
		MakeVideo(Older, "58b2c0de0000000000000004", "58f809cab812e4bce34b8187", 48);
		MakeVideo(Newer, "58b2c0de0000000000000001", "5839ff23cca5539d01e9f6e8", 32);
		GoHome();
		Assert.Equal("2", Label(Find<HomeStateController>().myVideosBadge.transform.Find("Text").gameObject));
		var g = OpenGallery();
		var items = Items(g);
		Assert.Equal(2, items.Length);
		// Each item gives its template label, then its music label, newest first. Newer's ids give
		// Alien and Sunrise, and Older's give DiscoHead and Moonwalk.
		Assert.Equal(new[] { "Alien", "Sunrise", "DiscoHead", "Moonwalk" }, items.SelectMany(i => new[] { Label(i.myTemplateLabel), Label(i.myMusicLabel) }));
		// The thumbnail widths 32 then 48 confirm both the order and that each cover comes from
		// that item's own jpeg.
		Assert.Equal(new[] { 32, 48 }, items.Select(i => i.coverImage.GetComponent<RawImage>().texture.width));
		Assert.True(items.All(i => i.deleteButton.activeSelf && i.shareButton.activeSelf && Label(i.onTVText.gameObject) == "ENTER"));
		Assert.Equal("2", Label(g.myVideosButtonLabel));
		Assert.False(g.noVideosPanel.activeSelf);
		// The button of the tab being shown is not interactable; the other tab's button is.
		Assert.False(g.myVideosButton.GetComponent<Button>().interactable);
		Assert.True(g.videosButton.GetComponent<Button>().interactable);
	}

	[Fact]
	public void NoVideosShowsTheNoVideosPanel() {
		GoHome();
		var g = OpenGallery();
		Assert.True(g.noVideosPanel.activeInHierarchy);
		Assert.Empty(Items(g));
		Assert.Equal("0", Label(g.myVideosButtonLabel));
	}

	[Fact]
	public void TappingAVideoPlaysItFullScreenUntilClosed() {
		MakeVideo(Older, "58b2c0de0000000000000004", "58f809cab812e4bce34b8187", 48);
		MakeVideo(Newer, "58b2c0de0000000000000001", "5839ff23cca5539d01e9f6e8", 32);
		GoHome();
		var items = Items(OpenGallery());
		var full = Find<FullScreenVideoPlayerController>();
		// A tap on an item that is not the selected one scrolls to it; the next tap plays it.
		Assert.True(Engine.Click(items[1].gameObject));
		Engine.Run(1);
		// The first tap only scrolls, because items[1] is not selected. After a second of frames
		// the player is still hidden.
		Assert.False(full.videoPlayback.activeSelf);
		Assert.True(Engine.Click(items[1].gameObject));
		Engine.Run(0.2f);
		Assert.True(full.videoPlayback.activeSelf);
		// items[1] is the older video, so the player's file ends with Older's mp4.
		Assert.EndsWith(Older + ".mp4", full.mediaPlayer.m_strFileName);
		Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, full.mediaPlayer.GetCurrentState());
		Assert.True(full.pauseBtn.activeSelf);
		Assert.True(Engine.Click(full.pauseBtn));
		Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED, full.mediaPlayer.GetCurrentState());
		Assert.True(full.pauseIcon.activeSelf);
		Assert.True(Engine.Click(full.closeButton));
		Engine.Run(1);
		Assert.False(full.videoPlayback.activeSelf);
		Assert.False(full.uiRaycaster.enabled);
		// Closing hides the playback, turns the raycaster off and takes the player back to
		// NOT_READY.
		Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.NOT_READY, full.mediaPlayer.GetCurrentState());
	}

	[Fact]
	public void DeletingAVideoAsksThenRemovesItsFilesItemBadgeAndServerCopy() {
		AllowCameraPlugin.PermissionType = 1;
		MakeVideo(Older, "58b2c0de0000000000000004", "58f809cab812e4bce34b8187", 48);
		string dir = MakeVideo(Newer, "58b2c0de0000000000000001", "5839ff23cca5539d01e9f6e8", 32);
		GoHome();
		// The video reaches the server as UploadStateController's online branch sends it, which stores the id in RawJson.json.
		var vid = AssetLoader.Instance.myVideoDataList.First(v => v.data.name == Newer);
		string id = null;
		// The callback receives the id and link. It writes the id into RawJson.json as the app's
		// upload does, so the delete path treats this as an uploaded video.
		ContentDownload.Instance.UploadVideo(vid, (i, url) => {
			vid.data.id = i;
			File.WriteAllText(Path.Combine(dir, "RawJson.json"), JsonConvert.SerializeObject(vid.data));
			id = i;
		});
		Assert.True(Engine.RunUntil(() => id != null, 20));
		var g = OpenGallery();
		var newer = Items(g)[0];
		// Answers is consumed in order. "No" answers the first confirmation, so the folder stays;
		// the "Yes" queued later answers the second.
		NativeDialogs.Answers.Enqueue("No");
		Assert.True(Engine.Click(newer.deleteButton));
		Engine.Run(1);
		Assert.Contains("Are you sure you want to delete this video?", NativeDialogs.Shown);
		Assert.True(Directory.Exists(dir));
		NativeDialogs.Answers.Enqueue("Yes");
		Assert.True(Engine.Click(newer.deleteButton));
		Engine.Run(2);
		Assert.False(Directory.Exists(dir));
		var left = Items(g);
		Assert.Single(left);
		// The item left is Older, whose template label is DiscoHead.
		Assert.Equal("DiscoHead", Label(left[0].myTemplateLabel));
		Assert.Equal("1", Label(g.myVideosButtonLabel));
		var http = new HttpClient();
		// Each check fetches the server's list over HTTP and blocks on the result. Polling
		// continues until the id is gone or 20 seconds pass.
		Assert.True(Engine.RunUntil(() => !http.GetStringAsync(Server.Url + "videos").Result.Contains(id), 20), "the server still lists the video");
		Assert.True(Engine.Click(g.closeButton));
		Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.Home), 5));
		Engine.Run(1);
		var badge = Find<HomeStateController>().myVideosBadge;
		// After closing, Home shows the same count of 1, and the badge stays visible.
		Assert.Equal("1", Label(badge.transform.Find("Text").gameObject));
		Assert.True(badge.activeSelf);
	}

	[Fact]
	public void TheTVEntryListsVenuesAndSendsTheEntryToTheServer() {
		string dir = MakeVideo(Newer, "58b2c0de0000000000000001", "5839ff23cca5539d01e9f6e8", 32);
		GoHome();
		var item = Items(OpenGallery())[0];
		var tv = Find<TVController>();
		Assert.True(Engine.Click(item.appearOnTVButton));
		Engine.Run(0.5f);
		// The tap runs into the app's network check, which shows the internet error and keeps the
		// TV view closed.
		Assert.Contains(GlobalStrings.DIALOGUE_INTERNET_ERROR, NativeDialogs.Shown);
		Assert.False(tv.tvView.activeSelf);
		// Behind the check: the modal, the venue list from the server, the contact and the upload that the prompt's OK runs.
		var vid = AssetLoader.Instance.myVideoDataList[0];
		// Posting ShowTVModal with the video runs what the button would run once past the check.
		NotificationCenter.DefaultCenter.PostNotification(null, "ShowTVModal", vid);
		Engine.Run(0.5f);
		Assert.True(tv.tvView.activeSelf);
		Assert.False(tv.mainuiRaycaster.enabled);
		// The venues come from the server, and the private GotCities handler is called through
		// reflection with the list.
		ContentDownload.Instance.GetCityList(list => Call(tv, "GotCities", list));
		Assert.True(Engine.RunUntil(() => tv.cityDropdown.options.Count > 0, 20));
		Assert.Equal(new[] { "London Palladium", "Manchester Arena & Bar", "Glasgow Hydro" }, tv.cityDropdown.options.Select(o => o.text));
		Assert.Equal("Select a venue", tv.cityDropdown.captionText.text);   // none saved yet
		tv.cityDropdown.value = 0;
		Assert.Equal("London Palladium", tv.cityDropdown.captionText.text);
		// Picking a venue saves its option index, here 0, under CitySelected in PlayerPrefs.
		Assert.Equal(0, PlayerPrefs.GetInt("CitySelected"));
		NativeDialogs.Shown.Clear();
		// Shown was cleared just before, so exactly one internet error must follow the tap on
		// YesButton.
		Assert.True(Engine.Click(tv.tvView.transform.Find("YesButton").gameObject));
		Engine.Run(0.5f);
		Assert.Equal(new[] { GlobalStrings.DIALOGUE_INTERNET_ERROR }, NativeDialogs.Shown);
		vid.data.userContact = "fan@example.com";
		vid.data.appearOnTv = true;
		Call(tv, "UploadVideo");
		// The main raycaster turns back on when the upload has finished, so it serves as the end
		// signal.
		Assert.True(Engine.RunUntil(() => tv.mainuiRaycaster.enabled, 20));
		Engine.Run(1);
		// The last POST to /videos is taken, with or without the trailing slash.
		var upload = Server.Requests.Last(r => r.Method == "POST" && r.Path.TrimEnd('/') == "/videos");
		Assert.Equal("fan@example.com", upload.Form["userContact"]);
		// ToLowerInvariant accepts the flag in either case.
		Assert.Equal("true", upload.Form["onTv"].ToLowerInvariant());
		Assert.Equal("5886130160786266048b4568", upload.Form["venueId"]);   // London, the venue picked
		// RawJson.json is read back to confirm that both the TV entry and the new id were saved to
		// disk.
		var saved = JsonConvert.DeserializeObject<MyVideoData.MyVideoJSON>(File.ReadAllText(Path.Combine(dir, "RawJson.json")));
		Assert.True(saved.appearOnTv);
		Assert.False(string.IsNullOrEmpty(saved.id));
		Assert.Equal("ENTERED", item.onTVText.text);
		Assert.Equal(saved.shareUrl, Field<string>(item, "shareURL"));   // what the item's share sends
	}

	[Fact]
	public void TopPicksNeedTheNetworkAndListTheServersHotVideos() {
		GoHome();
		var g = OpenGallery();
		Assert.True(Engine.Click(g.videosButton));
		Engine.Run(0.5f);
		// Without the network the tab only shows the internet error and lists nothing.
		Assert.Contains(GlobalStrings.DIALOGUE_INTERNET_ERROR, NativeDialogs.Shown);
		Assert.Empty(Items(g));
		// Behind the check: what ShowVideos runs after it. The my-videos tab taken before the list comes back keeps it out.
		var isVideos = g.GetType().GetField("isVideoCarousel", BindingFlags.NonPublic | BindingFlags.Instance);
		isVideos.SetValue(g, true);
		Call(g, "LoadGalleryCarousell");
		// Switching to my videos before the hot list returns means the late reply must not fill
		// the carousel.
		g.ShowMyVideos();
		Assert.True(Engine.RunUntil(() => Server.Requests.Any(r => r.Path == "/videos/?hot=true"), 10));
		Engine.Run(1);
		Assert.Empty(Items(g));
		Assert.True(g.noVideosPanel.activeSelf);
		isVideos.SetValue(g, true);
		Call(g, "LoadGalleryCarousell");
		// The second load is left alone, and the test waits until both items show their content
		// panels.
		Assert.True(Engine.RunUntil(() => Items(g).Length == 2 && Items(g).All(i => i.contentPanel.activeSelf), 20));
		Engine.Run(1);
		// Items are ordered by position because the order of the children need not match it.
		var items = Items(g).OrderBy(i => i.position).ToArray();
		Assert.Equal(new[] { "Alien", "Sunrise", "DiscoHead", "Moonwalk" }, items.SelectMany(i => new[] { Label(i.myTemplateLabel), Label(i.myMusicLabel) }));
		// Thumbnails from the server are 8 wide, and top picks have no delete button.
		Assert.True(items.All(i => i.coverImage.GetComponent<RawImage>().texture.width == 8 && !i.deleteButton.activeSelf && i.shareButton.activeSelf));
		Assert.False(g.videosButton.GetComponent<Button>().interactable);
		Assert.True(g.myVideosButton.GetComponent<Button>().interactable);
		Assert.Contains(Server.Requests, r => r.Path == "/videos/?hot=true");
		// A tap on the selected top pick streams it from the server.
		var player = Find<FullScreenVideoPlayerController>().mediaPlayer;
		// items[0] is at the selected position, so a single tap plays it, streamed from the
		// server's sample video.
		Assert.True(Engine.Click(items[0].gameObject));
		Assert.True(Engine.RunUntil(() => player.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, 10));
		Assert.Equal(Server.Url + "files/sample_video.mp4", player.m_strFileName);
	}

	// The terms from the TV modals (the menu's route is MenuTests'): the blur behind pauses while they show.
	[Fact]
	public void TermsFromTheTVModalsPauseTheBlurAndOpenThePrivacyLink() {
		GoHome();
		var tc = Find<TCController>();
		// close clicks the close button, allows two seconds of frames and checks that the terms
		// view is hidden.
		Action close = () => { Assert.True(Engine.Click(tc.closeButton)); Engine.Run(2); Assert.False(tc.tcView.activeSelf); };
		// Recording finished: the preview's blur
		var previewBlur = FindObject("Preview Camera").GetComponent<StackBlur.BlurEffect>();
		// This notification turns the preview camera's blur on, as happens after a recording.
		NotificationCenter.DefaultCenter.PostNotification(null, "StartPreviewCameraBlur");
		Find<AppearOnTVController>().GoTC();
		// GoTC turns the blur off at once, before the terms view appears.
		Assert.False(previewBlur.enabled);
		Assert.True(Engine.RunUntil(() => tc.tcView.activeSelf, 5));
		Engine.Run(1);
		// The privacy button's link is recorded in Engine.OpenedUrls.
		Assert.True(Engine.Click(FindObject("PrivacyPolicyButton")));
		Assert.Contains("http://www.telecom-provider.example/legal/privacy-policy/", Engine.OpenedUrls);
		close();
		Assert.True(previewBlur.enabled);
		// After the preview route closes, the blur is back on and the terms raycaster is off.
		Assert.False(tc.uiRaycaster.enabled);
		// Gallery's TV modal: the UI blur comes back and the terms canvas keeps its input
		var uiBlur = FindObject("UI Camera").GetComponent<StackBlur.BlurEffect>();
		NotificationCenter.DefaultCenter.PostNotification(null, "StartUICameraBlur");
		Find<TVController>().GoTC();
		Assert.False(uiBlur.enabled);
		close();
		Assert.True(uiBlur.enabled);
		// Closing the gallery's TV route brings the UI blur back and, unlike the preview route,
		// leaves the terms raycaster enabled.
		Assert.True(tc.uiRaycaster.enabled);
	}
}
