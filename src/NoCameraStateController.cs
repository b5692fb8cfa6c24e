/*
 * Shows the no-camera screen and leaves it for Home once camera permission is granted. It checks
 * for permission every frame while NoCamera is current, and again when the app resumes. The screen
 * also lets the user open settings, the gallery or the menu, and shows a badge with the count of
 * saved videos.
 */
using UnityEngine;
using UnityEngine.UI;
using Calromex;

public class NoCameraStateController : MonoBehaviour {

	public GameObject noCameraView;
	public GameObject openSettingsButton;
	public GameObject galleryButton;
	public GameObject infoButton;
	public GameObject myVideosBadge;

	/// <summary>
	/// Makes OnApplicationPause ignore its first call, so only later resumes trigger the permission
	/// check.
	/// </summary>
	private bool firstLoad = true;

	void Start () {
		noCameraView.SetActive (false);
		openSettingsButton.SetActive (false);
		galleryButton.SetActive (false);
		infoButton.SetActive (false);

		StateMachine.NC.AddObserver(this, StateMachine.Instance.NoCamera.OnEnter);
		StateMachine.NC.AddObserver(this, StateMachine.Instance.NoCamera.OnExit);
	}

	void OnDestroy(){
		StateMachine.NC.RemoveObserver (this, StateMachine.Instance.NoCamera.OnEnter);
		StateMachine.NC.RemoveObserver (this, StateMachine.Instance.NoCamera.OnExit);
	}

	void NoCameraOnEnter(){
		UdpateMyVideosLabel ();
		Analytics.LogScreen(Analytics.Screen.NoCamera);
		noCameraView.SetActive (true);
		openSettingsButton.SetActive (true);
		galleryButton.SetActive (true);
		infoButton.SetActive (true);
	}

	void NoCameraOnExit(){
		noCameraView.SetActive (false);
		openSettingsButton.SetActive (false);
		galleryButton.SetActive (false);
		infoButton.SetActive (false);
	}

	public void OpenSettings(){
		AllowCameraPlugin.Instance.OpenSettings ();
	}

	public void GoGallery(){
		StateMachine.Instance.ChangeState (StateMachine.Instance.Gallery);
	}

	public void GoMenu(){
		StateMachine.Instance.ChangeState (StateMachine.Instance.Menu);
	}

	void OnApplicationPause(bool pauseStatus){
		if (firstLoad) {
			firstLoad = false;
			return;
		}
		// Runs only on resume (pauseStatus false), outside the editor, and while NoCamera is
		// current, which catches permission granted in system settings.
		if (!Application.isEditor && !pauseStatus && StateMachine.Instance.IsStateCurrent (StateMachine.Instance.NoCamera) && AllowCameraPlugin.Instance.HasCameraPermissions ()) {
			StateMachine.Instance.ChangeState (StateMachine.Instance.Home);
		}
	}

	void UdpateMyVideosLabel() {
		int myVideosCount = AssetLoader.Instance.myVideoDataList.Count;
		// With three videos the badge's "Text" child shows "3". With zero videos the badge is
		// hidden.
		if (myVideosCount > 0) {
			myVideosBadge.transform.Find ("Text").GetComponent<Text> ().text = myVideosCount.ToString ();
			myVideosBadge.SetActive (true);
		} else {
			myVideosBadge.SetActive (false);
		}
	}

	void Update(){
		if(StateMachine.Instance.IsStateCurrent(StateMachine.Instance.NoCamera)){
			bool hasCameraPermission = AllowCameraPlugin.Instance.HasCameraPermissions ();
			if (hasCameraPermission) {
				StateMachine.Instance.ChangeState (StateMachine.Instance.Home);
			}
		}
	}
}
