/*
 * Shows and hides the Exclusives screen as the app's state machine enters and leaves that state.
 * Start hides the view and carousel panel, prepares the close button for its top-object
 * transitions and subscribes to the state's enter and exit notifications, which OnDestroy removes.
 * On enter the view appears, notifications ask for tracking and camera feed to pause and the
 * camera blur to start, the close button shows at once, and the carousel is rebuilt with one info
 * item. Exit stops the blur and hides the panels again. GoHome hides the close button and moves to
 * the Menu state only once that transition posts its completion notification.
 */
using UnityEngine;
using UnityEngine.UI;

/// Manages the Exclusives state.
public class ExclusivesStateController : MonoBehaviour
{
    #region InspectorFields
    public GameObject exclusivesView;
    public GameObject closeButton;
    public GameObject exclusivesCarouselPanel;
    public InfoCarousel exclusivesCarousel;
    #endregion

    #region System
    void Start()
    {
        exclusivesView.SetActive(false);
        exclusivesCarouselPanel.SetActive(false);

        TransitionsManager.Instance.InitTopObject(closeButton);

        StateMachine.NC.AddObserver(this, StateMachine.Instance.Exclusives.OnEnter);
        StateMachine.NC.AddObserver(this, StateMachine.Instance.Exclusives.OnExit);
    }

    void OnDestroy()
    {
        StateMachine.NC.RemoveObserver(this, StateMachine.Instance.Exclusives.OnEnter);
        StateMachine.NC.RemoveObserver(this, StateMachine.Instance.Exclusives.OnExit);
    }
    #endregion

    #region State
    void ExclusivesOnEnter()
    {
        exclusivesView.SetActive(true);
        exclusivesCarouselPanel.SetActive(true);

        NotificationCenter.DefaultCenter.PostNotification(this, "PauseTrackingAndFeed");
        NotificationCenter.DefaultCenter.PostNotification(this, "StartVideoCameraBlur");

        TransitionsManager.Instance.ShowTopObjectInstantly(closeButton, 0.0f);

        InitExclusivesCarousel();

        Calromex.Analytics.LogScreen(Calromex.Analytics.Screen.LiveTickets);
    }

    void ExclusivesOnExit()
    {
        NotificationCenter.DefaultCenter.PostNotification(this, "StopVideoCameraBlur");

        exclusivesView.SetActive(false);
        exclusivesCarouselPanel.SetActive(false);
    }
    #endregion

    #region Exclusives
    void InitExclusivesCarousel()
    {
        // With no carousel assigned, entering the state still shows the view but adds no item.
        if (exclusivesCarousel != null)
        {
            exclusivesCarousel.Init();
            LoadExclusivesCarousell();
        }
    }


    void LoadExclusivesCarousell()
    {
        // ResetScroll runs only when a previous visit left items behind, so each visit starts from
        // an emptied carousel.
        if (exclusivesCarousel.GetItemCount() > 0)
        {
            exclusivesCarousel.ResetScroll();
        }
            
        InfoData data = new InfoData("Tips & Tricks", "To better your chances of winning tickets...\n• Keep your camera steady & well lit\n• Get creative with your performance\n• Avoid clothes with big logos", "info_panel_ixtaro_logo", "#1459A7FF", "#7A459AFF", 
            "https://myaccount.sponsor.example/login", true, true, true, Calromex.Analytics.Category.LiveTickets);
        // The single info item always goes in slot 0.
        exclusivesCarousel.AddExclusiveItem(0, data);

        exclusivesCarousel.ResetScrollPosition();
    }
    #endregion

    #region Close
    public void GoHome()
    {
        // The observer is registered before HideTopObject is started, so the completion name is
        // already being listened for whenever the transition posts it.
        NotificationCenter.DefaultCenter.AddObserver(this, "OnExclusivesStateControllerClose");
        TransitionsManager.Instance.HideTopObject(closeButton, "OnExclusivesStateControllerClose");
    }

    void OnExclusivesStateControllerClose()
    {
        // The handler unregisters itself first, so a later post of the same name cannot switch
        // state a second time.
        NotificationCenter.DefaultCenter.RemoveObserver(this, "OnExclusivesStateControllerClose");
        StateMachine.Instance.ChangeState(StateMachine.Instance.Menu);
    }
    #endregion
}
