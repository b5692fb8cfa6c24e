/*
 * Runs the recording screen. On entering the Recording state it starts the template, lyrics and a
 * linear progress tween. When the tween completes, the recording stops and the state moves to
 * RecordingFinished. Template and music data arrive earlier through CreateTemplate and InitSong,
 * and entry reads their ids. Cancelling, from the home button or because the app was paused
 * mid-recording, stops the recording without keeping it and returns Home after the cancel button
 * hides.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class RecordingStateController : MonoBehaviour {

	public GameObject recordingView;
	public GameObject cancelButton;
	public GameObject skipButton;

	public GameObject progressBar;

	public RecordController recordController;

	private TemplateData templateData;
    private MusicData musicData;

	/// <summary>
	/// Recording length in seconds; the bar's x scale runs from 0 to 1 over this time, e.g. 0.5
	/// after about 8.05 seconds.
	/// </summary>
	private float duration = 16.1f;

	private void Start() {
		recordingView.SetActive(false);
		skipButton.SetActive(false);
		progressBar.SetActive(false);

        TransitionsManager.Instance.InitTopObject(cancelButton);
		TransitionsManager.Instance.InitFadeObject(recordingView, false);

        StateMachine.NC.AddObserver(this, StateMachine.Instance.Recording.OnEnter);
        StateMachine.NC.AddObserver(this, StateMachine.Instance.Recording.OnExit);

        NotificationCenter.DefaultCenter.AddObserver(this, "CreateTemplate");
        NotificationCenter.DefaultCenter.AddObserver(this, "InitSong");
    }

    private void CreateTemplate(Notification noti){
        templateData = (TemplateData)noti.data;
    }

    private void InitSong(Notification noti){
        musicData = (MusicData)noti.data;
    }

    private void OnDestroy() {
        StateMachine.NC.RemoveObserver(this, StateMachine.Instance.Recording.OnEnter);
        StateMachine.NC.RemoveObserver(this, StateMachine.Instance.Recording.OnExit);

        NotificationCenter.DefaultCenter.RemoveObserver(this, "CreateTemplate");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "InitSong");
    }

	private void RecordingOnEnter() {
		// Resets the bar to zero width before it is shown, so a previous run's full bar does not
		// appear.
		OnRecordingUpdate(0.0f);
        Calromex.Analytics.LogScreen(Calromex.Analytics.Screen.Record);
        // musicData and templateData are dereferenced here, so CreateTemplate and InitSong must
        // have been posted before the state is entered.
        Calromex.Analytics.LogEvent(Calromex.Analytics.Category.Record, Calromex.Analytics.Action.AudioTemplate, musicData.data.id);
        Calromex.Analytics.LogEvent(Calromex.Analytics.Category.Record, Calromex.Analytics.Action.VideoTemplate, templateData.data.id);
        Calromex.Analytics.LogEvent(Calromex.Analytics.Category.Record, Calromex.Analytics.Action.StartRecording);
		NotificationCenter.DefaultCenter.PostNotification(this, "StartTemplate");
		recordingView.SetActive(true);
		progressBar.SetActive(true);
		TransitionsManager.Instance.ShowTopObjectInstantly(cancelButton);
        TransitionsManager.Instance.FadeInObject(recordingView);

        NotificationCenter.DefaultCenter.PostNotification(this, "ShowLyrics");

        // The tween is tied to this gameObject, which is how LeanTween.pause, resume and cancel
        // below reach it; on completion it calls GoRecordingFinished.
        LeanTween.value(this.gameObject, 0.0f, 1.0f, duration).setEase(LeanTweenType.linear).setOnUpdate(OnRecordingUpdate).setOnComplete(GoRecordingFinished);
	}

	private void RecordingOnExit() {
		NotificationCenter.DefaultCenter.PostNotification(this, "StopSong");
		NotificationCenter.DefaultCenter.PostNotification(this, "StopTemplate");
		// Cancelling on exit keeps GoRecordingFinished from firing after the state has been left,
		// e.g. after a cancel.
		LeanTween.cancel(this.gameObject);
		recordingView.SetActive(false);
		progressBar.SetActive(false);
	}

	private void OnRecordingUpdate(float val) {
		RectTransform rt = progressBar.GetComponent<RectTransform>();
		// Only x changes, keeping y and z.
		rt.localScale = new Vector3(val, rt.localScale.y, rt.localScale.z);
	}

	private void PauseRecording() {
		Debug.Log("PauseRecording");
		LeanTween.pause(this.gameObject);
		NotificationCenter.DefaultCenter.PostNotification(this, "PauseTemplate");
		NotificationCenter.DefaultCenter.PostNotification(this, "PauseSong");
		recordController.PauseRecording();
	}

	private void ResumeRecording() {
		Debug.Log("ResumeRecording");
		LeanTween.resume(this.gameObject);
		NotificationCenter.DefaultCenter.PostNotification(this, "ResumeTemplate");
		NotificationCenter.DefaultCenter.PostNotification(this, "ResumeSong");
		recordController.ResumeRecording();
	}

	public void GoHome() {
		// Pauses the tween, template, song and recorder first, so nothing advances while the
		// cancel transitions run.
		PauseRecording();
		CancelRecording();
	}

    public void GoRecordingFinished() {
		recordController.StopRecording(true);
		// Registered before the fade starts so its completion notification is caught;
		// OnGoRecordingFinished removes it and changes state.
		NotificationCenter.DefaultCenter.AddObserver(this, "OnGoRecordingFinished");

        NotificationCenter.DefaultCenter.PostNotification(this, "HideLyrics");
		TransitionsManager.Instance.FadeOutObject(recordingView, 0.0f, "OnGoRecordingFinished");
    }

	private void OnGoRecordingFinished() {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "OnGoRecordingFinished");
		StateMachine.Instance.ChangeState(StateMachine.Instance.RecordingFinished);
    }

    private void OnRecordingStateControllerClose() {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "OnRecordingStateControllerClose");
        StateMachine.Instance.ChangeState(StateMachine.Instance.Home);
    }

    private void CancelRecording() {
        Calromex.Analytics.LogEvent(Calromex.Analytics.Category.Record, Calromex.Analytics.Action.CancelRecording);
        recordController.StopRecording(false);
        NotificationCenter.DefaultCenter.PostNotification(this, "DiscardRecording");
        // The change to Home waits for the cancel button's hide transition, which posts this name
        // when it finishes.
        NotificationCenter.DefaultCenter.AddObserver(this, "OnRecordingStateControllerClose");
        NotificationCenter.DefaultCenter.PostNotification(this, "HideLyrics");      
        TransitionsManager.Instance.FadeOutObject(recordingView);
        TransitionsManager.Instance.HideTopObject(cancelButton, "OnRecordingStateControllerClose");
        NotificationCenter.DefaultCenter.PostNotification(this, "StopTemplate");
    }

    void OnApplicationPause(bool pauseStatus) {
        // Reacts only when the app goes to background during recording, and the recording is then
        // cancelled rather than resumed later.
        if (pauseStatus && StateMachine.Instance.IsStateCurrent(StateMachine.Instance.Recording)) {
            PauseRecording();
            CancelRecording();
        }
    }
}
