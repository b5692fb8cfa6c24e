/// Manages the Gallery state.
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Drives the Gallery screen, which switches between two carousels: a downloaded video list when
/// isVideoCarousel is true, and the user's own videos held by AssetLoader when it is false.
/// </summary>
public class GalleryStateController : MonoBehaviour
{
    #region InspectorFields
    public GraphicRaycaster uiRaycaster;

    public GameObject galleryView;
    public GameObject closeButton;
    public GameObject galleryTabMenu;
    public GameObject galleryCarouselPanel;
    public GalleryCarousel galleryCarousel;
    public GameObject myVideosButton;
    public GameObject myVideosButtonLabel;
    public GameObject myVideosButtonUnderline;
    public GameObject videosButton;
    public GameObject noVideosPanel;

    /// <summary>
    /// The per-digit width added to the video-count underline and to the My Videos button. The base
    /// width fits a one-digit count.
    /// </summary>
    private float underlineWidthInc = 12.0f;
    private float myVideosButtonBaseWidth = 240.0f;
    #endregion

    #region PrivateFields
    /// <summary>
    /// Starts false, so the first visit opens on the user's own videos. Exit never resets it, so
    /// later visits reopen the tab that was last chosen.
    /// </summary>
    private bool isVideoCarousel;
    /// <summary>
    /// Filled one item at a time by VideoDataLoaded. A null value means nothing has arrived in this
    /// visit, which makes LoadGalleryCarousell request the list.
    /// </summary>
    private List<VideoData> videoDataList;
    /// <summary>
    /// Points at AssetLoader's own list once OnMyVideosReloaded has run. A null value means the
    /// user's videos have not been loaded in this visit.
    /// </summary>
    private List<MyVideoData> myVideoDataList;
    #endregion

    #region System
    void Start()
    {
        galleryView.SetActive(false);
        galleryCarouselPanel.SetActive(false);
        noVideosPanel.SetActive(false);

        TransitionsManager.Instance.InitTopObject(closeButton);
        TransitionsManager.Instance.InitFadeObject(galleryTabMenu, false);
        TransitionsManager.Instance.InitFadeObject(galleryView, false);

        StateMachine.NC.AddObserver(this, StateMachine.Instance.Gallery.OnEnter);
        StateMachine.NC.AddObserver(this, StateMachine.Instance.Gallery.OnExit);
    }

    void OnDestroy()
    {
        StateMachine.NC.RemoveObserver(this, StateMachine.Instance.Gallery.OnEnter);
        StateMachine.NC.RemoveObserver(this, StateMachine.Instance.Gallery.OnExit);
    }
    #endregion

    #region State
    void GalleryOnEnter()
    {
        NotificationCenter.DefaultCenter.PostNotification(this, "StartVideoCameraBlur");

        // These three observers are added on enter and removed on exit, so they respond only while
        // the Gallery is active.
        NotificationCenter.DefaultCenter.AddObserver(this, "UdpateMyVideosLabel");
        NotificationCenter.DefaultCenter.AddObserver(this, "UdpateNoVideosPanel");

        NotificationCenter.DefaultCenter.AddObserver(this, "VideoDataLoaded");

        NotificationCenter.DefaultCenter.PostNotification(this, "PauseTrackingAndFeed");
        NotificationCenter.DefaultCenter.PostNotification(this, "StopTemplate");

        galleryView.SetActive(true);
        galleryCarouselPanel.SetActive(true);

        TransitionsManager.Instance.ShowTopObject(closeButton, 0.1f, 0.0f);

        TransitionsManager.Instance.FadeInObject(galleryView, 0.1f, string.Empty, false, 0.0f);

        InitGalleryCarousel();
    }

    void GalleryOnExit()
    {
        NotificationCenter.DefaultCenter.PostNotification(this, "StopVideoCameraBlur");

        NotificationCenter.DefaultCenter.RemoveObserver(this, "UdpateMyVideosLabel");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "UdpateNoVideosPanel");

        NotificationCenter.DefaultCenter.RemoveObserver(this, "VideoDataLoaded");
        // This also removes a reload observer that may still be waiting, so a reload that finishes
        // after exit cannot add items to the carousel.
        NotificationCenter.DefaultCenter.RemoveObserver(this, "OnMyVideosReloaded");

        // Stops any loading animation or message that a load still in flight would otherwise leave
        // on screen.
        NotificationCenter.DefaultCenter.PostNotification(this, "StopLoadingAnimation");
        NotificationCenter.DefaultCenter.PostNotification(this, "HideLoadingMessage");
        NotificationCenter.DefaultCenter.PostNotification(this, "StopMediumLoadingAnimation");
        NotificationCenter.DefaultCenter.PostNotification(this, "HideMediumLoadingMessage");

        NotificationCenter.DefaultCenter.PostNotification(this, "StopTemplate");

        ContentDownload.Instance.CancelAllRequests();

        // Each downloaded VideoData is disposed because this controller created the list.
        // myVideoDataList is only released, because it belongs to AssetLoader.
        if (videoDataList != null)
        {
            foreach (VideoData data in videoDataList)
            {
                data.Dispose();
            }
            videoDataList.Clear();
        }
        
        videoDataList = null;

        myVideoDataList = null;

        // The scroll is reset only if items were added, so the next visit begins with an empty
        // carousel.
        if (galleryCarousel.GetItemCount() > 0)
        {
            galleryCarousel.ResetScroll();
        }

        galleryView.SetActive(false);
        galleryCarouselPanel.SetActive(false);
        noVideosPanel.SetActive(false);
    }
    #endregion

    #region Gallery
    void InitGalleryCarousel()
    {
        // Both lists are cleared so that LoadGalleryCarousell fetches the data fresh.
        videoDataList = null;
        myVideoDataList = null;

        if (galleryCarousel != null)
        {
            galleryCarousel.Init();
            LoadGalleryCarousell();
        }
    }

    /// <summary>
    /// Appends each VideoData as its notification arrives and creates the list when the first one
    /// comes. The order is fixed later by sorting on position when the videos tab is shown.
    /// </summary>
    void VideoDataLoaded(Notification noti)
    {
        if (videoDataList == null)
        {
            videoDataList = new List<VideoData>();
        }

        videoDataList.Add((VideoData)noti.data);
    }

    /// <summary>
    /// Empties the carousel and hides the tab menu at once, then fills the carousel for the current
    /// tab. The tab menu fades back in through UpdateTabMenu only after the items are added, or
    /// after the asynchronous load completes.
    /// </summary>
    void LoadGalleryCarousell()
    {
        noVideosPanel.SetActive(false);

        if (galleryCarousel.GetItemCount() > 0)
        {
            galleryCarousel.ResetScroll();
        }

        galleryCarousel.ResetScrollPosition();

        TransitionsManager.Instance.FadeOutObject(galleryTabMenu, 0.0f, string.Empty, false, 0.0f);

        if (isVideoCarousel)
        {
            // With no VideoData received yet, the carousel is filled from the downloaded id list
            // instead, so items are added as string ids rather than data objects.
            if (videoDataList == null)
            {
                NotificationCenter.DefaultCenter.PostNotification(this, "StartMediumLoadingAnimation");
                NotificationCenter.DefaultCenter.PostNotification(this, "DisplayMediumLoadingMessage", "Loading videos...");

                // Earlier requests are cancelled so that only this list request is in flight.
                ContentDownload.Instance.CancelAllRequests();

                ContentDownload.Instance.GetVideoList((List<string> videoIdList) =>
                    {
                        // The user may switch to My Videos before the list arrives. In that case
                        // the callback adds nothing, so the other tab's carousel stays unchanged.
                        if (!isVideoCarousel)
                            return;

                        for (int i = 0; i < videoIdList.Count; i++)
                        {
                            galleryCarousel.AddItem(i, videoIdList[i]);
                        }

                        NotificationCenter.DefaultCenter.PostNotification(this, "StopMediumLoadingAnimation");
                        NotificationCenter.DefaultCenter.PostNotification(this, "HideMediumLoadingMessage");

                        UpdateTabMenu();
                    });
            }
            else
            {
                // OrderBy is stable, so videos with equal positions keep their arrival order. For
                // example, positions 2, 0, 1 become 0, 1, 2 before being added at indices 0 to 2.
                videoDataList = videoDataList.OrderBy(x => x.position).ToList();

                for (int i = 0; i < videoDataList.Count; i++)
                {
                    galleryCarousel.AddItem(i, videoDataList[i]);
                }

                UpdateTabMenu();
            }

            Calromex.Analytics.LogScreen(Calromex.Analytics.Screen.TopPicks);
        }
        else
        {
            // Both branches register the observer, because OnMyVideosReloaded always removes it.
            // Registering before the direct call keeps each add matched with a remove.
            if (myVideoDataList == null)
            {
                NotificationCenter.DefaultCenter.PostNotification(this, "StartMediumLoadingAnimation");
                NotificationCenter.DefaultCenter.PostNotification(this, "DisplayMediumLoadingMessage", "Loading videos...");

                NotificationCenter.DefaultCenter.AddObserver(this, "OnMyVideosReloaded");
                AssetLoader.Instance.ReloadMyVideos();
            }
            else
            {
                NotificationCenter.DefaultCenter.AddObserver(this, "OnMyVideosReloaded");
                OnMyVideosReloaded();
            }
            Calromex.Analytics.LogScreen(Calromex.Analytics.Screen.MyGallery);
        }
    }

    void OnMyVideosReloaded()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "OnMyVideosReloaded");

        // The field now shares AssetLoader's list instead of holding a copy.
        myVideoDataList = AssetLoader.Instance.myVideoDataList;

        // An empty list shows the no-videos panel and adds no items. The tab menu is still updated
        // and the loading UI is still stopped, so the user can switch tabs.
        if (myVideoDataList.Count > 0)
        {
            noVideosPanel.SetActive(false);
            for (int i = 0; i < myVideoDataList.Count; i++)
            {
                galleryCarousel.AddItem(i, myVideoDataList[i]);
            }
        }
        else
        {
            noVideosPanel.SetActive(true);
        }

        UpdateTabMenu();
        NotificationCenter.DefaultCenter.PostNotification(this, "StopMediumLoadingAnimation");
        NotificationCenter.DefaultCenter.PostNotification(this, "HideMediumLoadingMessage");
    }

    /// <summary>
    /// Refreshes the count label and makes only the other tab's button pressable, so the tab
    /// already on screen cannot be reloaded by pressing it again.
    /// </summary>
    void UpdateTabMenu()
    {
        UdpateMyVideosLabel();

        Button myVideosBtn = myVideosButton.GetComponent<Button>();
        Button videosBtn = videosButton.GetComponent<Button>();

        if (isVideoCarousel)
        {
            myVideosBtn.interactable = true;
            videosBtn.interactable = false;
        }
        else
        {
            myVideosBtn.interactable = false;
            videosBtn.interactable = true;
        }

        // The tab menu fades in over 0.5 seconds, after LoadGalleryCarousell hid it instantly.
        TransitionsManager.Instance.FadeInObject(galleryTabMenu, 0.5f, string.Empty, false, 0.0f);
    }

    /// <summary>
    /// Sizes the underline and button by the number of digits in the count. For example, 7 videos
    /// is 1 digit, giving an underline of 12 and a button of 240. 125 videos is 3 digits, giving an
    /// underline of 36 and a button of 240 + 12 × 2 = 264.
    /// </summary>
    void UdpateMyVideosLabel()
    {
        int numVideos = AssetLoader.Instance.myVideoDataList.Count;

        myVideosButtonLabel.GetComponent<Text>().text = numVideos.ToString();

        int numVideoChars = numVideos.ToString().Length;
        float underlineWidth = underlineWidthInc * numVideoChars;

        RectTransform underlineRect = myVideosButtonUnderline.GetComponent<RectTransform>();
        underlineRect.sizeDelta = new Vector2(underlineWidth, underlineRect.sizeDelta.y);

        float myVideosButtonWidth = myVideosButtonBaseWidth + (underlineWidthInc * (numVideoChars - 1));

        RectTransform myVideosButtonRect = myVideosButton.GetComponent<RectTransform>();
        myVideosButtonRect.sizeDelta = new Vector2(myVideosButtonWidth, myVideosButtonRect.sizeDelta.y);
    }

    /// <summary>
    /// This only ever turns the panel on. Hiding it is left to LoadGalleryCarousell and
    /// OnMyVideosReloaded.
    /// </summary>
    void UdpateNoVideosPanel()
    {
        int numVideos = AssetLoader.Instance.myVideoDataList.Count;

        if (numVideos == 0)
        {
            noVideosPanel.SetActive(true);
        }
    }

    public void ShowMyVideos()
    {
        isVideoCarousel = false;
        LoadGalleryCarousell();
    }

    public void ShowVideos()
    {
        // With no connection the tab does not change. The dialog's single OK button has an empty
        // callback.
        if (Calromex.NetworkConnectivity.CheckStatus() == Calromex.NetworkConnectivity.Status.NoConnection)
        { // No Internet connection
            NativeDialogs.Instance.ShowMessageBox(GlobalStrings.DIALOGUE_INTERNET_ERROR, string.Empty, new string[] { "OK" }, false, (string btn) =>
                {
                });
            return;
        }

        isVideoCarousel = true;
        LoadGalleryCarousell();
    }
    #endregion

    #region Close
    /// <summary>
    /// Changes state immediately, with no exit transition. The Home or NoCamera choice matches the
    /// one in OnGalleryStateControllerClose.
    /// </summary>
    public void GoHome()
    {
        bool hasCameraPermissions = AllowCameraPlugin.Instance.HasCameraPermissions();

        if (hasCameraPermissions)
        {
            StateMachine.Instance.ChangeState(StateMachine.Instance.Home);
        }
        else
        {
            StateMachine.Instance.ChangeState(StateMachine.Instance.NoCamera);
        }
    }

    /// <summary>
    /// The tab menu and view fade out with zero duration, and the state changes only after the
    /// close button's hide transition posts its completion name.
    /// </summary>
    public void GoBack()
    {
        NotificationCenter.DefaultCenter.AddObserver(this, "OnGalleryStateControllerClose");
        TransitionsManager.Instance.FadeOutObject(galleryTabMenu, 0.0f, string.Empty, false, 0.0f);
        TransitionsManager.Instance.FadeOutObject(galleryView, 0.0f, string.Empty, false, 0.0f);
        TransitionsManager.Instance.HideTopObject(closeButton, "OnGalleryStateControllerClose");
    }

    void OnGalleryStateControllerClose()
    {
        // The observer is removed first so the close path runs once. The next state depends on
        // whether camera permission is currently granted.
        NotificationCenter.DefaultCenter.RemoveObserver(this, "OnGalleryStateControllerClose");

        bool hasCameraPermissions = AllowCameraPlugin.Instance.HasCameraPermissions();

        if (hasCameraPermissions)
        {
            StateMachine.Instance.ChangeState(StateMachine.Instance.Home);
        }
        else
        {
            StateMachine.Instance.ChangeState(StateMachine.Instance.NoCamera);
        }
    }
    #endregion
}
