/*
 * Immediate-mode GUI harness for the content service. One column calls the CMSRequests list
 * queries and prints the results. The other drives ContentDownload: missing-asset checks,
 * downloads, and upload, edit and delete of one test video. Start subscribes to download
 * completion and request errors and builds the video record from local file paths. Callbacks set
 * isMissing and status, which OnGUI shows on each repaint. The upload callback stores the returned
 * id and share URL on the same record that edit and delete later send.
 */
using UnityEngine;
using System.Collections.Generic;


public class CMSRequestTests : MonoBehaviour {

    public Texture2D testThumb;
    private CMSRequests cms;

    /// <summary>
    /// Shared by both missing checks, so the label shows whichever answer arrived last.
    /// </summary>
    private bool isMissing;
    private string status;
    /// <summary>
    /// Built in Start and set to null by VideoDeleted. The upload, edit and delete buttons check it
    /// for null before calling.
    /// </summary>
    private MyVideoData videoUploaded;

    // Use this for initialization
    void Start ()
    {
        ContentDownload.Instance.OnAllDownloadsComplete += OnAllDownloadsComplete;

        cms = new CMSRequests();
        cms.OnError += Cms_OnError;
        status = "None.";

        MyVideoData.MyVideoJSON jSon = new MyVideoData.MyVideoJSON();
        string newVideo = System.Environment.GetEnvironmentVariable("CMSTEST_VIDEO_PATH") ?? "C:\\Users\\Tester\\Downloads\\big_buck_bunny.mp4";
        string newMask = System.Environment.GetEnvironmentVariable("CMSTEST_THUMBNAIL_PATH") ?? "C:\\Users\\Tester\\Downloads\\faceMesh.png";
        jSon.numberOfUsers = 1;
        jSon.appearOnTv = videoUploaded != null && !videoUploaded.data.appearOnTv;
        jSon.userContact = "TestUser";
        videoUploaded = new MyVideoData(newVideo, newMask, jSon,testThumb);
    }

    void OnAllDownloadsComplete()
    {
        status = "Finished!";
    }

    void Cms_OnError(string errorMsg)
    {
        Debug.Log("ERROR: " + errorMsg);
    }

    void OnGUI()
    {
        GUILayout.BeginHorizontal();

        GUILayout.BeginVertical();
        GUILayout.Label("CMS tests");
        if (GUILayout.Button("Get Audio List"))
        {
            cms.GetAudioList(OnAudioListComplete);
        }

        if (GUILayout.Button("Get Template List"))
        {
            cms.GetTemplateList(OnTemplateListComplete);
        }
        if (GUILayout.Button("Get Hot Videos"))
        {
            cms.GetHotVideos(OnHotVideoListComplete);
        }
        GUILayout.EndVertical();


        GUILayout.BeginVertical();
        GUILayout.Label("Content Download tests");
        if (GUILayout.Button("Download Missing Assets"))
        {
            DownloadMissingAssets();
        }
        if (GUILayout.Button("Is missing templates?"))
        {
            // The answer comes back through the callback, so the label may change only on a later
            // frame.
            ContentDownload.Instance.IsMissingTemplate((bool missing) =>
            {
                isMissing = missing;
            });
        }
        if (GUILayout.Button("Is missing Audio?"))
        {
            ContentDownload.Instance.IsMissingAudio((bool missing) =>
            {
                isMissing = missing;
            });
        }
        GUILayout.Label("Missing? " + isMissing );
        GUILayout.Space(20);
        GUILayout.Label("Status: " + status);
        if(GUILayout.Button("Upload video") && videoUploaded != null)
        {
            ContentDownload.Instance.UploadVideo(videoUploaded,VideoUploadComplete);
        }
        // The button is evaluated first, so it is drawn even with no video; the null test only
        // blocks the call.
        if (GUILayout.Button("Edit video") && videoUploaded != null)
        {
            ContentDownload.Instance.EditOnTvStatus(videoUploaded, videoUploaded.data.appearOnTv,VideoModified);
        }
        if (GUILayout.Button("Delete Video") && videoUploaded != null)
        {
            ContentDownload.Instance.DeleteVideo(videoUploaded, VideoDeleted);
        }
        GUILayout.EndVertical();

        GUILayout.EndHorizontal();
    }

    private void VideoModified()
    {
        print("Modified appear on tv");
    }

    /// <summary>
    /// Writes onto the record built in Start, so later edit and delete calls carry the returned id.
    /// </summary>
    void VideoUploadComplete(string newVid,string url)
    {
        print("Receiverd vid upload id: " + newVid);
        if (videoUploaded == null)
            return;
        videoUploaded.data.id = newVid;
        videoUploaded.data.shareUrl = url;
    }

    void VideoDeleted()
    {
        print("Deleted video");
       videoUploaded = null;
    }

    void OnHotVideoListComplete(List<CMSRequests.VideoJSON> vidJson)
    {
        foreach(var vJson in vidJson)
        {
            print(vJson.id);
        }
    }

    void OnAudioListComplete(List<CMSRequests.MusicJSON> musicJson)
    {
        foreach (var mus in musicJson)
        {
            print(mus.title);
        }
    }

    void OnTemplateListComplete(List<CMSRequests.TemplateJSON> templateJson)
    {
        foreach (var temp in templateJson)
        {
            print(temp.title);
        }
    }

    void DownloadMissingAssets()
    {
        // Status stays at Downloading until OnAllDownloadsComplete sets it to Finished.
        status = "Downloading...";
        ContentDownload.Instance.DownloadMissingAssets();
    }
}
