/*
 * Plays a video full screen when a "PlayFullScreenVideo" notification arrives, and tears it down
 * when playback ends or the close button is dismissed. The handler resets the player's cover to
 * black. If the file is not already loaded, it also shows a spinner and a thumbnail. Then it
 * starts playback. The player's OnReady callback hides the spinner and thumbnail and plays; its
 * OnEnd callback stops, unloads and hides the playback objects. The UI raycaster is on from a play
 * request until a close.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.IO;

public class FullScreenVideoPlayerController : MonoBehaviour 
{
	public GraphicRaycaster uiRaycaster;
	public GameObject closeButton;
	public GameObject loadingAnimation;
	public GameObject pauseBtn;
	public GameObject pauseIcon;
	public MediaPlayerCtrl mediaPlayer;
	public GameObject videoPlayback;
	public GameObject coverImage;
	private Camera videoCamera;
	private float transition = 0.15f;
	private Texture2D coverTexture;

	void Awake() 
	{
		this.videoCamera = this.gameObject.GetComponent<Camera>();
		// Input on this canvas stays off until a video is requested.
		uiRaycaster.enabled = false;
		mediaPlayer.OnEnd += this.OnVideoFinished;
		mediaPlayer.OnReady += this.VideoReady;
		mediaPlayer.OnVideoFirstFrameReady += this.FirstFrameReady;		
		videoPlayback.SetActive(false);
		pauseBtn.SetActive(false);
		pauseIcon.SetActive(false);
		loadingAnimation.GetComponent<SmallLoadingAnimationController>().StopLoadingAnimation();
		TransitionsManager.Instance.InitTopObject(closeButton);
		// Registers under the same name as the private handler below, which nothing in this class
		// calls directly; OnDestroy removes it along with the three player event subscriptions.
		NotificationCenter.DefaultCenter.AddObserver(this, "PlayFullScreenVideo");
	}

    void OnDestroy()
    {
		NotificationCenter.DefaultCenter.RemoveObserver(this, "PlayFullScreenVideo");
		mediaPlayer.UnLoad();
		mediaPlayer.OnEnd -= this.OnVideoFinished;
		mediaPlayer.OnReady -= this.VideoReady;
		mediaPlayer.OnVideoFirstFrameReady -= this.FirstFrameReady;

    }

	private void PlayFullScreenVideo(Notification noti) 
	{
		uiRaycaster.enabled = true;
		VideoPlaybackData data = (VideoPlaybackData)noti.data;
		string fileName = data.path;
		videoPlayback.SetActive(true);

		// The previous call's texture is destroyed before a new one replaces it, so repeated plays
		// do not leave textures behind.
		Destroy(coverTexture);
		// An 8x8 texture has 64 pixels; all are painted black, then Apply uploads them without
		// rebuilding mipmaps and makes the texture non-readable before the player takes it as its
		// cover.
		Texture2D texture = new Texture2D(8, 8);
		coverTexture = texture;
		Color[] colors = texture.GetPixels();
		for(int i = 0; i < colors.Length; i++)
		{
			colors[i] = Color.black;
		}
		texture.SetPixels(colors);
		texture.Apply(false, true);
		mediaPlayer.SetCoverTexture(texture);

		// A file the player already holds skips the spinner and thumbnail and starts straight
		// away.
		if(mediaPlayer.CheckIfVideoAlreadyLoaded(fileName) == false) {
			loadingAnimation.GetComponent<SmallLoadingAnimationController>().StartLoadingAnimation();
			SetThumbTexture(data.coverTexture);   
		} 
		mediaPlayer.StartVideoPlayback(fileName);
		TransitionsManager.Instance.ShowTopObject(closeButton, 0.2f, 0.0f);
	}

	private void FirstFrameReady() 
	{
	}

	private void VideoReady() 
	{
		// Reached through OnReady; the spinner object is deactivated here rather than stopped.
		pauseBtn.SetActive(true);
		loadingAnimation.SetActive(false);
		this.mediaPlayer.Play();
		coverImage.SetActive(false);
	}
	
	private void OnVideoFinished() 
	{
		Debug.Log("+++--- VIDEO FINISHED!");
		loadingAnimation.GetComponent<SmallLoadingAnimationController>().StopLoadingAnimation();
		this.mediaPlayer.Stop();
		this.mediaPlayer.UnLoad();
		this.pauseBtn.SetActive(false);
		this.videoPlayback.SetActive(false);
		this.pauseIcon.SetActive(false);
		this.coverImage.SetActive(false);
	}

    public void VideoPreviewTapped() 
    {
        // Only PLAYING and PAUSED toggle; a tap in any other state does nothing. The pause icon is
        // shown exactly while paused.
        if (this.mediaPlayer.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING) 
        {
			pauseIcon.SetActive(true);
        	this.mediaPlayer.Pause();
        } 
        else if (this.mediaPlayer.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED) 
        {	
			pauseIcon.SetActive(false);
        	this.mediaPlayer.Play();
        } 
    }

	private void HideVideoModal() 
	{
		// Reuses the end-of-video cleanup, then also turns input off.
		this.OnVideoFinished();
		uiRaycaster.enabled = false;
	}

    public void Close() 
    {
    	// The callback observer is added on each Close and removed when TransitionsManager fires
    	// it after hiding the button.
    	NotificationCenter.DefaultCenter.AddObserver(this, "OnGalleryVideoPlayerControllerClose");
        TransitionsManager.Instance.HideTopObject(closeButton, "OnGalleryVideoPlayerControllerClose");
        uiRaycaster.enabled = false;
    }

    private void OnGalleryVideoPlayerControllerClose() 
    {
		NotificationCenter.DefaultCenter.RemoveObserver(this, "OnGalleryVideoPlayerControllerClose");
        this.HideVideoModal();
        uiRaycaster.enabled = false;
    }

	private void SetThumbTexture(Texture2D text) 
	{	
		// A null thumbnail hides the cover image instead of showing an empty sprite.
		if(text == null) {
			Debug.LogWarning("Texture2D is null!");
			coverImage.SetActive(false);
			return;
		}

		Sprite thumbSprite = new Sprite();
		thumbSprite = Sprite.Create(text, new Rect(0, 0, text.width, text.height), Vector2.zero);
		// The sprite spans the whole texture with its pivot at the bottom-left corner and is drawn
		// at half alpha.
		coverImage.GetComponent<CanvasRenderer>().SetAlpha(0.5f);
		coverImage.GetComponent<Image>().sprite = thumbSprite;
		coverImage.SetActive(true);
	}
}
