/*
 * Runs the screen shown after a recording ends. It waits for the finished video's path, fetches
 * the city list, then plays the preview and shows the appear-on-TV view. The RecordingFinished
 * enter and exit notifications bracket this work. FinishedScreenRecording delivers the path into
 * latestVidPath, the state shared by entry, preview and exit. If the path arrives before the state
 * is entered, the loading overlay is skipped. Exit clears the path.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class RecordingFinishedStateController : MonoBehaviour {

    public GameObject previewView;
	public GameObject cancelButton;
    public GameObject appearOnTVView;

	/// <summary>
	/// Newest recording path from FinishedScreenRecording; empty means no video has arrived during
	/// this visit to the state.
	/// </summary>
	private string latestVidPath;

	private void Start() {
        previewView.SetActive(false);
        appearOnTVView.SetActive(false);

        TransitionsManager.Instance.InitFadeObject(appearOnTVView, false);
		TransitionsManager.Instance.InitTopObject(cancelButton);

        // These are handled by RecordingFinishedOnEnter and RecordingFinishedOnExit below;
        // OnDestroy removes the same four registrations.
        StateMachine.NC.AddObserver(this, StateMachine.Instance.RecordingFinished.OnEnter);
        StateMachine.NC.AddObserver(this, StateMachine.Instance.RecordingFinished.OnExit);

		NotificationCenter.DefaultCenter.AddObserver(this, "FinishedScreenRecording");
        NotificationCenter.DefaultCenter.AddObserver(this, "ShowAppearOnTV");
	}

    private void OnDestroy() {
        StateMachine.NC.RemoveObserver(this, StateMachine.Instance.RecordingFinished.OnEnter);
        StateMachine.NC.RemoveObserver(this, StateMachine.Instance.RecordingFinished.OnExit);

        NotificationCenter.DefaultCenter.RemoveObserver(this, "ShowAppearOnTV");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "FinishedScreenRecording");
    }

    private void RecordingFinishedOnEnter() {
		// Shows the loading overlay and blur only while no path has arrived, since GotCityList,
		// which hides the overlay, may already have run.
		if (string.IsNullOrEmpty(latestVidPath)) {
			NotificationCenter.DefaultCenter.PostNotification(this, "StartLoadingAnimation");
			NotificationCenter.DefaultCenter.PostNotification(this, "DisplayLoadingMessage", "Processing your video...");
			NotificationCenter.DefaultCenter.PostNotification(this, "StartPreviewCameraBlur");
            Calromex.Analytics.LogScreen(Calromex.Analytics.Screen.Submit);
        }
	}

    private void RecordingFinishedOnExit() {
        NotificationCenter.DefaultCenter.PostNotification(this, "StopTemplate");
        previewView.SetActive(false);
        appearOnTVView.SetActive(false);
        // Clearing the path makes the next entry show the loading overlay again.
        latestVidPath = string.Empty;
    }

	private void FinishedScreenRecording(Notification noti) {
        Calromex.Analytics.LogEvent(Calromex.Analytics.Category.Record, Calromex.Analytics.Action.RecordingComplete);
        previewView.SetActive(true);
        appearOnTVView.SetActive(true);
        TransitionsManager.Instance.FadeInObject(appearOnTVView);

        // The path is stored before the city fetch starts, so PlayRecordingPreview can read it
        // when the list arrives.
        latestVidPath = (string)noti.data;
		ContentDownload.Instance.GetCityList(GotCityList);
    }

	/// <summary>
	/// City fetch callback: hands the cities to listeners, pauses tracking and the feed, takes down
	/// the overlay, then starts playback.
	/// </summary>
	private void GotCityList(List<CityData> cities) {
		NotificationCenter.DefaultCenter.PostNotification(this, "OnGotCities", cities);
        NotificationCenter.DefaultCenter.PostNotification(this, "PauseTrackingAndFeed");
        NotificationCenter.DefaultCenter.PostNotification(this, "StopLoadingAnimation");
        NotificationCenter.DefaultCenter.PostNotification(this, "HideLoadingMessage");
		PlayRecordingPreview();	
	}

	private void PlayRecordingPreview() {
        // The path is empty here if the state was exited before the cities arrived, because exit
        // clears it; the case is logged locally and to analytics instead of playing.
        if (!string.IsNullOrEmpty(latestVidPath)) {
            Calromex.Analytics.LogEvent(Calromex.Analytics.Category.Submit, Calromex.Analytics.Action.Preview);
            NotificationCenter.DefaultCenter.PostNotification(this, "PlayPreviewVideo", latestVidPath);
        } else {
            Debug.LogError("PlayRecordingPreview Asked to preview video, but given an empty path");
            Calromex.Analytics.LogException("PlayRecordingPreview Asked to preview video, but given an empty path");
        }
	}

    private void PausePreview() {
        NotificationCenter.DefaultCenter.PostNotification(this, "BlurBackground");
        NotificationCenter.DefaultCenter.PostNotification(this, "PauseVideo");
    }

    private void ResumePreview() {
        NotificationCenter.DefaultCenter.PostNotification(this, "UnblurBackground");
        NotificationCenter.DefaultCenter.PostNotification(this, "ResumeVideo");
    }

    /// <summary>
    /// Removes the blur and unmutes the preview so the video is watched with sound, with the cancel
    /// button brought in.
    /// </summary>
    public void ShowPreview() {
        TransitionsManager.Instance.ShowTopObject(cancelButton, 0.1f, 0f);
        TransitionsManager.Instance.FadeOutObjectAndDisable(appearOnTVView);
        NotificationCenter.DefaultCenter.PostNotification(this, "StopPreviewCameraBlur");
        NotificationCenter.DefaultCenter.PostNotification(this, "UnmutePreviewVideo");
    }

    public void HidePreview() {                
        appearOnTVView.SetActive(true);
        TransitionsManager.Instance.FadeInObject(appearOnTVView);
        NotificationCenter.DefaultCenter.PostNotification(this, "StartPreviewCameraBlur");
        NotificationCenter.DefaultCenter.PostNotification(this, "ResumePreviewVideo");
    }

    public void ClosePreview() {
        // Registered before HideTopObject starts, so the completion notification posted under this
        // name is caught; the handler removes it so repeated closes don't stack registrations.
        NotificationCenter.DefaultCenter.AddObserver(this, "OnRecordingFinishedStateControllerClose");
        TransitionsManager.Instance.HideTopObject(cancelButton, "OnRecordingFinishedStateControllerClose");
    }

    private void OnRecordingFinishedStateControllerClose() {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "OnRecordingFinishedStateControllerClose");
        HidePreview();
    }

    public void GoHome() {
        // Only the "Yes" button discards; any other answer leaves the screen as it is.
        NativeDialogs.Instance.ShowMessageBox("Are you sure you want to delete this video?", string.Empty, new string[]{ "No", "Yes" }, false, (string button) => {
            if (button.Equals("Yes")) {
                CancelRecording();
            }
        });
    }

    private void CancelRecording() {
        Calromex.Analytics.LogEvent(Calromex.Analytics.Category.Record, Calromex.Analytics.Action.CancelRecording);
        NotificationCenter.DefaultCenter.PostNotification(this, "DiscardRecording");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnRecordingFinishedControllerClose");
        // The move to Home waits for this fade's completion notification, while preview and
        // template are stopped immediately.
        TransitionsManager.Instance.FadeOutObject(appearOnTVView, 0.0f, "OnRecordingFinishedControllerClose");
        NotificationCenter.DefaultCenter.PostNotification(this, "StopPreviewVideo");
        NotificationCenter.DefaultCenter.PostNotification(this, "StopTemplate");
	}

	private void OnRecordingFinishedControllerClose() {
		NotificationCenter.DefaultCenter.RemoveObserver(this, "OnRecordingFinishedControllerClose");
		NotificationCenter.DefaultCenter.PostNotification(this, "StopPreviewCameraBlur");
		// The one-shot observer is removed first, so a later cancel registers afresh.
		StateMachine.Instance.ChangeState(StateMachine.Instance.Home);
	}
}
