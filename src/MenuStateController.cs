/*
 * Drives the Menu state: on enter it pauses tracking, blurs the camera, and slides four buttons in
 * from anchors above and below. The rest positions are captured in Start. AnimateOut slides the
 * buttons off-screen in a staggered order. When the last tween finishes, AnimateOut runs the
 * chosen action, which usually changes state. The button handlers decide that action; GoBack picks
 * Home or NoCamera from the current camera permission.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Calromex;

public class MenuStateController : MonoBehaviour {

	public GameObject topLeftAnchor;
	public GameObject bottomRightAnchor;
	public GameObject menuView;
	public GameObject closeButton;
	public Button aboutButton;
	public Image aboutImage;
	public Button tipsButton;
	public Image tipsImage;
	public Button tcButton;
	public Image tcImage;
	public Button xfButton;
	public Image xfImage;
	public Text versionText;

	/// <summary>
	/// Chosen by a button handler and carried into AnimateOut's final completion callback, so the
	/// state only changes after the buttons have left the screen.
	/// </summary>
	private enum AnimationCompleteAction {
		TriggerStateHome,
		TriggerStateNoCamera,
		GoAbout,
		GoTerms,
		GoExclusives,
		GoTips
	}

	// Button animation progress vars
	Vector2 tipsButtonPos;
	/// <summary>
	/// These are the layout positions captured once in Start. Both animations rely on them as rest
	/// positions, and AnimateOut's completion callbacks restore each button to its value after
	/// hiding it.
	/// </summary>
	Vector2 aboutButtonPos;
	Vector2 xfButtonPos;
	Vector2 tcButtonPos;

	void Start () {
		menuView.SetActive (false);
		aboutButton.gameObject.SetActive (false);
		tipsButton.gameObject.SetActive (false);
		tcButton.gameObject.SetActive (false);
		xfButton.gameObject.SetActive (false);
		TransitionsManager.Instance.InitTopObject(closeButton);
		StateMachine.NC.AddObserver(this, StateMachine.Instance.Menu.OnEnter);
		StateMachine.NC.AddObserver(this, StateMachine.Instance.Menu.OnExit);

		// Captured before any tween moves the buttons. If captured later, a mid-animation offset
		// would become the rest position.
		tipsButtonPos = tipsButton.image.rectTransform.anchoredPosition;
		aboutButtonPos = aboutButton.image.rectTransform.anchoredPosition;
		xfButtonPos = xfButton.image.rectTransform.anchoredPosition;
		tcButtonPos = tcButton.image.rectTransform.anchoredPosition;

		versionText.text = "V" + StoreVersion.GetStoreVersion ();
	}

	IEnumerator WaitThenLaunch () {
		yield return new WaitForSeconds (1);
		StateMachine.Instance.ChangeState(StateMachine.Instance.Menu);
	}

	void OnDestroy(){
		StateMachine.NC.RemoveObserver (this, StateMachine.Instance.Menu.OnEnter);
		StateMachine.NC.RemoveObserver (this, StateMachine.Instance.Menu.OnExit);
	}

	// Animations
	void AnimateIn () {
		LeanTweenType tipsEase = LeanTweenType.easeOutSine;
		float duration = 0.4f;
		float delay = 0;

		Vector2 targetPos = tipsButtonPos;
		// Tips and About start one button height above the top-left anchor's y, and Exclusives and
		// Terms start at the bottom-right anchor's y. Each tween then moves its button back to its
		// saved position over 0.4s.
		tipsButton.image.rectTransform.anchoredPosition = new Vector2(targetPos.x, topLeftAnchor.transform.localPosition.y + tipsButton.image.rectTransform.sizeDelta.y);
		tipsButton.gameObject.SetActive(true);
		LeanTween.move (tipsButton.image.rectTransform, targetPos, duration).setEase (tipsEase);

		targetPos = aboutButtonPos;
		aboutButton.image.rectTransform.anchoredPosition = new Vector2(targetPos.x, topLeftAnchor.transform.localPosition.y + aboutButton.image.rectTransform.sizeDelta.y);
		aboutButton.gameObject.SetActive (true);
		// With delay at 0, every multiple is also 0, so all four buttons slide in at the same
		// time.
		LeanTween.move (aboutButton.image.rectTransform, targetPos, duration).setEase (tipsEase).setDelay(delay);

		targetPos = xfButtonPos;
		xfButton.image.rectTransform.anchoredPosition = new Vector2(targetPos.x, bottomRightAnchor.transform.localPosition.y);
		xfButton.gameObject.SetActive (true);
		LeanTween.move (xfButton.image.rectTransform, targetPos, duration).setEase (tipsEase).setDelay(delay*2);

		targetPos = tcButtonPos;
		tcButton.image.rectTransform.anchoredPosition = new Vector2(targetPos.x, bottomRightAnchor.transform.localPosition.y);
		tcButton.gameObject.SetActive (true);
		LeanTween.move (tcButton.image.rectTransform, targetPos, duration).setEase (tipsEase).setDelay(delay*3);
	}

	/// <summary>
	/// Tweens start at 0.05, 0.10, 0.15 and 0.20s and each lasts 0.2s, so Tips finishes at 0.25s
	/// and Terms at 0.40s. Only the Terms tween, which ends last, runs the action. The close button
	/// hides immediately, without waiting.
	/// </summary>
	void AnimateOut (AnimationCompleteAction action){
		LeanTweenType tipsEase = LeanTweenType.easeInSine;
		float duration = 0.2f;
		float delay = 0.05f;

		Vector2 targetPos = new Vector2 (tipsButtonPos.x, topLeftAnchor.transform.localPosition.y + tipsButton.image.rectTransform.sizeDelta.y);
		LeanTween.move (tipsButton.image.rectTransform, targetPos, duration).setEase (tipsEase).setDelay(delay).setOnComplete (() => {
			tipsButton.gameObject.SetActive(false);
			tipsButton.image.rectTransform.anchoredPosition = tipsButtonPos;
		});

		targetPos = new Vector2 (aboutButtonPos.x, topLeftAnchor.transform.localPosition.y + aboutButton.image.rectTransform.sizeDelta.y);
		LeanTween.move (aboutButton.image.rectTransform, targetPos, duration).setEase (tipsEase).setDelay(delay * 2).setOnComplete (() => {
			aboutButton.gameObject.SetActive(false);
			aboutButton.image.rectTransform.anchoredPosition = aboutButtonPos;
		});

		targetPos = new Vector2 (xfButtonPos.x, bottomRightAnchor.transform.localPosition.y);
		LeanTween.move (xfButton.image.rectTransform, targetPos, duration).setEase (tipsEase).setDelay(delay * 3).setOnComplete (() => {
			xfButton.gameObject.SetActive(false);
			xfButton.image.rectTransform.anchoredPosition = xfButtonPos;
		});

		// Unlike the other buttons, Terms exits to negative screen height instead of its anchor,
		// so it ends well below the view.
		targetPos = new Vector2 (tcButtonPos.x, -Screen.height);
		LeanTween.move (tcButton.image.rectTransform, targetPos, duration).setEase (tipsEase).setDelay(delay * 4).setOnComplete (() => {
			tcButton.gameObject.SetActive(false);
			tcButton.image.rectTransform.anchoredPosition = tcButtonPos;
			switch (action) {
				case AnimationCompleteAction.TriggerStateHome:
					StateMachine.Instance.ChangeState (StateMachine.Instance.Home);
					break;
				case AnimationCompleteAction.TriggerStateNoCamera:
					StateMachine.Instance.ChangeState (StateMachine.Instance.NoCamera);
					break;
				case AnimationCompleteAction.GoAbout:
					StateMachine.Instance.ChangeState (StateMachine.Instance.About);
					break;
				case AnimationCompleteAction.GoExclusives:
					StateMachine.Instance.ChangeState (StateMachine.Instance.Exclusives);
					break;
				// Terms leaves the state machine unchanged here and hands off through a
				// notification instead.
				case AnimationCompleteAction.GoTerms:
					Analytics.LogScreen(Analytics.Screen.TermsAndConditions);
					NotificationCenter.DefaultCenter.PostNotification (this, "ShowTCModalAndGoMenu");
					break;
				case AnimationCompleteAction.GoTips:
					StateMachine.Instance.ChangeState (StateMachine.Instance.Tips);
					break;
			}
		});

		// Pop animation out
		TransitionsManager.Instance.HideTopObject (closeButton, "");
	}

	#region State

	void MenuOnEnter () {
		NotificationCenter.DefaultCenter.PostNotification (this, "PauseTrackingAndFeed");
		NotificationCenter.DefaultCenter.PostNotification (this, "StartVideoCameraBlur");
		NotificationCenter.DefaultCenter.PostNotification (this, "StopTemplate");
		menuView.SetActive (true);
		// These buttons are also activated inside AnimateIn. They are enabled here so the view is
		// complete before the tweens reposition them.
		aboutButton.gameObject.SetActive (true);
		tipsButton.gameObject.SetActive (true);
		tcButton.gameObject.SetActive (true);
		xfButton.gameObject.SetActive (true);
		AnimateIn ();

		// Pop animation in
		TransitionsManager.Instance.ShowTopObject(closeButton, 0.1f, 0);
	}

	void MenuOnExit () {
		NotificationCenter.DefaultCenter.PostNotification (this, "StopVideoCameraBlur");
		NotificationCenter.DefaultCenter.PostNotification (this, "StopTemplate");
		menuView.SetActive (false);
		aboutButton.gameObject.SetActive (false);
		tipsButton.gameObject.SetActive (false);
		tcButton.gameObject.SetActive (false);
		xfButton.gameObject.SetActive (false);
	}

	#endregion

	public void GoAbout(){
		AnimateOut (AnimationCompleteAction.GoAbout);
	}

	public void GoTips(){
		// GoTips plays the video without animating out or changing state, so the menu stays active
		// underneath.
		string playbackTipsPath = "local://TipsVideo/tips_video.mp4";
		VideoPlaybackData data = new VideoPlaybackData(playbackTipsPath, null);
		NotificationCenter.DefaultCenter.PostNotification (this, "PlayFullScreenVideo", data);
	}

	public void GoTCs(){
		AnimateOut (AnimationCompleteAction.GoTerms);
	}

	public void GoExclusives(){
		AnimateOut (AnimationCompleteAction.GoExclusives);
	}

	public void GoBack(){
		// Permission is checked at the moment of the tap, so granting it in settings while the
		// menu is open leads back to Home.
		bool hasCameraPermission = AllowCameraPlugin.Instance.HasCameraPermissions ();
		if (hasCameraPermission) {
			AnimateOut (AnimationCompleteAction.TriggerStateHome);
		} else {
			AnimateOut (AnimationCompleteAction.TriggerStateNoCamera);
		}
	}
}
