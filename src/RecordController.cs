using UnityEngine;
using System;

public class RecordController : MonoBehaviour
{
	public GameObject captureGO;
	/// <summary>
	/// Taken from captureGO in Awake; every recording call goes through it.
	/// </summary>
	Capture capture;
	int vidWidth;
	int vidHeight;
	float frameRate = 25f;
	string filePath;
    string vidFileName;

	void Awake() 
	{
		capture = captureGO.GetComponent<Capture>();

        //Remove iVidCap scripts as there is no need for them
        Destroy(captureGO.GetComponent<iVidCapPro>());
        Destroy(captureGO.GetComponent<iVidCapProVideo>());
    }
    
    void Start()
    {
        NotificationCenter.DefaultCenter.AddObserver(this, "StartScreenRecord");
        NotificationCenter.DefaultCenter.AddObserver(this, "PauseScreenRecord");
        NotificationCenter.DefaultCenter.AddObserver(this, "ResumeScreenRecord");
        NotificationCenter.DefaultCenter.AddObserver(this, "StopScreenRecord");
        NotificationCenter.DefaultCenter.AddObserver(this, "DiscardRecording");

        vidWidth = Screen.width;
        vidHeight = Screen.height;
    }

	void StartScreenRecord(Notification noti)
    {
        StartRecording();
    }

    void PauseScreenRecord(Notification noti)
    {
        PauseRecording();
    }

    void ResumeScreenRecord(Notification noti)
    {
        ResumeRecording();
    }

    void StopScreenRecord(Notification noti)
    {
        StopRecording();
    }

    public void StartRecording()
    {
	    Debug.Log("+++-- Starting recording!");
	    // A start while capture is already recording is ignored, so the first file path is kept.
	    if(!capture.isRecording)
        {
            // specify file name
            string directoryPath = Application.persistentDataPath + "/MyVideoAssets";

            if (!System.IO.Directory.Exists(directoryPath)) // create directory if doesn't exist
            {
                System.IO.Directory.CreateDirectory(directoryPath);
            }

		    // The stamp runs down to milliseconds, so recordings started in different milliseconds
		    // get different names.
		    filePath = directoryPath + "/Video_" + System.DateTime.Now.ToString("ddMMyy_HHmmss_fff") + ".mp4";
		    capture.StartCapturing(filePath);
	    }
    }

    public void StopRecording(bool finished = true)
    {
        Debug.Log("+++-- Stopping recording!");
        // Capture is stopped in both cases before any file is touched.
        capture.StopCapturing();

        if (finished)
        {
            string aacAudio = Application.persistentDataPath + "/AACAudio.aac";
            // Any leftover AAC from an earlier run is removed before the encoder writes a new one.
            if (System.IO.File.Exists(aacAudio))
            {
                System.IO.File.Delete(aacAudio);
            }

            string directoryPath = Application.persistentDataPath + "/MyVideoAssets";
            // Stamped at stop time rather than start time, so this name differs from the captured
            // file at filePath.
            string muxedVideoPath = directoryPath + "/Video_" + System.DateTime.Now.ToString("ddMMyy_HHmmss_fff") + ".mp4";

            // The raw audio is read from a fixed path in persistent storage that this class never
            // writes, and the engine's current output sample rate is passed with it.
            Calromex.AudioMuxer.EncodePcmToAac(
                Application.persistentDataPath + "/RawAudioCapture.wav",
                aacAudio,
                96000,
                AudioSettings.outputSampleRate,
                2);

            // The captured video at filePath supplies the picture and the AAC supplies the sound;
            // the result is written to muxedVideoPath.
            Calromex.AudioMuxer.MuxAudioIntoMp4(
                filePath,
                aacAudio,
                muxedVideoPath);

            // The silent capture is removed once the mixed copy exists, so only the mixed file is
            // kept and reported.
            System.IO.File.Delete(filePath);
            filePath = muxedVideoPath;

            NotificationCenter.DefaultCenter.PostNotification(this, "FinishedScreenRecording", "file://" + muxedVideoPath);
        }
        else
        {
            // Deletes the captured video and clears filePath.
            DiscardRecording();

            if (System.IO.File.Exists(Application.persistentDataPath + "/RawAudioCapture.wav"))
            {
                System.IO.File.Delete(Application.persistentDataPath + "/RawAudioCapture.wav");
            }
        }
    }

    private void HandleSessionComplete()
    {
        NotificationCenter.DefaultCenter.PostNotification(this, "FinishedScreenRecording", "file://" + filePath + ".mov");
    }

    public void PauseRecording()
    {
        capture.PauseCapturing();
    }

    public void ResumeRecording()
    {
        capture.ResumeCapturing();
    }

    public void DiscardRecording()
    {
        if (System.IO.File.Exists(filePath))
        {
            System.IO.File.Delete(filePath);
        }

        // With the path cleared, File.Exists returns false on a later discard, so a second discard
        // does nothing.
        filePath = string.Empty;
    }
}
