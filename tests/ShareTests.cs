// Sharing a gallery video: the share modal, each target reaching the phone stand-in, the targets the phone lacks, copying the link.
using System.IO;
using System.Linq;
using Calromex;
using com.ixvotra.calromex;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShareTests : AppTest {
	const string Url = "http://127.0.0.1/r/58c3c0de00000000000000aa";

	// Home with one saved video (MyVideoAssets/<name>/ as UploadStateController writes it) that has reached the server, then the gallery.
	GalleryCarouselItem OpenGalleryWithAVideo() {
		string dir = Path.Combine(Data, "MyVideoAssets", "Video_181226_120000_000");
		Directory.CreateDirectory(dir);
		File.WriteAllBytes(Path.Combine(dir, "Video_181226_120000_000.mp4"), new byte[0]);
		File.WriteAllBytes(Path.Combine(dir, "Video_181226_120000_000.jpeg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0, 11, 8, 0, 16, 0, 16, 1, 1, 0x11, 0, 0xFF, 0xD9 });
		File.WriteAllText(Path.Combine(dir, "RawJson.json"), JsonConvert.SerializeObject(new MyVideoData.MyVideoJSON {
			id = "58c3c0de00000000000000aa", name = "Video_181226_120000_000", numberOfUsers = 1, shareUrl = Url,
			audioId = "58a1c0de0000000000000001", templateId = "58b2c0de0000000000000001" }));
		GoHome();
		Assert.True(Engine.Click(Find<HomeStateController>().galleryButton));
		Assert.True(Engine.RunUntil(() => IsState(StateMachine.Instance.Gallery), 5));
		Engine.Run(2);
		return Find<GalleryStateController>().galleryCarousel.content.GetComponentInChildren<GalleryCarouselItem>();
	}

	// With no connection the share button answers with the internet-error dialog; behind the check the modal opens on
	// the video's link, its buttons left off (SharePanel.Init shows them only online), and each target's handler sends
	// the message the code builds for the video's category to the phone.
	[Fact]
	public void EachTargetReachesThePhoneWithTheMessageAndLink() {
		var item = OpenGalleryWithAVideo();
		var share = Find<ShareController>();
		var panel = share.sharePanel.GetComponent<SharePanel>();
		Assert.True(Engine.Click(item.shareButton));
		Engine.Run(0.5f);
		Assert.Contains(GlobalStrings.DIALOGUE_INTERNET_ERROR, NativeDialogs.Shown);
		Assert.False(share.shareView.activeSelf);
		NotificationCenter.DefaultCenter.PostNotification(null, "ShowShareModal",
			new ShareData(Url, "***PLACEHOLDER*** sharing video: My awesome video", "58c3c0de00000000000000aa", false, Analytics.Category.MyVideos));
		Engine.Run(0.5f);
		Assert.True(share.shareView.activeSelf && share.uiRaycaster.enabled);
		Assert.Equal(Url, panel.linkLabel.GetComponent<Text>().text);
		Assert.Equal("Share your video with the world!", panel.CTALabel.text);
		Assert.StartsWith("Great video!", panel.confirmationLabel.text);
		Assert.All(new[] { panel.FBShareButton, panel.TWShareButton, panel.WAShareButton, panel.EmailShareButton, panel.SMSShareButton }, b => Assert.False(b.activeSelf));
		panel.ShareOnFB();
		panel.ShareOnTW();
		panel.ShareOnWA();
		panel.ShareOnEmail();
		panel.ShareOnSMS();
		Assert.Equal(new[] {
			"facebook||" + Url,
			"twitter|Just made this epic video with FX Star. It could help me win tickets to The X Factor Live Tour! #FXStar #IxtaRoLiveShows|" + Url,
			"whatsapp|Hey check out the video I just made on BriviTix's FX Star app.|" + Url,
			"email|Just had a blast playing around with the FX Star app.  Watch the video I made - it could win me tickets to The X Factor Live Tour!\nTags #fxstar #FXStar|" + Url + "|Check out my FX Star video",
			"sms|Hey check out the video I just made on BriviTix's FX Star app.|" + Url }, CalromexLib.Shares);
		// A top pick's share (its category as GalleryCarouselItem.Share gives a server video) speaks of a video watched.
		Assert.True(Engine.Click(share.closeButton));
		Engine.Run(1);
		Assert.False(share.shareView.activeSelf);
		NotificationCenter.DefaultCenter.PostNotification(null, "ShowShareModal", new ShareData(Url, "", "x", false, Analytics.Category.AllVideos));
		Assert.Equal("Share the video with the world!", panel.CTALabel.text);
		panel.ShareOnEmail();
		Assert.Equal("email|I just watched this video made on the FX Star app. It could win tickets to The X Factor Live Tour!\nTags #FXStar #IxtaRoLiveShows|" + Url + "|Check out this FX Star video", CalromexLib.Shares.Last());
	}

	[Fact]
	public void TargetsThePhoneLacksAreDisabled() {
		CalromexLib.InstalledApps.Clear();
		CalromexLib.InstalledApps.Add("email");
		Assert.True(SharePlugin.TargetEnabled(SharePlugin.ShareTarget.Facebook));
		Assert.True(SharePlugin.TargetEnabled(SharePlugin.ShareTarget.Email));
		Assert.False(SharePlugin.TargetEnabled(SharePlugin.ShareTarget.Twitter));
		Assert.False(SharePlugin.TargetEnabled(SharePlugin.ShareTarget.Whatsapp));
		Assert.False(SharePlugin.TargetEnabled(SharePlugin.ShareTarget.SMS));
		CalromexLib.InstalledApps.UnionWith(new[] { "twitter", "whatsapp", "sms" });
		CalromexLib.InstalledApps.Remove("email");
		Assert.True(SharePlugin.TargetEnabled(SharePlugin.ShareTarget.Twitter));
		Assert.True(SharePlugin.TargetEnabled(SharePlugin.ShareTarget.Whatsapp));
		Assert.True(SharePlugin.TargetEnabled(SharePlugin.ShareTarget.SMS));
		Assert.False(SharePlugin.TargetEnabled(SharePlugin.ShareTarget.Email));
	}

	[Fact]
	public void CopyLinkCopiesTheVideosLink() {
		BuildScene();
		var share = Find<ShareController>();
		NotificationCenter.DefaultCenter.PostNotification(null, "ShowShareModal", new ShareData(Url, "", "58c3c0de00000000000000aa", false, Analytics.Category.MyVideos));
		Engine.Run(0.5f);
		Assert.True(Engine.Click(share.sharePanel.GetComponent<SharePanel>().linkButton));
		Assert.Equal(Url, CalromexLib.Clipboard);
	}
}
