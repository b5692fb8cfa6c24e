/*
 * Runs the countdown state: Start hides the view and subscribes to the Countdown state's enter and
 * exit notifications; entering shows the view and cancel button, posts PrepareTemplate and counts
 * down, after which the state becomes Recording and StartSong and StartScreenRecord are posted.
 * Leaving the state stops the count, and GoHome cancels back to Home.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// Manages the Countdown state: counts down before the recording starts.
public class CountdownStateController : MonoBehaviour {

	public GameObject countdownView;
	public GameObject cancelButton;
	public Text countdownText;

	private int seconds = 3;

	private void Start() {
		countdownView.SetActive(false);

		TransitionsManager.Instance.InitTopObject(cancelButton);

		StateMachine.NC.AddObserver(this, StateMachine.Instance.Countdown.OnEnter);
		StateMachine.NC.AddObserver(this, StateMachine.Instance.Countdown.OnExit);
	}

	private void OnDestroy() {
		StateMachine.NC.RemoveObserver(this, StateMachine.Instance.Countdown.OnEnter);
		StateMachine.NC.RemoveObserver(this, StateMachine.Instance.Countdown.OnExit);
	}

	private void CountdownOnEnter() {
		countdownView.SetActive(true);
		TransitionsManager.Instance.ShowTopObjectInstantly(cancelButton);
		NotificationCenter.DefaultCenter.PostNotification(this, "PrepareTemplate");
		StartCoroutine(CountDown());
	}

	private void CountdownOnExit() {
		// Stops a count that was cut short, so it cannot switch to Recording later.
		StopAllCoroutines();
		countdownView.SetActive(false);
	}

	/// <summary>
	/// With seconds at 3 the text shows 3, 2, 1 for a second each, so Recording starts three
	/// seconds after entering.
	/// </summary>
	private IEnumerator CountDown() {
		for (int i = seconds; i > 0; i--) {
			countdownText.text = i.ToString();
			yield return new WaitForSeconds(1);
		}
		StateMachine.Instance.ChangeState(StateMachine.Instance.Recording);
		NotificationCenter.DefaultCenter.PostNotification(this, "StartSong");
		NotificationCenter.DefaultCenter.PostNotification(this, "StartScreenRecord");
	}

	public void GoHome() {
		StopAllCoroutines();
		NotificationCenter.DefaultCenter.AddObserver(this, "OnCountdownStateControllerClose");
		TransitionsManager.Instance.HideTopObject(cancelButton, "OnCountdownStateControllerClose");
	}

	private void OnCountdownStateControllerClose() {
		NotificationCenter.DefaultCenter.RemoveObserver(this, "OnCountdownStateControllerClose");
		StateMachine.Instance.ChangeState(StateMachine.Instance.Home);
	}
}
