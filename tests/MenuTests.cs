// The menu and the screens it opens (about, tips video, exclusives), the no-camera screen, the loading animations and the blur controllers.
using System;
using System.IO;
using System.Linq;
using com.ixvotra.calromex;
using StackBlur;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Opens the menu from Home through GoMenu and checks each screen it leads to, the no-camera
/// screen, the loading spinners and the blur cameras. The camera plug-in's PermissionType decides
/// where closing the menu leads: 1 goes Home, 0 goes to NoCamera, so tests set it before the click
/// that leaves. Leave clicks and then waits up to two units of engine time for the target state.
/// Screen changes are animated, so tests run the engine for fixed spans before checking positions,
/// alphas or visibility.
/// </summary>
public class MenuTests : AppTest {
	static StateMachine SM { get { return StateMachine.Instance; } }

	// GoHome posts the camera's answer; the camera plug-in reports it allowed too.
	MenuStateController GoMenu() {
		// Set before GoHome so that the plug-in agrees with the allowed answer GoHome posts.
		AllowCameraPlugin.PermissionType = 1;
		GoHome();
		Engine.Click(Find<HomeStateController>().menuButton);
		Assert.True(Engine.RunUntil(() => IsState(SM.Menu), 2), "the menu did not open");
		return Find<MenuStateController>();
	}

	// Clicks a menu button and runs until the state it leads to.
	static void Leave(GameObject button, StateMachine.State to) {
		Engine.Click(button);
		Assert.True(Engine.RunUntil(() => IsState(to), 2), "did not reach " + to);
	}

	[Fact]
	public void MenuAnimatesItsButtonsAndLeavesWhereAsked() {
		// The menu shows the store version with a leading "V".
		CalromexLib.StoreVersion = "2.3.4";
		var menu = GoMenu();
		var tips = menu.tipsButton.image.rectTransform;
		var tc = menu.tcButton.image.rectTransform;
		Assert.True(menu.menuView.activeInHierarchy);
		Assert.Equal("V2.3.4", menu.versionText.text);
		Engine.Run(1);
		// After one second of the entry animation every button rests on its anchor.
		foreach (Button b in new[] { menu.tipsButton, menu.aboutButton, menu.xfButton, menu.tcButton }) {
			Assert.True(b.gameObject.activeInHierarchy);
			Assert.Equal(Vector2.zero, b.image.rectTransform.anchoredPosition);
		}
		// Out: the buttons slide off (the last one below the screen) and only then the state changes.
		Engine.Click(menu.closeButton);
		// Three tenths of a second into the exit the state is still Menu, the tips button is
		// already hidden, and the terms button lies between the bottom of the screen and just
		// below its anchor.
		Engine.Run(0.3f);
		Assert.True(IsState(SM.Menu));
		Assert.False(menu.tipsButton.gameObject.activeSelf);
		Assert.InRange(tc.anchoredPosition.y, -Screen.height, -1);
		Assert.True(Engine.RunUntil(() => IsState(SM.Home), 1));
		Assert.False(menu.menuView.activeSelf);
		// Once the state has changed the button is back at its anchor, which gives the next entry
		// a known starting point.
		Assert.Equal(Vector2.zero, tc.anchoredPosition);
		// In: each starts beyond its anchor and slides to its place.
		Engine.Click(Find<HomeStateController>().menuButton);
		Assert.True(Engine.RunUntil(() => IsState(SM.Menu), 2));
		// On entry the tips button starts above half the screen height and the terms button below
		// minus half of it.
		Assert.True(tips.anchoredPosition.y > Screen.height / 2);
		Assert.True(tc.anchoredPosition.y < -Screen.height / 2 + 1);
		Engine.Run(1);
		Assert.Equal(Vector2.zero, tc.anchoredPosition);
		// Terms: the terms modal, whose close returns to the menu.
		var terms = Find<TCController>();
		Engine.Click(menu.tcButton.gameObject);
		// Waits for the terms view's fade to reach alpha 1, not only for it to become active.
		Assert.True(Engine.RunUntil(() => terms.tcView.activeInHierarchy && terms.tcView.GetComponent<CanvasGroup>().alpha == 1, 2));
		// The menu's buttons stay hidden while the terms modal is open.
		Assert.False(menu.tcButton.gameObject.activeSelf);
		Engine.Click(terms.closeButton);
		Assert.True(Engine.RunUntil(() => menu.tcButton.gameObject.activeSelf, 2));
		Assert.True(IsState(SM.Menu));
		Assert.False(terms.tcView.activeSelf);
		Assert.True(menu.tipsButton.gameObject.activeInHierarchy);
	}

	[Fact]
	public void MenuTipsPlaysTheTipsVideoFullScreen() {
		var menu = GoMenu();
		var player = Find<FullScreenVideoPlayerController>();
		Assert.False(player.videoPlayback.activeSelf);
		Engine.Click(menu.tipsButton.gameObject);
		Assert.True(player.videoPlayback.activeInHierarchy);
		Assert.True(player.uiRaycaster.enabled);
		Assert.Equal("local://TipsVideo/tips_video.mp4", player.mediaPlayer.m_strFileName);
		Engine.Run(1);
		// After one second the video is playing and both the pause and close buttons are shown.
		Assert.True(player.pauseBtn.activeSelf && player.closeButton.activeInHierarchy);
		Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, player.mediaPlayer.GetCurrentState());
		// The 3 s video ends by itself; played again, the close button stops it.
		Engine.Run(2.5f);
		Assert.False(player.videoPlayback.activeSelf || player.pauseBtn.activeSelf);
		Engine.Click(menu.tipsButton.gameObject);
		Engine.Run(1);
		Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, player.mediaPlayer.GetCurrentState());
		Engine.Click(player.closeButton);
		Engine.Run(1);
		Assert.False(player.videoPlayback.activeSelf);
		Assert.False(player.uiRaycaster.enabled);
		Assert.True(IsState(SM.Menu));
	}

	[Fact]
	public void AboutShowsItsViewAndClosesToTheMenu() {
		var menu = GoMenu();
		var about = Find<AboutStateController>();
		Assert.False(about.aboutView.activeSelf);
		Leave(menu.aboutButton.gameObject, SM.About);
		Assert.True(about.aboutView.activeInHierarchy);
		Assert.True(about.closeButton.activeInHierarchy);
		Assert.False(menu.menuView.activeSelf);
		Engine.Click(FindObject("SeeMoreButton"));
		// OpenedUrls records every link the app opens, so exactly one entry means a single open.
		Assert.Equal(new[] { "http://www.tourinfo.example/tour" }, Engine.OpenedUrls);
		Leave(about.closeButton, SM.Menu);
		Assert.False(about.aboutView.activeSelf);
		Assert.True(menu.menuView.activeInHierarchy);
	}

	[Fact]
	public void ExclusivesShowsThePanelOpensItsLinkAndClosesToTheMenu() {
		var menu = GoMenu();
		var xf = Find<ExclusivesStateController>();
		Leave(menu.xfButton.gameObject, SM.Exclusives);
		Assert.True(xf.exclusivesView.activeInHierarchy && xf.exclusivesCarouselPanel.activeInHierarchy);
		// includeInactive counts items that are not yet shown; Single fails on zero or several
		// panels.
		var item = xf.exclusivesCarousel.content.GetComponentsInChildren<InfoCarouselItem>(true).Single();
		Assert.Equal("Tips & Tricks", item.title.GetComponent<Text>().text);
		Assert.StartsWith("To better your chances of winning tickets", item.body.GetComponent<Text>().text);
		Image left = item.leftPanel.GetComponent<Image>(), right = item.rightPanel.GetComponent<Image>(), icon = item.icon.GetComponent<Image>();
		Assert.Equal(new Color(0x14 / 255f, 0x59 / 255f, 0xA7 / 255f, 1), left.color);
		Assert.Equal(new Color(0x7A / 255f, 0x45 / 255f, 0x9A / 255f, 1), right.color);
		Assert.True(icon.enabled);
		Assert.Equal("info_panel_ixtaro_logo", icon.sprite.name);
		Assert.Equal("info_panels_left_edge_background", left.sprite.name);
		Assert.Equal("info_panels_right_edge_background", right.sprite.name);
		Engine.Run(1);
		// After one second the panel has faded fully in.
		Assert.Equal(1f, item.GetComponent<CanvasGroup>().alpha);
		Engine.Click(item.transform.Find("RightPanel/MoreLinkButton").gameObject);
		Assert.Equal(new[] { "https://myaccount.sponsor.example/login" }, Engine.OpenedUrls);
		Leave(xf.closeButton, SM.Menu);
		Assert.False(xf.exclusivesView.activeSelf);
		// Opened again: the carousel holds the one panel, not a second.
		Engine.Run(1);
		Leave(menu.xfButton.gameObject, SM.Exclusives);
		Engine.Run(1);
		Assert.Single(xf.exclusivesCarousel.content.GetComponentsInChildren<InfoCarouselItem>());
	}

	// Menu without the camera allowed: its close leads to the no-camera screen, with the count of my videos on its badge.
	NoCameraStateController GoNoCamera() {
		// Two complete video folders, so the badge should read 2.
		foreach (string n in new[] { "a", "b" }) {
			string dir = Path.Combine(Data, "MyVideoAssets", n);
			Directory.CreateDirectory(dir);
			File.WriteAllBytes(Path.Combine(dir, "video.mp4"), new byte[0]);
			File.WriteAllBytes(Path.Combine(dir, "thumb.jpeg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
			File.WriteAllText(Path.Combine(dir, "RawJson.json"), "{\"id\":\"" + n + "\"}");
		}
		var menu = GoMenu();
		// Changed after GoMenu so that Home is reached first and only closing the menu leads to
		// NoCamera.
		AllowCameraPlugin.PermissionType = 0;
		Leave(menu.closeButton, SM.NoCamera);
		return Find<NoCameraStateController>();
	}

	[Fact]
	public void NoCameraShowsItsScreenAndGoesToSettingsGalleryAndMenu() {
		var noCam = GoNoCamera();
		foreach (var go in new[] { noCam.noCameraView, noCam.openSettingsButton, noCam.galleryButton, noCam.infoButton, noCam.myVideosBadge })
			Assert.True(go.activeInHierarchy, go.name);
		Assert.Equal("2", noCam.myVideosBadge.transform.Find("Text").GetComponent<Text>().text);
		// Opening the settings page is seen here only as a console line, so the output is captured
		// and the original writer is restored even if the click throws.
		var log = new StringWriter();
		var stdout = Console.Out;
		Console.SetOut(log);
		try { Engine.Click(noCam.openSettingsButton); } finally { Console.SetOut(stdout); }
		Assert.Contains("opening the app's settings page", log.ToString());
		Leave(noCam.galleryButton, SM.Gallery);
		Assert.False(noCam.noCameraView.activeSelf);
		// Waits for the gallery to finish opening before it is closed again.
		Engine.Run(1);
		Leave(Find<GalleryStateController>().closeButton, SM.NoCamera);
		Leave(noCam.infoButton, SM.Menu);
		Assert.False(noCam.noCameraView.activeSelf || noCam.openSettingsButton.activeSelf);
	}

	[Fact]
	public void NoCameraReturnsHomeOnceTheCameraIsAllowed() {
		var noCam = GoNoCamera();
		Engine.Run(1);
		Assert.True(IsState(SM.NoCamera));
		// Back from the settings: the first pause call is skipped, then a resume with the camera allowed goes Home at once.
		AllowCameraPlugin.PermissionType = 1;
		Engine.ApplicationPause(false);
		Assert.True(IsState(SM.NoCamera));
		Engine.ApplicationPause(true);
		Assert.True(IsState(SM.NoCamera));
		Engine.ApplicationPause(false);
		Assert.True(IsState(SM.Home));
		Assert.False(noCam.noCameraView.activeSelf);
		// Each frame in the screen checks too.
		AllowCameraPlugin.PermissionType = 0;
		Leave(Find<HomeStateController>().menuButton, SM.Menu);
		Leave(Find<MenuStateController>().closeButton, SM.NoCamera);
		Engine.Run(1);
		Assert.True(IsState(SM.NoCamera));
		AllowCameraPlugin.PermissionType = 1;
		Engine.Step();
		Assert.True(IsState(SM.Home));
		// A resume elsewhere leaves the user where they are.
		Leave(Find<HomeStateController>().menuButton, SM.Menu);
		// A pause and resume while in Menu keeps the state, even with the camera allowed.
		Engine.ApplicationPause(true);
		Engine.ApplicationPause(false);
		Assert.True(IsState(SM.Menu));
	}

	[Fact]
	public void LoadingAnimationsAnswerTheirNotificationsAndSpin() {
		BuildScene();
		var big = Find<LoadingAnimationController>();
		var medium = Find<MediumLoadingAnimationController>();
		var small = Find<FullScreenVideoPlayerController>().loadingAnimation.GetComponent<SmallLoadingAnimationController>();
		var nc = NotificationCenter.DefaultCenter;
		// All spinners start hidden.
		Assert.False(big.logo.activeSelf || big.innerRing.activeSelf || medium.innerRing.activeSelf || small.gameObject.activeSelf);
		nc.PostNotification(null, "StartLoadingAnimation");
		nc.PostNotification(null, "DisplayLoadingMessage", "Processing your video...");
		nc.PostNotification(null, "StartMediumLoadingAnimation");
		nc.PostNotification(null, "DisplayMediumLoadingMessage", "Loading videos...");
		small.StartLoadingAnimation();
		Assert.True(big.logo.activeSelf && big.outterRing.activeSelf && big.innerRing.activeSelf && big.messageText.activeSelf);
		Assert.Equal("Processing your video...", big.messageText.GetComponent<Text>().text);
		Assert.True(medium.innerRing.activeSelf && medium.outterRing.activeSelf && medium.messageText.activeSelf);
		Assert.Equal("Loading videos...", medium.messageText.GetComponent<Text>().text);
		Assert.True(small.gameObject.activeInHierarchy && small.innerRing.activeSelf);
		// 144 degrees a second about z: after 1.25 s each inner ring is half way round.
		Func<GameObject, float> halfTurn = ring => Math.Abs(ring.transform.rotation.z);
		Engine.Run(1.25f);
		foreach (var ring in new[] { big.innerRing, medium.innerRing, small.innerRing })
			Assert.Equal(1f, halfTurn(ring), 2);
		nc.PostNotification(null, "StopLoadingAnimation");
		nc.PostNotification(null, "StopMediumLoadingAnimation");
		small.StopLoadingAnimation();
		Assert.False(big.logo.activeSelf || big.innerRing.activeSelf || medium.innerRing.activeSelf || small.gameObject.activeSelf);
		// Stopping a spinner leaves its message showing; the message has its own hide
		// notification.
		Assert.True(big.messageText.activeSelf && medium.messageText.activeSelf);
		nc.PostNotification(null, "HideLoadingMessage");
		nc.PostNotification(null, "HideMediumLoadingMessage");
		Assert.False(big.messageText.activeSelf || medium.messageText.activeSelf);
	}

	[Fact]
	public void BlurControllersAnswerTheScreensNotifications() {
		var menu = GoMenu();
		// A camera counts as blurred when its BlurEffect component is enabled.
		Func<string, bool> blurred = cam => FindObject(cam).GetComponent<BlurEffect>().enabled;
		// The screens' own posts: the menu and about blur the video, home takes it off.
		Assert.True(blurred("Video Camera"));
		Leave(menu.aboutButton.gameObject, SM.About);
		Assert.True(blurred("Video Camera"));
		Leave(Find<AboutStateController>().closeButton, SM.Menu);
		Leave(menu.closeButton, SM.Home);
		Assert.False(blurred("Video Camera"));
		var nc = NotificationCenter.DefaultCenter;
		// UI and Preview blur turn on and off on their own, without changing the video camera's
		// blur.
		foreach (string n in new[] { "UI", "Preview" }) {
			Assert.False(blurred(n + " Camera"));
			nc.PostNotification(null, "Start" + n + "CameraBlur");
			Assert.True(blurred(n + " Camera"));
			Assert.False(blurred("Video Camera"));
			nc.PostNotification(null, "Stop" + n + "CameraBlur");
			Assert.False(blurred(n + " Camera"));
		}
		// No video blur on a device older than 2014.
		CalromexLib.DeviceYear = 2013;
		nc.PostNotification(null, "StartVideoCameraBlur");
		Assert.False(blurred("Video Camera"));
	}
}
