/// Manages the Home state.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Controls the Home screen: the camera preview with the template and music carousels and their
/// buttons. It also owns the tracker's pause and resume subscriptions, which other states post to.
/// </summary>
public class HomeStateController : MonoBehaviour
{
    #region InspectorFields
    public GameObject cameraView;

    public GameObject homeView;
    public GameObject recordButton;
    public GameObject templatesCarouselPanel;
    public GameObject musicCarouselPanel;
    public GameObject rotateCameraButton;
    public GameObject galleryButton;
    public GameObject menuButton;
    public GameObject myVideosBadge;
    public GameObject vignetteOverlay;

    /// <summary>
    /// Shown on entry and faded out over 0.1 seconds while homeView fades in over the same time.
    /// </summary>
    public GameObject tempBackground;

    public List<GameObject> blockPopupObjs;

    public Tracker tracker;
    public TemplateCarousel templateCarousel;
    public MusicCarousel musicCarousel;
    #endregion

    #region PrivateFields
    /// <summary>
    /// Makes the camera setup in InitCameraFeed run once for the lifetime of this component.
    /// </summary>
    private bool firstRunDone = false;
    #endregion

    #region System
    void Start()
    {
        homeView.SetActive(false);
        recordButton.SetActive(false);
        templatesCarouselPanel.SetActive(false);
        musicCarouselPanel.SetActive(false);
        rotateCameraButton.SetActive(false);
        galleryButton.SetActive(false);
        menuButton.SetActive(false);
        cameraView.SetActive(false);
        vignetteOverlay.SetActive(false);

        tempBackground.SetActive(false);

        TransitionsManager.Instance.InitOverlayObject(tempBackground, false);
        TransitionsManager.Instance.InitFadeObject(homeView, false);

        StateMachine.NC.AddObserver(this, StateMachine.Instance.Home.OnEnter);
        StateMachine.NC.AddObserver(this, StateMachine.Instance.Home.OnExit);
    }

    void OnDestroy()
    {
        StateMachine.NC.RemoveObserver(this, StateMachine.Instance.Home.OnEnter);
        StateMachine.NC.RemoveObserver(this, StateMachine.Instance.Home.OnExit);

        // These four observers are added only on the first InitCameraFeed call and are not removed
        // on exit. That lets other states pause tracking while Home is inactive, so they are
        // removed only here.
        NotificationCenter.DefaultCenter.RemoveObserver(this, "PauseTracking");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "ResumeTracking");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "PauseTrackingAndFeed");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "ResumeTrackingAndFeed");
    }
    #endregion

    #region State
    void HomeOnEnter()
    {
        // The label observer is registered only while Home is active. The direct call that follows
        // shows the current count at once, without waiting for a notification.
        NotificationCenter.DefaultCenter.AddObserver(this, "UdpateMyVideosLabel");
        Calromex.Analytics.LogScreen(Calromex.Analytics.Screen.Home);

        UdpateMyVideosLabel();

        AudioManager.Instance.StopAll();

        // The overlay is activated so the fade-out can run over the freshly shown view.
        tempBackground.SetActive(true);

        homeView.SetActive(true);
        recordButton.SetActive(true);
        templatesCarouselPanel.SetActive(true);
        musicCarouselPanel.SetActive(true);
        rotateCameraButton.SetActive(true);
        galleryButton.SetActive(true);
        menuButton.SetActive(true);

        cameraView.SetActive(true);
        vignetteOverlay.SetActive(true);

        AssetLoader.Instance.TidyUpLooseVideos();

        InitTemplateCarousel();
        InitMusicCarousel();

        // This runs after the carousels are built. On later visits it resumes the feed that other
        // states paused.
        InitCameraFeed();

        TransitionsManager.Instance.FadeInObject(homeView, 0.1f, string.Empty, false, 0.0f);
        TransitionsManager.Instance.FadeOutObject(tempBackground, 0.1f, string.Empty, false, 0.0f);
    }

    void HomeOnExit()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "UdpateMyVideosLabel");

        AudioManager.Instance.StopAll();

        tempBackground.SetActive(false);

        homeView.SetActive(false);
        recordButton.SetActive(false);
        templatesCarouselPanel.SetActive(false);
        musicCarouselPanel.SetActive(false);
        rotateCameraButton.SetActive(false);
        galleryButton.SetActive(false);
        menuButton.SetActive(false);

        vignetteOverlay.SetActive(false);
    }
    #endregion

    #region Camera
    void InitCameraFeed()
    {
        // The first run starts the permission coroutine without waiting for it, enables the feed
        // and tracking, subscribes to the pause and resume notifications and initialises the
        // camera. Later runs only resume feed and tracking.
        if (firstRunDone == false)
        {
            firstRunDone = true;

            StartCoroutine(GetCameraAuthorisation());

            Debug.Log("Initialize");

            tracker.SetCameraFeedEnabled(true);
            tracker.SetTrackingEnabled(true);

            NotificationCenter.DefaultCenter.AddObserver(this, "PauseTracking");
            NotificationCenter.DefaultCenter.AddObserver(this, "ResumeTracking");

            NotificationCenter.DefaultCenter.AddObserver(this, "PauseTrackingAndFeed");
            NotificationCenter.DefaultCenter.AddObserver(this, "ResumeTrackingAndFeed");

            tracker.InitCameraFirstTime();
        }
        else
        {
            ResumeTrackingAndFeed();
        }
    }

    void PauseTracking()
    {
        tracker.SetTrackingEnabled(false);
    }

    void ResumeTracking()
    {
        tracker.SetTrackingEnabled(true);
    }

    /// <summary>
    /// Tracking is turned off before the feed. ResumeTrackingAndFeed reverses this, turning the
    /// feed on before tracking.
    /// </summary>
    void PauseTrackingAndFeed()
    {
        tracker.SetTrackingEnabled(false);
        tracker.SetCameraFeedEnabled(false);
    }

    void ResumeTrackingAndFeed()
    {
        tracker.SetCameraFeedEnabled(true);
        tracker.SetTrackingEnabled(true);
    }

    /// <summary>
    /// Waits for the webcam permission request to finish and only logs the result. Nothing else
    /// here depends on that result.
    /// </summary>
    IEnumerator GetCameraAuthorisation()
    {
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);

        if (Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            Debug.Log("HasUserAuthorization TRUE");
        }
        else
        {
            Debug.Log("HasUserAuthorization FALSE");
        }
    }
    #endregion

    #region Templates
    void InitTemplateCarousel()
    {
        // Built once only. Locked templates are skipped and unlocked ones get consecutive slots.
        // For example, the pattern unlocked, locked, unlocked fills slots 0 and 1.
        if (templateCarousel != null && !templateCarousel.hasCarouselInit)
        {
            templateCarousel.Init();

            List<TemplateData> templates = AssetLoader.Instance.templateDataList;

            int loc = 0;
            for (int i = 0; i < templates.Count; i++)
            {
                if (templates[i].data.GetIsLocked() == false)
                {
                    templateCarousel.AddItem(loc, templates[i]);
                    loc++;
                }
            }

            templateCarousel.FinishedAddingItems();
        }
    }

    void InitMusicCarousel()
    {
        if (musicCarousel != null)
        {
            if (!musicCarousel.hasCarouselInit)
            {
                musicCarousel.Init();

                List<MusicData> songs = AssetLoader.Instance.musicDataList;

                int loc = 0;
                for (int i = 0; i < songs.Count; i++)
                {
                    // Only the first two unlocked songs are added. The loop goes on through the
                    // list but adds nothing once loc reaches 2.
                    if (songs[i].data.GetIsLocked() == false && loc < 2)
                    {
                        musicCarousel.AddItem(loc, songs[i]);
                        loc++;
                    }
                }

                musicCarousel.FinishedAddingItems();
            }
            else
            { // Returning from countdown, play song current in carousel
                NotificationCenter.DefaultCenter.PostNotification(this, "PreviewSong");
            }
        }
    }
    #endregion

    #region BlockPopups
    public void CloseBlockPopup()
    {
        // Each listed object is destroyed, but the list still holds the references afterwards.
        blockPopupObjs.ForEach(e => Destroy(e));
    }
    #endregion




    #region Home
    public void SwitchCamera()
    {
        tracker.SwitchCamera();
    }
    #endregion


    #region Gallery
    /// <summary>
    /// homeView fades out with zero duration, and the state changes to Gallery when the fade posts
    /// OnGoGallery. The same pattern is used for Menu and Countdown below.
    /// </summary>
    public void GoGallery()
    {
        NotificationCenter.DefaultCenter.AddObserver(this, "OnGoGallery");
        TransitionsManager.Instance.FadeOutObject(homeView, 0.0f, "OnGoGallery", false, 0.0f);
    }

    void OnGoGallery()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "OnGoGallery");
        StateMachine.Instance.ChangeState(StateMachine.Instance.Gallery);
    }
    #endregion

    #region Menu
    public void GoMenu()
    {
        NotificationCenter.DefaultCenter.AddObserver(this, "OnGoMenu");
        TransitionsManager.Instance.FadeOutObject(homeView, 0.0f, "OnGoMenu", false, 0.0f);
    }

    void OnGoMenu()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "OnGoMenu");
        StateMachine.Instance.ChangeState(StateMachine.Instance.Menu);
    }
    #endregion

    #region Countdown
    public void GoCountdown()
    {
        // The check uses the device's local clock. The dialog shows
        // GlobalStrings.DIALOGUE_INTERNET_ERROR with one OK button and an empty callback, leaving
        // the user on Home.
        if (System.DateTime.Now >= new System.DateTime(2017, 3, 20))
        { // Block Registration after date
            NativeDialogs.Instance.ShowMessageBox(GlobalStrings.DIALOGUE_INTERNET_ERROR, string.Empty, new string[] { "OK" }, false, (string btn) =>
                {
                });
            return;
        }


        NotificationCenter.DefaultCenter.AddObserver(this, "OnGoCountdown");
        TransitionsManager.Instance.FadeOutObject(homeView, 0.0f, "OnGoCountdown", false, 0.0f);
    }

    void OnGoCountdown()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "OnGoCountdown");
        StateMachine.Instance.ChangeState(StateMachine.Instance.Countdown);
    }
    #endregion

    #region MyVideosLabel
    /// <summary>
    /// With no list yet the badge is hidden. Otherwise the count is shown only when it is above
    /// zero, so 3 videos shows "3".
    /// </summary>
    void UdpateMyVideosLabel()
    {
        if(AssetLoader.Instance.myVideoDataList == null)
        {
            myVideosBadge.SetActive(false);
            return;
        }

        int numVideos = AssetLoader.Instance.myVideoDataList.Count;

        if (numVideos > 0)
        {
            // Expects the badge to have a child named "Text" holding a Text component.
            myVideosBadge.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = numVideos.ToString();
            myVideosBadge.SetActive(true);
        }
        else
        {
            myVideosBadge.SetActive(false);
        }
    }
    #endregion
}
