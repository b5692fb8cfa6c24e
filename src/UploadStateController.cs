/*
 * Saves and uploads a finished recording when the Upload state is entered. Earlier notifications
 * supply the city, mobile number, appear-on-TV choice, video path, template id and music id. Entry
 * generates a thumbnail and loads it as a texture. It then moves the video and thumbnail into a
 * per-video folder with a JSON file and uploads when online. Control passes from the thumbnail
 * callback to a coroutine to the upload callback, which shows the share panel. Lost connectivity
 * closes the screen.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.IO;
using System.Collections;
using Newtonsoft.Json;

public class UploadStateController : MonoBehaviour {

    public GameObject loadingView;
    public GameObject uploadView;
    public GameObject closeButton;
    public GameObject sharePanel;

    private string citySelectionID;
    private string mobileNo;
    private bool appearOnTV;
    private string vidFilepath;
    private string thumbnailPath;
    private string templateID;
    private string musicID;
    private string shareMessage = "This is a test message";
    private Texture2D thumbnail;

    /// <summary>
    /// True only while an upload request is outstanding; Update watches it to abort when
    /// connectivity drops.
    /// </summary>
    private bool isUploading;

    private void Start() {
        loadingView.SetActive(false);
        uploadView.SetActive(false);

        TransitionsManager.Instance.InitFadeObject(uploadView, false);
        TransitionsManager.Instance.InitTopObject(closeButton);

        StateMachine.NC.AddObserver(this, StateMachine.Instance.Upload.OnEnter);
        StateMachine.NC.AddObserver(this, StateMachine.Instance.Upload.OnExit);

        NotificationCenter.DefaultCenter.AddObserver(this, "MobileNumberSet");
        NotificationCenter.DefaultCenter.AddObserver(this, "AppearOnTVSet");
        NotificationCenter.DefaultCenter.AddObserver(this, "FinishedScreenRecording");
        NotificationCenter.DefaultCenter.AddObserver(this, "CitySelectionSet");

        NotificationCenter.DefaultCenter.AddObserver(this, "CreateTemplate");
        NotificationCenter.DefaultCenter.AddObserver(this, "InitSong");
    }

    private void OnDestroy() {
        StateMachine.NC.RemoveObserver(this, StateMachine.Instance.Upload.OnEnter);
        StateMachine.NC.RemoveObserver(this, StateMachine.Instance.Upload.OnExit);
    }

    /// <summary>
    /// Keeps only the template and song ids, which go into the video's metadata in CreateVideo.
    /// </summary>
    private void CreateTemplate(Notification noti){
        TemplateData templateData = (TemplateData)noti.data;
        templateID = templateData.data.id;
    }

    private void InitSong(Notification noti){
        MusicData musicData = (MusicData)noti.data;
        musicID = musicData.data.id;
    }

    private void CitySelectionSet(Notification noti) {
        citySelectionID = (string)noti.data;
        print(citySelectionID);
    }

    private void MobileNumberSet(Notification noti) {
		mobileNo = (string)noti.data;
    }

    private void AppearOnTVSet(Notification noti) {
		appearOnTV = (bool)noti.data;
    }

	private void FinishedScreenRecording(Notification noti) {
        // Same notification RecordingFinishedStateController handles; here the path waits until
        // Upload is entered.
        vidFilepath = (string)noti.data;
    }

    private void UploadOnEnter() {
        // Cleared on each entry so a stale flag from an earlier visit cannot trigger Update's
        // abort.
        isUploading = false;
        loadingView.SetActive(true);
        NotificationCenter.DefaultCenter.PostNotification(this, "StartLoadingAnimation");
        NotificationCenter.DefaultCenter.PostNotification(this, "DisplayLoadingMessage", "Uploading your video so you can share with friends and family.");
        StartVideoCreation();
    }

    private void StartVideoCreation() {
        DownloadVideo(vidFilepath);
    }

    private void DownloadVideo(string url) {
        string videoPath = url.Replace ("file://", string.Empty);
        Calromex.Thumbnail.Generate(videoPath, 3, 1280, 720, this.gameObject.name, "OnThumbnailGenerationComplete");
    }

    public void OnThumbnailGenerationComplete (string thumbPath) {
        // An empty path means generation failed; the overlay is taken down and the screen closes
        // to Home with nothing saved.
        if (string.IsNullOrEmpty(thumbPath)) {
            Debug.LogError("An error occurred.");
            Calromex.Analytics.LogException("An error occurred during thumbnail generation.");
            NotificationCenter.DefaultCenter.PostNotification(this, "StopLoadingAnimation");
            NotificationCenter.DefaultCenter.PostNotification(this, "HideLoadingMessage");
            GoClose();
        } else {
            thumbnailPath = thumbPath;
            StartCoroutine(LoadThumbTexture());
        }
    }

    private IEnumerator LoadThumbTexture() {
        Debug.Log("LoadThumbTexture :" + thumbnailPath);
        string path = thumbnailPath;
        // LoadImageIntoTexture replaces this 2x2 texture's size and contents with the loaded
        // image.
        Texture2D tex = new Texture2D(2, 2, TextureFormat.DXT5, false);
        WWW www = new WWW(path);
        yield return www;
        www.LoadImageIntoTexture(tex);
        www.Dispose();
        Debug.Log("Tex " + tex.width + ", " + tex.height);
        CreateVideo(tex);
    }

    private void CreateVideo(Texture2D thumbTexture) {
        Debug.Log("CreateVideo :" + thumbTexture);

        string vidPath = vidFilepath.Replace("file://", string.Empty);
        // Example: "/tmp/abc.mp4" gives folder persistentDataPath/MyVideoAssets/abc holding
        // abc.mp4, the thumbnail and RawJson.json.
        string dir = Application.persistentDataPath + "/MyVideoAssets/";
        string vidFileName = Path.GetFileNameWithoutExtension(vidPath);
        string vidDir = dir + vidFileName;
        System.IO.Directory.CreateDirectory(vidDir);

        string thumbPath = thumbnailPath.Replace("file://", string.Empty);
        string local_vidPath = vidDir + "/" + Path.GetFileName(vidPath);
        string local_thumbPath = vidDir + "/" + Path.GetFileName(thumbPath);

        // Copy then delete moves each file; File.Copy without overwrite throws if the target
        // exists, so a repeated file name fails here.
        System.IO.File.Copy(vidPath, local_vidPath); 
        System.IO.File.Delete(vidPath);
        System.IO.File.Copy(thumbPath, local_thumbPath);
        System.IO.File.Delete(thumbPath);

        // The number is persisted across runs before the field is cleared below.
        PlayerPrefs.SetString("mobileNo", mobileNo);
        PlayerPrefs.Save();

        MyVideoData.MyVideoJSON json = new MyVideoData.MyVideoJSON();
        json.appearOnTv = appearOnTV;
        json.userContact = mobileNo;
        // The name equals the folder name, which UploadVideo's callback uses to find RawJson.json
        // again.
        json.name = vidFileName;
        json.numberOfUsers = 1;
        json.audioId = musicID;
        json.templateId = templateID;
        json.cityID = citySelectionID;

        string jsonStr = JsonConvert.SerializeObject(json);
        File.WriteAllText(vidDir + "/RawJson.json", jsonStr);

        MyVideoData newVid = new MyVideoData(local_vidPath, local_thumbPath, json, thumbTexture);

        // Reset so the next recording gets a choice and a number only if new notifications set
        // them.
        appearOnTV = false;
        mobileNo = string.Empty;

        // Any status other than NoConnection counts as online.
        if (Calromex.NetworkConnectivity.CheckStatus() != Calromex.NetworkConnectivity.Status.NoConnection) {
            UploadVideo(newVid);
        } else {
            // Offline, the video is kept locally without an id or share URL, and the screen closes
            // without the share panel.
            AssetLoader.Instance.AddNewMyVideo(newVid);
            NotificationCenter.DefaultCenter.PostNotification(this, "StopLoadingAnimation");
            NotificationCenter.DefaultCenter.PostNotification(this, "HideLoadingMessage");
            loadingView.SetActive(false);
            uploadView.SetActive(true);
            GoClose();
        }
    }

    private void UploadVideo(MyVideoData vid) {
        // An empty city is given a fixed id in memory; it reaches the saved JSON only when the
        // callback rewrites it.
        if (string.IsNullOrEmpty(vid.data.cityID)) {
            vid.data.cityID = "588612d460786266048b4567";
        }

        Debug.Log("UploadVideo :" + vid);
        // Added before the request so the video stays listed even if Update cancels the upload; it
        // is added again in the callback with id and share URL set.
        AssetLoader.Instance.AddNewMyVideo(vid);
        isUploading = true;
        ContentDownload.Instance.UploadVideo(vid, (string id, string url) => {
            isUploading = false;            
            vid.data.id = id;
            vid.data.shareUrl = url;
            string newJson = JsonConvert.SerializeObject(vid.data);

            string dir = Application.persistentDataPath + "/MyVideoAssets/";
            string path = dir + vid.data.name + "/RawJson.json";
            // Rewrites the metadata written by CreateVideo, now including the server's id and
            // share URL.
            File.WriteAllText(path, newJson);

            AssetLoader.Instance.AddNewMyVideo(vid);
            VidUploadFinished(id, url, vid.data.appearOnTv);

            Calromex.Analytics.LogEvent(Calromex.Analytics.Category.Record, Calromex.Analytics.Action.NumberOfParticipants, vid.data.numberOfUsers.ToString());
            Calromex.Analytics.LogEvent(Calromex.Analytics.Category.Submit, Calromex.Analytics.Action.Submit);
        });
    }

	private void VidUploadFinished(string videoId, string shareUrl, bool submitted) {
		Debug.Log("VidUploadFinished");
		NotificationCenter.DefaultCenter.PostNotification(this, "StopLoadingAnimation");
		NotificationCenter.DefaultCenter.PostNotification(this, "HideLoadingMessage");
		loadingView.SetActive(false);
		uploadView.SetActive(true);
		TransitionsManager.Instance.FadeInObject(uploadView);
		TransitionsManager.Instance.ShowTopObject(closeButton, 0f, 0f);
		// The appear-on-TV flag is passed to the share panel as the submitted value.
		ShareData shareData = new ShareData(shareUrl, shareMessage, videoId, submitted, Calromex.Analytics.Category.Share);
		sharePanel.GetComponent<SharePanel>().Init(shareData);
		sharePanel.SetActive(true);
	}

    private void UploadOnExit() {
		loadingView.SetActive(false);
        uploadView.SetActive(false);
		sharePanel.SetActive(false);
		sharePanel.GetComponent<SharePanel>().Hide();
        // Stops the preview, blur and template left running by the earlier screens.
        NotificationCenter.DefaultCenter.PostNotification(this, "StopPreviewVideo");
        NotificationCenter.DefaultCenter.PostNotification(this, "StopPreviewCameraBlur");
		NotificationCenter.DefaultCenter.PostNotification(this, "StopTemplate");
    }

	public void GoClose() {
		// Added before the hide starts; OnUploadStateControllerClose removes it and switches to
		// Home.
		NotificationCenter.DefaultCenter.AddObserver(this, "OnUploadStateControllerClose");
        TransitionsManager.Instance.FadeOutObject(uploadView);
        TransitionsManager.Instance.HideTopObject(closeButton, "OnUploadStateControllerClose");
	}

	private void OnUploadStateControllerClose() {
		NotificationCenter.DefaultCenter.RemoveObserver(this, "OnUploadStateControllerClose");
		StateMachine.Instance.ChangeState(StateMachine.Instance.Home);
	}

    private void Update() {
        // Checked every frame, but only in Upload with an upload outstanding; clearing isUploading
        // makes the abort run once.
        if (StateMachine.Instance.IsStateCurrent(StateMachine.Instance.Upload) && isUploading && Calromex.NetworkConnectivity.CheckStatus() == Calromex.NetworkConnectivity.Status.NoConnection) {
            ContentDownload.Instance.CancelAllRequests();
            NotificationCenter.DefaultCenter.PostNotification(this, "StopLoadingAnimation");
            NotificationCenter.DefaultCenter.PostNotification(this, "HideLoadingMessage");
            isUploading = false;
            GoClose();
        }        
    }
}
