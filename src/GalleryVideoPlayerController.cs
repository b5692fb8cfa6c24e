/*
 * Plays a gallery video from a path sent as the data of a "PlayGalleryVideo" notification. An
 * opaque tint and a spinner cover the video until the player reports ready. VideoReady starts
 * playback and fades the tint out after a one-second delay. While the videoReady flag is set,
 * Update shows the spinner whenever the player is not PLAYING. The end of a video only stops the
 * player. Close also unloads it and hides the tint and spinner once TransitionsManager has hidden
 * the close button.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GalleryVideoPlayerController : MonoBehaviour 
{           
	public GameObject videoPlayback;
	public GameObject closeButton;
	public GameObject tint;
	public GameObject loadingAnimation;
	private MediaPlayerCtrl mediaPlayer;
	private bool videoReady = false;

	void Awake() 
	{
		mediaPlayer = videoPlayback.GetComponent<MediaPlayerCtrl>();
		mediaPlayer.OnEnd += this.OnVideoFinished;
		mediaPlayer.OnReady += this.VideoReady;
		mediaPlayer.OnVideoFirstFrameReady += this.FirstFrameReady;		
		videoPlayback.SetActive(false);
		tint.SetActive(false);
		loadingAnimation.GetComponent<SmallLoadingAnimationController>().StopLoadingAnimation();
		TransitionsManager.Instance.InitTopObject(closeButton);
		NotificationCenter.DefaultCenter.AddObserver(this, "PlayGalleryVideo");
	}

    void OnDestroy()
    {
		NotificationCenter.DefaultCenter.RemoveObserver(this, "PlayGalleryVideo");
		mediaPlayer.UnLoad();
		mediaPlayer.OnEnd -= this.OnVideoFinished;
		mediaPlayer.OnReady -= this.VideoReady;
		mediaPlayer.OnVideoFirstFrameReady -= this.FirstFrameReady;
    }

	private void PlayGalleryVideo(Notification noti) 
	{
		// Cleared so Update leaves the spinner alone until the new video is ready.
		this.videoReady = false;
		loadingAnimation.GetComponent<SmallLoadingAnimationController>().StartLoadingAnimation();
        // Alpha is reset to 1 because the previous video's fade left the tint fully transparent.
        tint.GetComponent<CanvasRenderer>().SetAlpha(1.0f);
		tint.SetActive(true);
		videoPlayback.SetActive(true);
		string path = (string)noti.data;
		mediaPlayer.Load(path);
		TransitionsManager.Instance.ShowTopObject(closeButton, 0.2f, 0.0f);
	}

	private void OnVideoFinished() 
	{
		this.mediaPlayer.Stop();        
		this.videoPlayback.SetActive(false);
	}

	private void VideoReady() 
	{
		this.videoReady = true;
		this.mediaPlayer.Play();
		// With the 1.0 s delay and 0.5 s fade, the tint is gone 1.5 s after ready. Clearing
		// videoReady then stops Update from toggling the spinner, leaving it as Update last set
		// it.
		LeanTween.alpha(tint.GetComponent<RectTransform>(), 0.0f, 0.5f).setDelay(1.0f).setOnComplete(()=>
			{ 
                tint.SetActive(false);
				this.videoReady = false;
			});
	}

	private void FirstFrameReady() 
	{
		Debug.Log("FirstFrameReady");
	}

	private void Update() 
	{
		// The spinner reappears if playback drops out of PLAYING, for example while paused.
		if(this.videoReady) 
		{
			if (this.mediaPlayer.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
			{
				loadingAnimation.SetActive(false);
			} 
			else 
			{
				loadingAnimation.SetActive(true);
			}
		}
	}

    public void VideoPreviewTapped() 
    {
        if (this.mediaPlayer.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING) 
        {
        	this.mediaPlayer.Pause();
        } 
        else if (this.mediaPlayer.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED) 
        {	
        	this.mediaPlayer.Play();
        } 
    }

	private void HideVideoModal() 
	{
		// The flag is cleared first so Update cannot reactivate the spinner after it is hidden.
		this.videoReady = false;
		this.mediaPlayer.Stop();
        this.mediaPlayer.UnLoad();
		this.videoPlayback.SetActive(false);
        this.tint.SetActive(false);
		this.loadingAnimation.GetComponent<SmallLoadingAnimationController>().StopLoadingAnimation();
	}

    public void Close() 
    {
    	// Added on each Close and removed in the callback below once the hide transition calls it.
    	NotificationCenter.DefaultCenter.AddObserver(this, "OnGalleryVideoPlayerControllerClose");
        TransitionsManager.Instance.HideTopObject(closeButton, "OnGalleryVideoPlayerControllerClose");
    }

    private void OnGalleryVideoPlayerControllerClose() 
    {
		NotificationCenter.DefaultCenter.RemoveObserver(this, "OnGalleryVideoPlayerControllerClose");
        this.HideVideoModal();
    }
}
