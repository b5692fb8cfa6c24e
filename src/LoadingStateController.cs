/*
 * Runs app startup: after a one-second wait it shows the loading view and plays the intro video.
 * When the video ends, Init either blocks the app with a popup or starts loading content. Content
 * loading moves through notifications and callbacks. Offline devices load assets directly. Online
 * devices first check the app version, then missing audio, then missing templates. Once all assets
 * are loaded, GoHome enters Home or NoCamera depending on the cameraAllowed flag.
 */
using System;
using System.Collections;
using UnityEngine;
using Calromex;

public class LoadingStateController : MonoBehaviour {

	public GameObject loadingView;
	public GameObject introVideo;
	public GameObject background;
	public GameObject blockerPopup;

	MediaPlayerCtrl mediaPlayer;
	/// <summary>
	/// Set in Init from the stored permission type, then updated by the camera notifications, and
	/// read only by GoHome. It starts false, so an unanswered permission prompt leads to NoCamera.
	/// </summary>
	bool cameraAllowed;

	float duration = 2.5f ;

	void Awake() {
		background.SetActive (true);

		mediaPlayer = introVideo.GetComponent<MediaPlayerCtrl> ();
		// Init is the only way startup continues after the video. Init unsubscribes itself, so a
		// second end event cannot run startup again.
		mediaPlayer.OnEnd += Init;

		StateMachine.NC.AddObserver(this, StateMachine.Instance.Loading.OnEnter);
		StateMachine.NC.AddObserver(this, StateMachine.Instance.Loading.OnExit);

		NotificationCenter.DefaultCenter.AddObserver(this, "OnAllAssetsLoaded");
		NotificationCenter.DefaultCenter.AddObserver (this, "OnCameraAllowed");
		NotificationCenter.DefaultCenter.AddObserver (this, "OnCameraDenied");
		NotificationCenter.DefaultCenter.AddObserver (this, "OnLocalFilesInitFinished");
	}

	IEnumerator LoadingScreenReady(){
		while(Application.isShowingSplashScreen){
			yield return null;
		}
	}

	IEnumerator Start(){
		yield return new WaitForSeconds (1);

		loadingView.SetActive (true);
		introVideo.SetActive (true);
		mediaPlayer.Play();

		Analytics.LogEvent(Analytics.Category.Startup, Analytics.Action.Open, "hour", DateTime.Now.Hour);
	}

	void Init(){
		Debug.Log ("Init");
		NotificationCenter.DefaultCenter.PostNotification (this, "StartLoadingAnimation");
		mediaPlayer.UnLoad ();
		mediaPlayer.OnEnd -= Init;
		introVideo.SetActive (false);
		background.SetActive (false);
		// Once the current time reaches the fixed cutoff, songs are deleted and the blocker popup
		// is shown. The rest of Init is skipped, so no asset loading starts from here.
		if (DateTime.Now >= new DateTime(2017, 3, 27)){
			NotificationCenter.DefaultCenter.PostNotification (this, "StopLoadingAnimation");
			AssetLoader.Instance.DeleteAllSongs ();
			blockerPopup.SetActive (true);
		} else {
			blockerPopup.SetActive (false);
			ContentDownload.Instance.OnAllDownloadsComplete += ContentDownload_OnAllDownloadsComplete;

			int cameraPermission = AllowCameraPlugin.Instance.GetCameraPermissionsType ();
			// A value of 0 logs "denied" and 1 logs "allowed". Any other value leaves
			// cameraAllowed false and asks the user, whose answer arrives later through
			// OnCameraAllowed or OnCameraDenied.
			switch (cameraPermission) {
			case 0:
				cameraAllowed = false;
				Analytics.LogEvent (Analytics.Category.NoCamera, Analytics.Action.Alert, "denied");
				break;
			case 1:
				cameraAllowed = true;
				Analytics.LogEvent (Analytics.Category.NoCamera, Analytics.Action.Alert, "allowed");
				break;
			default:
				cameraAllowed = false;
				ShowAllowCameraDialog ();
				break;
			}
			// If the stored marker is missing (read as "0") or differs from the value written
			// below, cached files are cleared and FirstLoad is forced to 1. That makes the next
			// block redo local file setup.
			if(PlayerPrefs.GetString("LAST_LOADED", "0") != "13"){
				AssetLoader.Instance.ClearFiles ();
				PlayerPrefs.SetInt("FirstLoad",1);
				PlayerPrefs.SetString("LAST_LOADED", "13");
			}
			// FirstLoad is cleared as soon as setup starts. Later launches skip setup and post
			// OnLocalFilesInitFinished themselves to keep the pipeline moving.
			if(PlayerPrefs.GetInt("FirstLoad", 1)== 1){
				AssetLoader.Instance.InitLocalFiles ();
				PlayerPrefs.SetInt ("FirstLoad", 0);
			}
			else {
				NotificationCenter.DefaultCenter.PostNotification (this, "OnLocalFilesInitFinished");
			}
			PushNotification.Initialize ();
		}
	}

	void ContentDownload_OnAllDownloadsComplete ()
	{
		OnNewContentReady ();
	}

	void CheckForNewContent(){
		Debug.Log ("CheckForNewContent");
		// If the app is outdated, the store dialog is offered first, and declining it still
		// continues to the audio check. Audio and then templates are checked in turn. The first
		// missing one shows the content dialog. If nothing is missing, assets load.
		ContentDownload.Instance.IsLatestVersion (isLatest => {
			if(isLatest){
				ContentDownload.Instance.IsMissingAudio(IsMissingAudioFinished);
			} else {
				ShowNewAppVersionDialog();
			}
		});
	}

	void IsMissingAudioFinished(bool isMissing){
		Debug.Log ("IsMissingAudioFinished");
		if(isMissing){
			ShowNewContentDialog ();
		} else {
			ContentDownload.Instance.IsMissingTemplate (IsMissingTemplateFinished);
		}
	}

	void IsMissingTemplateFinished (bool isMissing)
	{
		Debug.Log ("IsMissingTemplateFinished");
		if(isMissing){
			ShowNewContentDialog();
		} else {
			OnNewContentReady ();
		}
	}

	void ShowAllowCameraDialog(){
		AllowCameraPlugin.Instance.AskCameraPermissions ();
	}

	void OnNewContentReady(){
		Debug.Log ("OnNewContentReady");
		AssetLoader.Instance.Init ();
	}

	void OnAllAssetsLoaded(){
		Debug.Log("OnAllAssetsLoaded");
		GoHome ();
	}

	void OnCameraAllowed(){
		cameraAllowed = true;
	}

	void OnCameraDenied(){
		cameraAllowed = false;
	}

	void ShowNewContentDialog (){
		Debug.Log ("ShowNewContentDialog");
		// "Yes" starts the download, whose completion reaches OnNewContentReady through the
		// subscription made in Init. "Not now" loads with what is already present. Either answer
		// skips the template check.
		NativeDialogs.Instance.ShowMessageBox ("App updates are available. Would you like to download them now?", string.Empty, 
			new string[] { "Not now", "Yes" }, false, (button) => {
				if (button.Equals ("Yes")) {
					DownloadNewContent ();
				} else {
					OnNewContentReady();
				}
		});
	}

	void ShowNewAppVersionDialog (){
		Debug.Log ("Show new app version dialog");
		NativeDialogs.Instance.ShowMessageBox ("A new version is available. Would you like to update?", string.Empty, new string[] { "Not now", "Yes" }, false, (button) => {
			if (button.Equals ("Yes")) {
				OpenAppStore ();
			} else {
				ContentDownload.Instance.IsMissingAudio(IsMissingAudioFinished);
			}
		});
	}

	void ShowLowEndDeviceWarning(){
		string hasShownKey = "LowEndWarning";
		int hasShown = PlayerPrefs.GetInt (hasShownKey, 0);
		bool isLowEnd = DeviceHelper.Instance.IsLowEndDevice ();
		if (isLowEnd && hasShown == 0) {
			PlayerPrefs.SetInt (hasShownKey, 1);
		}
	}

	void OpenAppStore(){
		Application.Quit ();
		Application.OpenURL ("market://details?id=com.example.musicapp");
	}

	void DownloadNewContent(){
		Debug.Log ("DownloadNewContent");
		NotificationCenter.DefaultCenter.PostNotification (this, "DisplayLoadingMessage", "Downloading latest content...");
		ContentDownload.Instance.DownloadMissingAssets ();
	}

	void OnLocalFilesInitFinished(){
		Debug.Log ("OnLocalFilesInitFinished");
		if (NetworkConnectivity.CheckStatus () == NetworkConnectivity.Status.NoConnection) {
			AssetLoader.Instance.Init ();
		} else {
			CheckForNewContent ();
		}
	}

	void OnDestroy(){
		StateMachine.NC.RemoveObserver (this, StateMachine.Instance.Loading.OnEnter);
		StateMachine.NC.RemoveObserver (this, StateMachine.Instance.Loading.OnExit);
		NotificationCenter.DefaultCenter.RemoveObserver (this, "OnAllAssetsLoaded");
		NotificationCenter.DefaultCenter.RemoveObserver (this, "OnCameraAllowed");
		NotificationCenter.DefaultCenter.RemoveObserver (this, "OnCameraDenied");
		NotificationCenter.DefaultCenter.RemoveObserver (this, "OnLocalFilesInitFinished");
	}

	void LoadingOnEnter(){
		loadingView.SetActive (true);
		Analytics.LogScreen(Analytics.Screen.Intro);

		NotificationCenter.DefaultCenter.PostNotification (this, "StartLoadingAnimation");
	}

	void LoadingOnExit(){
		Debug.Log ("LoadingOnExit");
		loadingView.SetActive (false);
		NotificationCenter.DefaultCenter.PostNotification (this, "StopLoadingAnimation");
		NotificationCenter.DefaultCenter.PostNotification (this, "HideLoadingMessage");
		// Once Loading is left, OnAllAssetsLoaded can no longer call GoHome again.
		// OnLocalFilesInitFinished stays registered until OnDestroy.
		NotificationCenter.DefaultCenter.RemoveObserver (this, "OnCameraAllowed");
		NotificationCenter.DefaultCenter.RemoveObserver (this, "OnCameraDenied");
		NotificationCenter.DefaultCenter.RemoveObserver (this, "OnAllAssetsLoaded");
	}

	public void GoHome(){
		ShowLowEndDeviceWarning ();
		// The flag is read when assets finish loading. If the permission prompt is still open at
		// that point, the flag is false and NoCamera is entered.
		if (cameraAllowed) {
			StateMachine.Instance.ChangeState (StateMachine.Instance.Home);
		} else {
			GoNoCamera ();
		}
	}

	public void GoNoCamera(){
		StateMachine.Instance.ChangeState (StateMachine.Instance.NoCamera);
	}
}
