/*
 * Shows the About view while the state machine is in its About state. Entering posts notifications
 * to pause tracking and blur the video, then shows the close button; exiting ends the blur and
 * hides the view. OnDestroy removes the two observers that Start added.
 */
using UnityEngine;

/// Manages the About state.
public class AboutStateController : MonoBehaviour {

	public GameObject aboutView;
	public GameObject closeButton;

	private void Start() {
		aboutView.SetActive(false);

		TransitionsManager.Instance.InitTopObject(closeButton);

		StateMachine.NC.AddObserver(this, StateMachine.Instance.About.OnEnter);
		StateMachine.NC.AddObserver(this, StateMachine.Instance.About.OnExit);
	}

	private void OnDestroy() {
		StateMachine.NC.RemoveObserver(this, StateMachine.Instance.About.OnEnter);
		StateMachine.NC.RemoveObserver(this, StateMachine.Instance.About.OnExit);
	}

	private void AboutOnEnter() {
		aboutView.SetActive(true);
		NotificationCenter.DefaultCenter.PostNotification(this, "PauseTrackingAndFeed");
		NotificationCenter.DefaultCenter.PostNotification(this, "StartVideoCameraBlur");
		TransitionsManager.Instance.ShowTopObjectInstantly(closeButton);
	}

	private void AboutOnExit() {
		NotificationCenter.DefaultCenter.PostNotification(this, "StopVideoCameraBlur");
		aboutView.SetActive(false);
	}

	/// <summary>
	/// Despite its name, this leads to the Menu state: it listens once for the close button's hide
	/// notification, and that handler removes itself before changing state.
	/// </summary>
	public void GoHome() {
		NotificationCenter.DefaultCenter.AddObserver(this, "OnAboutStateControllerClose");
		TransitionsManager.Instance.HideTopObject(closeButton, "OnAboutStateControllerClose");
	}

	private void OnAboutStateControllerClose() {
		NotificationCenter.DefaultCenter.RemoveObserver(this, "OnAboutStateControllerClose");
		StateMachine.Instance.ChangeState(StateMachine.Instance.Menu);
	}
}
