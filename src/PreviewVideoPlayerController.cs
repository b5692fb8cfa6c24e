/*
 * Plays a recorded clip in a preview view driven by notifications. "PlayPreviewVideo" activates
 * the view and its raycaster and loads the file path carried as data; once the player reports
 * ready, the clip starts muted. "UnmutePreviewVideo" fades the volume up and "ResumePreviewVideo"
 * fades it down, and both restart a paused clip. Taps toggle pause. "StopPreviewVideo" unloads the
 * clip and turns off the view and the raycaster.
 */
using UnityEngine;
using UnityEngine.UI;

public class PreviewVideoPlayerController : MonoBehaviour
{
    public GraphicRaycaster uiRaycaster;
    public GameObject videoPlayback;
    public GameObject pauseIcon;

    MediaPlayerCtrl mediaPlayer;
    /// <summary>
    /// Seconds for the fade up to full volume.
    /// </summary>
    float durationIntro = 0.3f;
    /// <summary>
    /// Seconds for the fade down to silence.
    /// </summary>
    float durationOutro = 0.1f;

    void Awake()
    {
        mediaPlayer = videoPlayback.GetComponent<MediaPlayerCtrl>();
        mediaPlayer.OnEnd += OnVideoFinished;
        mediaPlayer.OnReady += VideoReady;

        // Input to the preview stays blocked until a clip is requested.
        uiRaycaster.enabled = false;
        videoPlayback.SetActive(false);
        pauseIcon.SetActive(false);

        NotificationCenter.DefaultCenter.AddObserver(this, "PlayPreviewVideo");
        NotificationCenter.DefaultCenter.AddObserver(this, "StopPreviewVideo");
        NotificationCenter.DefaultCenter.AddObserver(this, "ResumePreviewVideo");
        NotificationCenter.DefaultCenter.AddObserver(this, "UnmutePreviewVideo");
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "PlayPreviewVideo");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "StopPreviewVideo");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "ResumePreviewVideo");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "UnmutePreviewVideo");

        // Unloads the clip and detaches both handlers, so the player keeps no callbacks into this
        // destroyed object.
        mediaPlayer.UnLoad();
        mediaPlayer.OnEnd -= OnVideoFinished;
        mediaPlayer.OnReady -= VideoReady;
    }

    void PlayPreviewVideo(Notification noti)
    {
        uiRaycaster.enabled = true;
        videoPlayback.SetActive(true);
        pauseIcon.SetActive(false);

        // The data must be a string path, and the clip plays only after the ready callback.
        string filePath = (string) noti.data;
        mediaPlayer.Load(filePath);
    }

    void OnVideoFinished()
    {
        // When the clip ends, the view is hidden but the raycaster stays on until
        // "StopPreviewVideo".
        mediaPlayer.Stop();
        videoPlayback.SetActive(false);
        pauseIcon.SetActive(false);
    }

    void VideoReady()
    {
        // Playback always starts silent; sound comes only from the unmute fade.
        mediaPlayer.SetVolume(0f);
        mediaPlayer.Play();
    }

    void UnmutePreviewVideo()
    {
        if (mediaPlayer.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED)
        {
            mediaPlayer.Play();
        }

        // Cancelling any fade still running on videoPlayback keeps an earlier fade from fighting
        // this one.
        LeanTween.cancel(videoPlayback);
        // The fade starts from the present volume, so a fade begun at 0.4 still reaches 1 in 0.3 s
        // instead of jumping.
        LeanTween.value(videoPlayback, mediaPlayer.GetVolume(), 1f, durationIntro).setOnUpdate(mediaPlayer.SetVolume);

        pauseIcon.SetActive(false);
    }

    void ResumePreviewVideo()
    {
        if (mediaPlayer.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED)
        {
            mediaPlayer.Play();
        }

        LeanTween.cancel(videoPlayback);
        // Fades the volume to 0 over 0.1 s, so the clip keeps playing silently.
        LeanTween.value(videoPlayback, mediaPlayer.GetVolume(), 0f, durationOutro).setOnUpdate(mediaPlayer.SetVolume);
        
        pauseIcon.SetActive(false);
    }

    void StopPreviewVideo()
    {
        if (mediaPlayer.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
        {
            mediaPlayer.Stop();
        }

        mediaPlayer.UnLoad();
        videoPlayback.SetActive(false);
        pauseIcon.SetActive(false);
        uiRaycaster.enabled = false;
    }

    /// <summary>
    /// Toggles pause on tap; any state other than playing or paused, such as loading, is ignored.
    /// </summary>
    public void VideoPreviewTapped()
    {
        if (mediaPlayer.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
        {
            pauseIcon.SetActive(true);
            mediaPlayer.Pause();
        }
        else if (mediaPlayer.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED)
        {
            pauseIcon.SetActive(false);
            mediaPlayer.Play();
        }
    }
}
