// Stand-in for the app's Unity scene: builds in code the objects, components, references and button listeners a scene file would hold.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Static builder: Build fills Root with the whole hierarchy, Example makes one component on its
/// own, and each private helper creates one object under a parent and returns it or its main
/// component, so Build can create and wire a field in one expression.
/// </summary>
public static class MainScene {

	/// <summary>
	/// Set only by Build, so it stays null when only Example runs; Program's Print relies on that
	/// null to decide whether to print each UI object's position and size.
	/// </summary>
	public static GameObject Root { get; private set; }

	/// Builds everything under an inactive root and activates it at the end, so every Awake runs
	/// on activation with all references set, as when a scene loads.
	public static void Build() {
		Root = new GameObject("Scene");
		// Must come before any child is made: objects under an inactive root get no Awake or
		// OnEnable as their components are added, so their code cannot yet see the fields this
		// method assigns further down.
		Root.SetActive(false);
		Transform r = Root.transform;

		// Cameras, the live video and the managers
		Obj("UI Camera", r, typeof(Camera), typeof(UIBlurController));
		Obj("Modals Camera", r, typeof(Camera), typeof(ModalsBlurController));
		Obj("Preview Camera", r, typeof(Camera), typeof(PreviewBlurController));
		var videoCam = Obj("Video Camera", r, typeof(Camera), typeof(TemplateBlurController));
		// With this tag, Camera.main returns the video camera rather than any of the other cameras
		// built here.
		videoCam.tag = "MainCamera";
		var objCam = Obj("Objects Camera", r, typeof(Camera));
		var videoCtrl = Obj("VideoController", r, typeof(VideoController));
		// The renderer sits under VideoController and is later handed to TemplateController; its
		// material is created right away, while everything is still inactive.
		var videoRenderer = Obj("VideoRenderer", videoCtrl.transform, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshRenderer>();
		videoRenderer.sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
		videoRenderer.sharedMaterial.SetTexture("_MainTex", new Texture2D(1280, 720));   // the camera image the tracker SDK draws
		// Components whose fields must be wired are added with AddComponent after Obj, which
		// returns the typed component; Obj's type list only hands back the GameObject.
		var tracker = Obj("Tracker", r).AddComponent<Tracker>();
		var testTemplateObjects = Obj("TestTemplateObjects", r);
		Obj("AppSettings", r, typeof(AppSettings));
		// TemplateController gets both cameras, the video renderer and the tracker, so all of
		// those objects must already exist at this point.
		var templates = Obj("TemplateController", r).AddComponent<TemplateController>();
		templates.vidcam = videoCam.GetComponent<Camera>();
		templates.objCam = objCam.GetComponent<Camera>();
		templates.vidRender = videoRenderer;
		templates.tracker = tracker;
		Obj("MusicController", r, typeof(MusicController));
		var recorder = Obj("RecordController", r).AddComponent<RecordController>();
		// Capture, iVidCapPro and iVidCapProVideo share one child object of RecordController, and
		// that child is what captureGO holds.
		recorder.captureGO = Obj("Capture", recorder.transform, typeof(Capture), typeof(iVidCapPro), typeof(iVidCapProVideo));

		// Main canvas: the screens
		var canvas = Canvas("Main Canvas", r);
		// The main canvas's raycaster is shared: the gallery controller gets it, and so does the
		// TV modal, besides its own canvas's raycaster.
		var mainRaycaster = canvas.GetComponent<GraphicRaycaster>();
		Transform c = canvas.transform;

		var loading = Obj("LoadingStateController", c).AddComponent<LoadingStateController>();
		loading.background = Obj("Background", loading.transform, typeof(Image));
		// Off deactivates and returns the same object, so a view can start hidden in the same
		// assignment that stores it.
		loading.loadingView = Off(Obj("LoadingView", loading.transform));
		loading.introVideo = Off(Video("IntroVideo", loading.loadingView.transform).gameObject);
		// The file path goes into the player's field straight after creation, while the object is
		// still inactive, so it is in place when the player first wakes.
		loading.introVideo.GetComponent<MediaPlayerCtrl>().m_strFileName = "IntroVideo/intro.mp4";
		loading.blockerPopup = Off(Obj("BlockerPopup", loading.loadingView.transform, typeof(Image)));
		Txt("Text", loading.blockerPopup.transform, GlobalStrings.DIALOGUE_BLOCK_SHUTDOWN);

		var noCam = Obj("NoCameraStateController", c).AddComponent<NoCameraStateController>();
		noCam.noCameraView = Off(Obj("NoCameraView", noCam.transform, typeof(Image)));
		Txt("Text", noCam.noCameraView.transform, "Please allow access to your camera");
		noCam.openSettingsButton = Btn("OpenSettingsButton", noCam.transform, noCam.OpenSettings, "Open settings");
		// Without a label, Btn adds no Text child, so icon buttons like this one have only their
		// Image.
		noCam.galleryButton = Btn("GalleryButton", noCam.transform, noCam.GoGallery);
		// The badge starts inactive, with an empty text, under the gallery button it belongs to.
		noCam.myVideosBadge = Badge(noCam.galleryButton.transform);
		noCam.infoButton = Btn("InfoButton", noCam.transform, noCam.GoMenu);

		var home = Obj("HomeStateController", c).AddComponent<HomeStateController>();
		home.cameraView = Off(Obj("CameraView", home.transform, typeof(RawImage)));
		home.vignetteOverlay = Off(Obj("VignetteOverlay", home.transform, typeof(Image)));
		home.tempBackground = Off(Obj("TempBackground", home.transform, typeof(Image), typeof(CanvasGroup)));
		home.homeView = Off(Obj("HomeView", home.transform, typeof(CanvasGroup)));
		Transform hv = home.homeView.transform;
		home.recordButton = Btn("RecordButton", hv, home.GoCountdown);
		home.templatesCarouselPanel = Obj("TemplatesCarouselPanel", hv);
		// Carousel returns the carousel component itself; 300 by 300 sets both the scroll viewport
		// and each item's size.
		home.templateCarousel = Carousel<TemplateCarousel>("TemplateCarousel", home.templatesCarouselPanel.transform, 300, 300);
		// The name label is a sibling of the carousel under the panel, not a child of it, and only
		// its GameObject is stored.
		home.templateCarousel.selectedNameLabel = Txt("SelectedNameLabel", home.templatesCarouselPanel.transform).gameObject;
		// Receives the TestTemplateObjects object created with the managers above.
		home.templateCarousel.testTemplateObjetcs = testTemplateObjects;
		// The looping carousel shifts items and content by whole itemWidths, so its items are spaced at full width.
		home.templateCarousel.scaleMin = 1;
		home.musicCarouselPanel = Obj("MusicCarouselPanel", hv);
		home.musicCarousel = Carousel<MusicCarousel>("MusicCarousel", home.musicCarouselPanel.transform, 300, 300);
		home.musicCarousel.selectedNameLabel = Txt("SelectedNameLabel", home.musicCarouselPanel.transform).gameObject;
		home.rotateCameraButton = Btn("RotateCameraButton", hv, home.SwitchCamera);
		home.galleryButton = Btn("GalleryButton", hv, home.GoGallery);
		home.myVideosBadge = Badge(home.galleryButton.transform);
		home.menuButton = Btn("MenuButton", hv, home.GoMenu);
		home.tracker = tracker;
		// The home controller's list holds the loading screen's blocker popup, so the two
		// controllers work on the same popup object.
		home.blockPopupObjs = new List<GameObject> { loading.blockerPopup };
		// This close button is added only now because its listener is a method of the home
		// controller, which did not exist when the popup was built.
		Btn("CloseButton", loading.blockerPopup.transform, home.CloseBlockPopup);

		var countdown = Obj("CountdownStateController", c).AddComponent<CountdownStateController>();
		countdown.countdownView = Off(Obj("CountdownView", countdown.transform));
		countdown.countdownText = Txt("CountdownText", countdown.countdownView.transform);
		countdown.cancelButton = Btn("CancelButton", countdown.countdownView.transform, countdown.GoHome);

		var recording = Obj("RecordingStateController", c).AddComponent<RecordingStateController>();
		recording.recordingView = Off(Obj("RecordingView", recording.transform, typeof(CanvasGroup)));
		recording.progressBar = Off(Obj("ProgressBar", recording.transform, typeof(Image)));
		recording.cancelButton = Btn("CancelButton", recording.recordingView.transform, recording.GoHome);
		// The skip button starts inactive, while the cancel button beside it stays visible.
		recording.skipButton = Off(Btn("SkipButton", recording.recordingView.transform, recording.GoRecordingFinished));
		recording.recordController = recorder;

		var lyrics = Obj("LyricsManager", c, typeof(CanvasGroup), typeof(LyricsManager));
		// The lyrics object lives on the main canvas but is handed to the music carousel, so that
		// carousel must already exist here.
		home.musicCarousel.lyricsContainer = lyrics;

		var finished = Obj("RecordingFinishedStateController", c).AddComponent<RecordingFinishedStateController>();
		finished.previewView = Off(Obj("PreviewView", finished.transform));
		finished.cancelButton = Btn("CancelButton", finished.transform, finished.ClosePreview);
		// The TV panel's controller is added after Obj so its fields can be set; the
		// finished-state controller keeps only the panel's GameObject.
		var tv = Obj("AppearOnTVView", finished.transform, typeof(CanvasGroup)).AddComponent<AppearOnTVController>();
		finished.appearOnTVView = tv.gameObject;
		tv.title = Txt("Title", tv.transform).gameObject;
		tv.body = Txt("Body", tv.transform).gameObject;
		// Of these buttons, Watch and Delete call the finished-state controller, and the rest call
		// the TV panel's controller.
		Btn("PreviewButton", tv.transform, finished.ShowPreview, "Watch");
		Btn("DeleteButton", tv.transform, finished.GoHome, "Delete");
		Btn("VenueButton", tv.transform, tv.ShowCityPopup, "Select a venue");
		Btn("YesButton", tv.transform, tv.SetToAppearOnTV, "Yes");
		Btn("NotNowButton", tv.transform, tv.NotNowPressed, "Not now");
		Btn("TCButton", tv.transform, tv.GoTC, "Terms & Conditions");
		tv.cityPopupGO = Obj("CityPopup", tv.transform, typeof(Image));
		// The Dropdown helper wires CitySelectionChanged to the dropdown's value change, which
		// passes the index of the selected option.
		tv.cityDropdown = Dropdown(tv.cityPopupGO.transform, tv.CitySelectionChanged);
		Btn("CloseButton", tv.cityPopupGO.transform, tv.HideCityPopup, "OK");

		var upload = Obj("UploadStateController", c).AddComponent<UploadStateController>();
		upload.loadingView = Off(Obj("LoadingView", upload.transform));
		upload.uploadView = Off(Obj("UploadView", upload.transform, typeof(CanvasGroup)));
		// The upload view and the share canvas each get their own SharePanel, built by the same
		// helper.
		upload.sharePanel = SharePanel(upload.uploadView.transform).gameObject;
		upload.closeButton = Btn("CloseButton", upload.transform, upload.GoClose);

		var gallery = Obj("GalleryStateController", c).AddComponent<GalleryStateController>();
		gallery.uiRaycaster = mainRaycaster;
		gallery.galleryView = Off(Obj("GalleryView", gallery.transform, typeof(CanvasGroup)));
		gallery.galleryTabMenu = Obj("GalleryTabMenu", gallery.galleryView.transform, typeof(CanvasGroup));
		gallery.myVideosButton = Btn("MyVideosButton", gallery.galleryTabMenu.transform, gallery.ShowMyVideos, GlobalStrings.GALLERY_MY_VIDEOS_LABEL);
		// Count is a second Text child of the button, next to the Text child that Btn made for the
		// label.
		gallery.myVideosButtonLabel = Txt("Count", gallery.myVideosButton.transform).gameObject;
		gallery.myVideosButtonUnderline = Obj("Underline", gallery.myVideosButton.transform, typeof(Image));
		gallery.videosButton = Btn("VideosButton", gallery.galleryTabMenu.transform, gallery.ShowVideos, "TOP PICKS");
		gallery.noVideosPanel = Off(Obj("NoVideosPanel", gallery.galleryView.transform));
		Txt("Text", gallery.noVideosPanel.transform, "You have no videos yet");
		// The carousel panel hangs from the gallery controller, not from galleryView, so
		// deactivating galleryView does not hide it.
		gallery.galleryCarouselPanel = Off(Obj("GalleryCarouselPanel", gallery.transform));
		// Gallery items are 960 by 540, a 16:9 size, and the viewport has the same size.
		gallery.galleryCarousel = Carousel<GalleryCarousel>("GalleryCarousel", gallery.galleryCarouselPanel.transform, 960, 540);
		gallery.closeButton = Btn("CloseButton", gallery.transform, gallery.GoBack);

		var menu = Obj("MenuStateController", c).AddComponent<MenuStateController>();
		menu.topLeftAnchor = Obj("TopLeftAnchor", menu.transform);
		menu.bottomRightAnchor = Obj("BottomRightAnchor", menu.transform);
		// The anchors are placed half a screen from the menu object, which sits at the canvas
		// centre. Integer division truncates: a 1080 by 1920 screen gives (-540, 960) and (540,
		// -960), and a width of 1081 still gives -540 and 540.
		menu.topLeftAnchor.transform.localPosition = new Vector3(-Screen.width / 2, Screen.height / 2, 0);
		menu.bottomRightAnchor.transform.localPosition = new Vector3(Screen.width / 2, -Screen.height / 2, 0);
		menu.menuView = Off(Obj("MenuView", menu.transform, typeof(Image)));
		// These four fields hold Button components, so GetComponent narrows the GameObject that
		// Btn returns.
		menu.tipsButton = Btn("TipsButton", menu.transform, menu.GoTips, "Tips & Tricks").GetComponent<Button>();
		menu.aboutButton = Btn("AboutButton", menu.transform, menu.GoAbout, "About").GetComponent<Button>();
		menu.xfButton = Btn("ExclusivesButton", menu.transform, menu.GoExclusives, "Exclusives").GetComponent<Button>();
		menu.tcButton = Btn("TCButton", menu.transform, menu.GoTCs, "Terms & Conditions").GetComponent<Button>();
		menu.versionText = Txt("VersionText", menu.menuView.transform);
		menu.closeButton = Btn("CloseButton", menu.transform, menu.GoBack);

		var about = Obj("AboutStateController", c).AddComponent<AboutStateController>();
		about.aboutView = Off(Obj("AboutView", about.transform, typeof(Image)));
		Txt("Text", about.aboutView.transform, "Record a music video with a face filter and a song.");
		// Btn gets no action here because the target, a SeeMoreLinkButton, is only added to the
		// button's own object afterwards; the next line wires it.
		var seeMore = Btn("SeeMoreButton", about.aboutView.transform, null, "See more").AddComponent<SeeMoreLinkButton>();
		seeMore.GetComponent<Button>().onClick.AddListener(seeMore.ButtonClicked);
		about.closeButton = Btn("CloseButton", about.transform, about.GoHome);

		var tips = Obj("TipsStateController", c).AddComponent<TipsStateController>();
		tips.tipsView = Off(Obj("TipsView", tips.transform, typeof(Image)));
		tips.tipsCarouselPanel = Off(Obj("TipsCarouselPanel", tips.transform));
		tips.tipsCarousel = Carousel<InfoCarousel>("TipsCarousel", tips.tipsCarouselPanel.transform, 800, 1200);
		tips.closeButton = Btn("CloseButton", tips.transform, tips.GoHome);

		var exclusives = Obj("ExclusivesStateController", c).AddComponent<ExclusivesStateController>();
		exclusives.exclusivesView = Off(Obj("ExclusivesView", exclusives.transform, typeof(Image)));
		exclusives.exclusivesCarouselPanel = Off(Obj("ExclusivesCarouselPanel", exclusives.transform));
		exclusives.exclusivesCarousel = Carousel<InfoCarousel>("ExclusivesCarousel", exclusives.exclusivesCarouselPanel.transform, 800, 1200);
		exclusives.closeButton = Btn("CloseButton", exclusives.transform, exclusives.GoHome);

		// Modal canvases, each with its own raycaster
		var tcCanvas = Canvas("TC Canvas", r);
		// Each modal controller sits on its canvas object itself and takes the raycaster that the
		// Canvas helper added there.
		var tc = tcCanvas.AddComponent<TCController>();
		tc.uiRaycaster = tcCanvas.GetComponent<GraphicRaycaster>();
		tc.tcView = Obj("TCView", tcCanvas.transform, typeof(Image), typeof(CanvasGroup));
		tc.tcScrollPanel = Obj("TCScrollPanel", tc.tcView.transform, typeof(ScrollRect));
		var tcContent = Obj("Content", tc.tcScrollPanel.transform);
		// The scroll rect moves only the rect set as its content, so the text and the privacy
		// button are placed inside Content.
		tc.tcScrollPanel.GetComponent<ScrollRect>().content = tcContent.GetComponent<RectTransform>();
		Txt("Text", tcContent.transform, "Terms and conditions");
		Btn("PrivacyPolicyButton", tcContent.transform, tc.OpenPrivacyPolicy, "Privacy policy");
		tc.closeButton = Btn("CloseButton", tcCanvas.transform, tc.Close);

		var tvCanvas = Canvas("TV Canvas", r);
		var tvModal = tvCanvas.AddComponent<TVController>();
		tvModal.uiRaycaster = tvCanvas.GetComponent<GraphicRaycaster>();
		// The TV modal takes two raycasters: its own canvas's and the main canvas's.
		tvModal.mainuiRaycaster = mainRaycaster;
		tvModal.tvView = Obj("TVView", tvCanvas.transform, typeof(Image), typeof(CanvasGroup));
		Transform tvv = tvModal.tvView.transform;
		tvModal.title = Txt("Title", tvv).gameObject;
		tvModal.body = Txt("Body", tvv).gameObject;
		Btn("VenueButton", tvv, tvModal.ShowCityPopup, "Select a venue");
		Btn("YesButton", tvv, tvModal.YesButtonPressed, "Yes");
		Btn("NotNowButton", tvv, tvModal.NotNowPressed, "Not now");
		Btn("TCButton", tvv, tvModal.GoTC, "Terms & Conditions");
		Btn("CloseButton", tvv, tvModal.HideTVModal);
		tvModal.cityPopupGO = Off(Obj("CityPopup", tvv, typeof(Image)));
		tvModal.cityDropdown = Dropdown(tvModal.cityPopupGO.transform, tvModal.CitySelectionChanged);
		// This close button belongs to the city popup and is separate from the view's close
		// button, although both have the same name.
		Btn("CloseButton", tvModal.cityPopupGO.transform, tvModal.HideCityPopup, "OK");

		var shareCanvas = Canvas("Share Canvas", r);
		var share = shareCanvas.AddComponent<ShareController>();
		share.uiRaycaster = shareCanvas.GetComponent<GraphicRaycaster>();
		share.shareView = Obj("ShareView", shareCanvas.transform, typeof(Image), typeof(CanvasGroup));
		share.sharePanel = SharePanel(share.shareView.transform).gameObject;
		share.closeButton = Btn("CloseButton", shareCanvas.transform, share.Close);

		var fullCanvas = Canvas("FullScreenVideo Canvas", r);
		// This controller's object carries its own Camera, and the video, cover, pause and close
		// controls are its children.
		var full = Obj("FullScreenVideoPlayerController", fullCanvas.transform, typeof(Camera)).AddComponent<FullScreenVideoPlayerController>();
		full.uiRaycaster = fullCanvas.GetComponent<GraphicRaycaster>();
		full.mediaPlayer = Video("VideoPlayback", full.transform);
		// mediaPlayer and videoPlayback refer to the same object, one as the player component and
		// one as its GameObject.
		full.videoPlayback = full.mediaPlayer.gameObject;
		full.coverImage = Off(Obj("CoverImage", full.transform, typeof(Image), typeof(CanvasRenderer)));
		full.pauseBtn = Btn("PauseButton", full.transform, full.VideoPreviewTapped);
		full.pauseIcon = Obj("PauseIcon", full.transform, typeof(Image));
		full.loadingAnimation = SmallLoading(full.transform);
		full.closeButton = Btn("CloseButton", full.transform, full.Close);

		var galleryCanvas = Canvas("GalleryVideo Canvas", r);
		var galleryPlayer = Obj("GalleryVideoPlayerController", galleryCanvas.transform).AddComponent<GalleryVideoPlayerController>();
		// Passing a tap action makes Video add a Button whose click calls VideoPreviewTapped, so a
		// tap on the video reaches this controller.
		galleryPlayer.videoPlayback = Video("VideoPlayback", galleryPlayer.transform, galleryPlayer.VideoPreviewTapped).gameObject;
		galleryPlayer.tint = Obj("Tint", galleryPlayer.transform, typeof(Image), typeof(CanvasRenderer));
		galleryPlayer.loadingAnimation = SmallLoading(galleryPlayer.transform);
		galleryPlayer.closeButton = Btn("CloseButton", galleryPlayer.transform, galleryPlayer.Close);

		var previewCanvas = Canvas("PreviewVideo Canvas", r);
		var preview = Obj("PreviewVideoPlayerController", previewCanvas.transform).AddComponent<PreviewVideoPlayerController>();
		preview.uiRaycaster = previewCanvas.GetComponent<GraphicRaycaster>();
		preview.videoPlayback = Video("VideoPlayback", preview.transform, preview.VideoPreviewTapped).gameObject;
		preview.pauseIcon = Obj("PauseIcon", preview.transform, typeof(Image));

		// Loading animations, on top of everything
		var loaderCanvas = Canvas("Loading Canvas", r);
		var loader = Obj("LoadingAnimation", loaderCanvas.transform).AddComponent<LoadingAnimationController>();
		loader.logo = Obj("Logo", loader.transform, typeof(Image));
		loader.outterRing = Obj("OuterRing", loader.transform, typeof(Image));
		loader.innerRing = Obj("InnerRing", loader.transform, typeof(Image));
		// The large loader's message starts hidden, while the medium loader's message text stays
		// active.
		loader.messageText = Off(Txt("MessageText", loader.transform).gameObject);
		var medium = Obj("MediumLoadingAnimation", loaderCanvas.transform).AddComponent<MediumLoadingAnimationController>();
		medium.outterRing = Obj("OuterRing", medium.transform, typeof(Image));
		medium.innerRing = Obj("InnerRing", medium.transform, typeof(Image));
		medium.messageText = Txt("MessageText", medium.transform).gameObject;

		// Activating the root is the last step: it wakes every component at once, now with all
		// fields set.
		Root.SetActive(true);
	}

	/// An example or test component of the app in the objects its own scene held: Resources/Examples/<name>.prefab when
	/// there is one, else the component alone (AudioManagerTest with the shipped songs' clips). Returns its object, "Examples".
	public static GameObject Example(Type type) {
		// Looks up a prefab named after the type's short name; a missing asset, or one that is not
		// a GameObject, gives null.
		var prefab = Resources.Load("Examples/" + type.Name) as GameObject;
		// With a prefab, the first component of the instance that is of the type is taken, and
		// First throws if there is none. Without a prefab, a new object holds only that component.
		Component c = prefab != null ? UnityEngine.Object.Instantiate(prefab).GetComponentsInChildren<Component>().First(type.IsInstanceOfType) : new GameObject("").AddComponent(type);
		// Setting a component's name renames its GameObject, so the returned object is called
		// Examples in both cases.
		c.name = "Examples";
		// Every file in StreamingAssets/MusicAssets is opened as an asset bundle and its song.wav
		// asset taken as a clip. Both lists get the same array, with one clip per file, or an
		// empty array if the folder has no files.
		if (c is AudioManagerTest a)
			a.musicClipsList = a.soundsClipsList = Directory.GetFiles(Application.streamingAssetsPath + "/MusicAssets")
				.Select(f => (AudioClip)AssetBundle.LoadFromFile(f).LoadAsset("song.wav", typeof(AudioClip))).ToArray();
		return c.gameObject;
	}

	/// A GameObject under parent with the given components; under a UI parent it has a RectTransform.
	static GameObject Obj(string name, Transform parent, params Type[] comps) {
		var go = new GameObject(name);
		// The RectTransform replaces the plain Transform before parenting, so the object takes
		// part in UI layout; under a non-UI parent it keeps a plain Transform.
		if (parent is RectTransform) go.AddComponent<RectTransform>();
		// Passing false keeps the local position, rotation and scale at their defaults instead of
		// preserving a world pose.
		go.transform.SetParent(parent, false);
		// Components are added in the given order, so Image comes before Button and Camera before
		// the blur controllers.
		foreach (var t in comps) go.AddComponent(t);
		return go;
	}

	static GameObject Off(GameObject go) {
		go.SetActive(false);
		return go;
	}

	static GameObject Canvas(string name, Transform parent) {
		var go = new GameObject(name);
		// The canvas takes the screen size once, when it is built; a later change of Screen.width
		// or Screen.height does not resize it.
		go.AddComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
		go.transform.SetParent(parent, false);
		// Callers read this raycaster back with GetComponent and pass it to their modal or player
		// controller.
		go.AddComponent<GraphicRaycaster>();
		return go;
	}

	static Text Txt(string name, Transform parent, string text = "") {
		var t = Obj(name, parent, typeof(Text)).GetComponent<Text>();
		t.text = text;
		// Each text gets a new Arial font object. The default empty text lets labels be filled at
		// run time, and Program's Print skips empty texts.
		t.font = new Font("Arial");
		return t;
	}

	static GameObject Btn(string name, Transform parent, UnityAction onClick, string label = null) {
		var go = Obj(name, parent, typeof(Image), typeof(Button));
		var button = go.GetComponent<Button>();
		// The Image is the button's target graphic, so click transitions are shown on it.
		button.targetGraphic = go.GetComponent<Image>();
		// A null action leaves the button without a listener, for callers that add one themselves
		// later.
		if (onClick != null) button.onClick.AddListener(onClick);
		if (label != null) Txt("Text", go.transform, label);
		return go;
	}

	static GameObject Badge(Transform parent) {
		var badge = Off(Obj("MyVideosBadge", parent, typeof(Image)));
		Txt("Text", badge.transform);
		return badge;
	}

	static MediaPlayerCtrl Video(string name, Transform parent, UnityAction onTap = null) {
		var go = Obj(name, parent, typeof(RawImage), typeof(MediaPlayerCtrl));
		// Only a tap action adds a Button, and that Button gets no target graphic.
		if (onTap != null) go.AddComponent<Button>().onClick.AddListener(onTap);
		return go.GetComponent<MediaPlayerCtrl>();
	}

	/// <summary>
	/// Public, so a carousel can also be built outside Build; under an active parent, T wakes at
	/// AddComponent, before its content and item size are set below.
	/// </summary>
	public static T Carousel<T>(string name, Transform panel, float itemWidth, float itemHeight) where T : CarouselBase {
		// The scroll rect is one item wide; the content starts at its left edge and grows to the right.
		var go = Obj(name, panel, typeof(CustomScrollRect));
		go.GetComponent<RectTransform>().sizeDelta = new Vector2(itemWidth, itemHeight);
		var content = Obj("Content", go.transform).GetComponent<RectTransform>();
		// Anchors from (0,0) to (0,1) pin the content to the left edge and stretch it to full
		// height. With a zero size delta and pivot (0, 0.5), its width starts at 0, and a width of
		// 900 would extend 900 units to the right of the viewport's left edge.
		content.anchorMin = Vector2.zero;
		content.anchorMax = new Vector2(0, 1);
		content.pivot = new Vector2(0, 0.5f);
		content.sizeDelta = Vector2.zero;
		var scroll = go.GetComponent<CustomScrollRect>();
		scroll.content = content;
		// Vertical scrolling is off, so only horizontal dragging moves the content.
		scroll.vertical = false;
		var carousel = go.AddComponent<T>();
		carousel.content = content.gameObject;
		carousel.itemWidth = itemWidth;
		carousel.itemHeight = itemHeight;
		return carousel;
	}

	static GameObject SmallLoading(Transform parent) {
		// The full-screen player and the gallery player each get their own copy of this small
		// loader, returned as its GameObject.
		var small = Obj("SmallLoadingAnimation", parent).AddComponent<SmallLoadingAnimationController>();
		small.outterRing = Obj("OuterRing", small.transform, typeof(Image));
		small.innerRing = Obj("InnerRing", small.transform, typeof(Image));
		return small.gameObject;
	}

	static Dropdown Dropdown(Transform parent, UnityAction<int> onChange) {
		// Inside this method, Dropdown as a type means the UI component, even though the method
		// has the same name.
		var dropdown = Obj("CityDropdown", parent, typeof(Image), typeof(Dropdown)).GetComponent<Dropdown>();
		// The caption shows Select a venue until an option is picked.
		dropdown.captionText = Txt("Label", dropdown.transform, "Select a venue");
		dropdown.onValueChanged.AddListener(onChange);
		return dropdown;
	}

	static SharePanel SharePanel(Transform parent) {
		// Each share button calls the matching method on this panel, and the link button's own
		// Text child is stored as linkLabel.
		var panel = Obj("SharePanel", parent).AddComponent<SharePanel>();
		Transform p = panel.transform;
		panel.CTALabel = Txt("CTALabel", p);
		panel.FBShareButton = Btn("FBShareButton", p, panel.ShareOnFB, "Facebook");
		panel.TWShareButton = Btn("TWShareButton", p, panel.ShareOnTW, "Twitter");
		panel.WAShareButton = Btn("WAShareButton", p, panel.ShareOnWA, "WhatsApp");
		panel.EmailShareButton = Btn("EmailShareButton", p, panel.ShareOnEmail, "Email");
		panel.SMSShareButton = Btn("SMSShareButton", p, panel.ShareOnSMS, "SMS");
		panel.linkPanel = Obj("LinkPanel", p);
		panel.linkTitleLabel = Txt("LinkTitleLabel", panel.linkPanel.transform);
		panel.linkButton = Btn("LinkButton", panel.linkPanel.transform, panel.CopyShareLink);
		panel.linkLabel = Txt("LinkLabel", panel.linkButton.transform).gameObject;
		panel.confirmationLabel = Txt("ConfirmationLabel", p);
		return panel;
	}
}
