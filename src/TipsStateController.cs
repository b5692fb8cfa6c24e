/*
 * Shows the tips screen for the Tips state. On entry it reveals the views, pauses tracking and the
 * feed, shows the close button and fills the carousel with four text items. On exit it hides the
 * views. Closing waits for the close button's hide transition, then returns to Menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class TipsStateController : MonoBehaviour {

	public GameObject tipsView;
	public GameObject closeButton;

	public GameObject tipsCarouselPanel;
	public InfoCarousel tipsCarousel;

	/// <summary>
	/// Views start hidden so the tips appear only once the state is entered.
	/// </summary>
	private void Start() {
		tipsView.SetActive(false);
		tipsCarouselPanel.SetActive(false);

		TransitionsManager.Instance.InitTopObject(closeButton);

        StateMachine.NC.AddObserver(this, StateMachine.Instance.Tips.OnEnter);
        StateMachine.NC.AddObserver(this, StateMachine.Instance.Tips.OnExit);
    }

    private void OnDestroy() {
        StateMachine.NC.RemoveObserver(this, StateMachine.Instance.Tips.OnEnter);
        StateMachine.NC.RemoveObserver(this, StateMachine.Instance.Tips.OnExit);
    }

    /// <summary>
    /// These handlers are the targets of the Tips OnEnter and OnExit registrations in Start.
    /// </summary>
    private void TipsOnEnter() {
        tipsView.SetActive(true);
        tipsCarouselPanel.SetActive(true);
        Calromex.Analytics.LogScreen(Calromex.Analytics.Screen.TipsAndTricks);
        NotificationCenter.DefaultCenter.PostNotification(this, "PauseTrackingAndFeed");
		TransitionsManager.Instance.ShowTopObjectInstantly(closeButton);
		InitTipsCarousel();
	}

    private void TipsOnExit() {
		tipsView.SetActive(false);
        tipsCarouselPanel.SetActive(false);
    }

	private void InitTipsCarousel() {		
        // When no carousel is assigned, entry still shows the view, with no items.
        if (tipsCarousel != null) {
            tipsCarousel.Init();
			LoadTipsCarousell();
        }
    }

	private void LoadTipsCarousell() {
		// Scroll is reset only when items are already present, e.g. from a previous visit, before
		// the items with indices 0 to 3 are added.
		if (tipsCarousel.GetItemCount() > 0) {
            tipsCarousel.ResetScroll();
        }
		
		tipsCarousel.AddItem(0, "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Morbi auctor commodo massa eu lacinia. Phasellus suscipit cursus vestibulum. Sed quis nibh suscipit, pellentesque ex vel, molestie velit. Aliquam commodo, massa ac eleifend mattis, augue arcu placerat velit, ac accumsan ligula leo nec libero. Proin volutpat dictum commodo. ");
		tipsCarousel.AddItem(1, "Proin pharetra, lacus at malesuada facilisis, magna enim varius urna, dignissim porttitor nisl sem sit amet enim. Pellentesque et libero eu dolor malesuada ultrices et vitae justo. Donec risus purus, efficitur ac aliquam sit amet, rhoncus ac justo. Donec tortor ipsum, facilisis eget tortor porta, mattis feugiat velit. Cras a ipsum magna.");
		tipsCarousel.AddItem(2, "Sed aliquet sapien bibendum nisl iaculis, a faucibus purus pretium. Duis odio diam, hendrerit quis eleifend vel, aliquet id metus. Duis et blandit mi. Pellentesque ultricies eu velit vitae pretium. Duis rhoncus, odio ac venenatis tempor, tortor tortor imperdiet urna, vel scelerisque urna magna at nisl.");
		tipsCarousel.AddItem(3, "Nunc malesuada, mi quis lobortis finibus, nisi nisl vehicula lectus, a molestie leo arcu quis leo. Nullam venenatis neque quis odio molestie maximus. Sed sollicitudin dolor ut lectus lobortis luctus. Aliquam quis cursus turpis. Nunc laoreet vitae lectus eget consequat. Curabitur fermentum blandit nibh, non facilisis nunc molestie a.");
        // Runs after all four items are added, so the final position reflects the full list.
        tipsCarousel.ResetScrollPosition();
	}

	public void GoHome() {	
		// Added before the hide starts so the completion notification posted under this name
		// reaches OnTipsStateControllerClose, which removes it again.
		NotificationCenter.DefaultCenter.AddObserver(this, "OnTipsStateControllerClose");
		TransitionsManager.Instance.HideTopObject(closeButton, "OnTipsStateControllerClose");
	}

	private void OnTipsStateControllerClose() {
		NotificationCenter.DefaultCenter.RemoveObserver(this, "OnTipsStateControllerClose");
		// This screen closes back to Menu rather than Home.
		StateMachine.Instance.ChangeState(StateMachine.Instance.Menu);
	}
}
