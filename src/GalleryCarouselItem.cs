/*
 * Drives one gallery carousel card: it fills the thumbnail, labels and buttons from one of three
 * sources, then handles play, share, delete and TV-entry actions. A card built from an id shows a
 * loading animation, fetches the video and hands it on to InitWithVideoData. A card built from the
 * user's own video data also shows the delete and TV buttons. Actions leave the card as
 * NotificationCenter posts. A finished deletion comes back as a notification that asks the owning
 * GalleryCarousel to remove this card. Several methods branch on which of myVideoData and
 * videoData is null, since that tells which source was used.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Calromex;

public class GalleryCarouselItem : CarouselItemBase
{

	public GameObject contentPanel;
	public GameObject tintPanel;
	public GameObject thumbImage;

	public GameObject menu;
	public GameObject deleteButton;
	public GameObject shareButton;
	
	public GameObject appearOnTVButton;

	public GameObject loadingAnimation;
	
	public GameObject myTemplateLabel;
	public GameObject myMusicLabel;

	public GameObject myVideosLabelsPanel;
	
	private string videoDataId;
	private string videoPath;
	
	private string shareURL;
	private string shareMsg;
	
	private GameObject activeLabels;
	
	private Texture2D coverTexture;
	
	private VideoData videoData;
	private MyVideoData myVideoData;
	
	public Sprite onTVTrueSprite;
	public Sprite onTVFalseSprite;
	public Image onTVImage;
	
	public Text onTVText;
	
	
	private void Awake(){
	
		// Everything starts hidden until one of the Init methods runs.
		contentPanel.SetActive(false);
		
		deleteButton.SetActive(false);
		shareButton.SetActive(false);
		
		appearOnTVButton.SetActive(false);
		
		menu.SetActive(false);
		loadingAnimation.GetComponent<SmallLoadingAnimationController>().StopLoadingAnimation();

		myVideosLabelsPanel.SetActive(false);
		
		coverImage.SetActive(false);
		
		// This observer stays registered for the card's whole life and is removed in OnDestroy.
		NotificationCenter.DefaultCenter.AddObserver(this, "TVControllerFinished");
		
		TransitionsManager.Instance.InitOverlayObject(tintPanel, true);
		
	}
	
	void GetColourForPosition(){
		
		int colourPosition = 0;
		
		// The counter cycles 1, 2, 3, 4 over position + 1 steps, so the tint index is position % 4
		// + 1: position 0 gives 1, 3 gives 4 and 5 gives 2. A negative position leaves 0, which
		// matches no case and keeps the current tint.
		for(var i = 0; i <= position; i++){
			if(colourPosition == 4){
				colourPosition = 1;
			} else {
				colourPosition++;
			}
		}
		
		switch(colourPosition){
			case 1:
				SetTintColour("#FFC752FF");
			break;
			case 2:
				SetTintColour("#7A459AFF");
			break;
			case 3:
				SetTintColour("#31AD7FFF");
			break;
			case 4:
				SetTintColour("#1459A7FF");
			break;
		}

	}
	
	void SetTintColour(string c){
	
	    for(var i = 0; i < tintPanel.transform.childCount; i++){
    		Image img = tintPanel.transform.GetChild(i).GetComponent<Image>();
			
		    Color newCol = new Color();
		    // A string that fails to parse leaves that child's colour unchanged.
		    bool success = ColorUtility.TryParseHtmlString(c, out newCol);
		    if(success){
		        img.color = newCol;
		    }
	    }
	}
	
		
	private void OnDestroy(){
		NotificationCenter.DefaultCenter.RemoveObserver(this, "TVControllerFinished");
	}
		
	public virtual void InitWithVideoId(string data, int position, CarouselBase carousel)
	{
		Debug.Log ("InitWithVideoId START");
		videoDataId = data;
		this.carousel = carousel;
		this.position = position;
		
		GetColourForPosition();

		loadingAnimation.GetComponent<SmallLoadingAnimationController>().StartLoadingAnimation();

		deleteButton.SetActive(false);
		shareButton.SetActive(true);
		appearOnTVButton.SetActive(false);
		menu.SetActive(false);
		

		// The callback captures position and carousel from this call and passes them on, so the
		// fetched card keeps its slot.
		ContentDownload.Instance.GetVideo(videoDataId, (VideoData videoDataLoaded) => {
		
			Debug.Log ("InitWithVideoId LOADED");
			
			videoDataLoaded.position = position;
			
			contentPanel.SetActive(true);


			// Announces the loaded data, with its position set, before the card is filled.
			NotificationCenter.DefaultCenter.PostNotification(this, "VideoDataLoaded", videoDataLoaded);

			InitWithVideoData(videoDataLoaded, position, carousel);
		});
	}
	
	public virtual void InitWithVideoData(VideoData vidData, int position, CarouselBase carousel)
	{
		contentPanel.SetActive(true);
	
		videoData = vidData;
		
		videoDataId = vidData.data.id;
		
		this.carousel = carousel;
		this.position = position;
		
		coverTexture = videoData.coverTexture;
		
		GetColourForPosition();
		
		SetThumbTexture(videoData.coverTexture);
		// &#39; is the HTML entity for an apostrophe; it is replaced so the names read normally.
		SetTemplateLabel(videoData.data.templateName.Replace("&#39;", "'"));
		SetMusicLabel(videoData.data.audioName.Replace("&#39;", "'"));
		SetVideoURLOrPath(vidData.data.videoUrl);
		shareURL = videoData.data.shareUrl;
		shareMsg = videoData.data.name;
		

		loadingAnimation.GetComponent<SmallLoadingAnimationController>().StopLoadingAnimation();

		// Fetched videos only get a share button; delete and TV entry are for the user's own
		// videos.
		deleteButton.SetActive(false);
		shareButton.SetActive(true);
		
		appearOnTVButton.SetActive(false);
		
		menu.SetActive(true);
		
		activeLabels = myVideosLabelsPanel;
		activeLabels.SetActive(true);
		
		coverImage.SetActive(true);
		
		
		// The tint fades with no delay here, while own-video cards stagger by position.
		TransitionsManager.Instance.FadeOutObject(tintPanel, 0, string.Empty, true, 0.1f);
		
	}
	
	public virtual void InitWithMyVideoData(MyVideoData data, int position, CarouselBase carousel)
	{	
		myVideoData = data;
		
		this.carousel = carousel;
		this.position = position;
		
		coverTexture = myVideoData.coverTexture;
		
		GetColourForPosition();
		
		SetThumbTexture(myVideoData.coverTexture);
		// Own videos store template and audio ids, so the display names come from AssetLoader.
		SetTemplateLabel(AssetLoader.Instance.GetNameForTemplateID(myVideoData.data.templateId.ToString()));
		SetMusicLabel(AssetLoader.Instance.GetNameForAudioID(myVideoData.data.audioId.ToString()));
		SetVideoURLOrPath(myVideoData.videoPath);
		shareURL = myVideoData.data.shareUrl;
		shareMsg = "My awesome video";
		
		SetOnTVSprite();
		
		loadingAnimation.GetComponent<SmallLoadingAnimationController>().StopLoadingAnimation();

		contentPanel.SetActive(true);

		deleteButton.SetActive(true);
		shareButton.SetActive(true);
		
		appearOnTVButton.SetActive(true);
		
		activeLabels = myVideosLabelsPanel;
		activeLabels.SetActive(true);
		
		coverImage.SetActive(true);
		
		menu.SetActive(true);
		
		// The fade delay grows by 0.05 s per slot; position 4 starts at 0.2 s, so the cards reveal
		// left to right.
		TransitionsManager.Instance.FadeOutObject(tintPanel, position * 0.05f, string.Empty, true, 0.1f);
	}
	
	private void TVControllerFinished(){
		
		// Only own-video cards track TV entry, so the TV state and share link are refreshed from
		// myVideoData once the TV flow finishes.
		if(myVideoData != null){
			SetOnTVSprite();
			shareURL = myVideoData.data.shareUrl;
		}
		
	}
	
	public override void OnItemClick()
	{
		carousel.ScrollToItem(position);
	}

	public override void OnPointerClick(PointerEventData eventData)
	{		
		// A click that ends a drag is ignored, so a swipe does not start playback.
		if(!eventData.dragging){
			OnPlayClick();
		}
	}
	
	private void SetOnTVSprite(){
		
		// Needs myVideoData; it is only called on own-video paths.
		if(myVideoData.data.appearOnTv){
			onTVText.text = "ENTERED";
			onTVImage.sprite = onTVTrueSprite;
		} else {
			onTVText.text = "ENTER";
			onTVImage.sprite = onTVFalseSprite;
		}
		
		// Resizes the image to whichever sprite was chosen.
		onTVImage.SetNativeSize();
		
	}

	public void OnPlayClick()
	{		
		
		// A tap on an unselected card scrolls it into place; a tap on the selected card plays it.
		if(carousel.IsItemSelected(position)){
			PlayVideo();
		} else {
			OnItemClick();
		}
	}
	
	public void PlayVideo()
	{
		Debug.Log("videoPath: " + videoPath);
		// A card with no path, such as one still loading by id, cannot play.
		if(string.IsNullOrEmpty(videoPath)){
			return;
		}
		var data = new VideoPlaybackData(videoPath, coverTexture);
		NotificationCenter.DefaultCenter.PostNotification(this, "PlayFullScreenVideo", data);
		// A null videoData means the card came from own video data, which picks the MyVideos
		// category and that record's id.
		Analytics.LogEvent(videoData == null ? Analytics.Category.MyVideos : Analytics.Category.AllVideos, Analytics.Action.Play, videoData == null ? myVideoData.data.id : videoData.data.id);
	}

	public override void UpdateStyle(float scale, float alpha)
	{
	}

	private void SetThumbTexture(Texture2D texture)
	{
		if(texture == null){
			Debug.LogWarning("Texture2D is null!");
			return;
		}
		
		coverImage.GetComponent<RawImage>().texture = texture;
	}
	
	public void Share()
	{
		if(NetworkConnectivity.CheckStatus () == NetworkConnectivity.Status.NoConnection){
		    NativeDialogs.Instance.ShowMessageBox(GlobalStrings.DIALOGUE_INTERNET_ERROR, string.Empty, new string[] { "OK" }, false, delegate(string btn) {});
		    return;
		} else {
			string viewName = videoData == null ? myVideoData.data.id : videoData.data.id;

			// An empty id sends the user to TV submission instead; SubmitToTV does nothing unless
			// this is an own video not yet entered.
			if (string.IsNullOrEmpty (viewName)) {
				SubmitToTV ();
			} else {
				string message = "***PLACEHOLDER*** sharing video: " + shareMsg;
				var data = new ShareData (shareURL, message, viewName, false, videoData == null ? Analytics.Category.MyVideos : Analytics.Category.AllVideos);
				NotificationCenter.DefaultCenter.PostNotification (this, "ShowShareModal", data);
			}
		}
	}
	
	public void Delete ()
	{
		if (myVideoData != null) {
			NativeDialogs.Instance.ShowMessageBox ("Are you sure you want to delete this video?", string.Empty, new string[]{"No", "Yes"}, false, delegate (string button) {
				if (button.Equals ("Yes")) {
					// The observer is registered before deletion starts, so a completion posted
					// during either delete call is still received; the handler removes it again.
					NotificationCenter.DefaultCenter.AddObserver (this, "OnMyVideoDeletedComplete");
					// Only a video with a server id is deleted remotely; the local copy is removed
					// in every confirmed case.
					if (!string.IsNullOrEmpty (myVideoData.data.id)) {
						ContentDownload.Instance.DeleteVideo (myVideoData, null);
					}
					AssetLoader.Instance.DeleteMyVideo (myVideoData);
					Analytics.LogEvent (Analytics.Category.MyVideos, Analytics.Action.Delete, myVideoData.data.id);
				}
			});
		}
	}
	
	public void SubmitToTV ()
	{
		if (myVideoData != null && !myVideoData.data.appearOnTv) {
			if(NetworkConnectivity.CheckStatus () == NetworkConnectivity.Status.NoConnection){
				NativeDialogs.Instance.ShowMessageBox(GlobalStrings.DIALOGUE_INTERNET_ERROR, string.Empty, new string[] { "OK" }, false, delegate(string btn) {});
				return;
			}
			NotificationCenter.DefaultCenter.PostNotification(this, "ShowTVModal", myVideoData);
		}
	}
	
	private void OnMyVideoDeletedComplete()
	{
		// The cast needs this card to belong to a GalleryCarousel, which animates this card out by
		// its current position and renumbers the rest.
		NotificationCenter.DefaultCenter.RemoveObserver(this, "OnMyVideoDeletedComplete");
		((GalleryCarousel)carousel).DeleteItem(position);
		NotificationCenter.DefaultCenter.PostNotification(this, "UdpateMyVideosLabel");
		NotificationCenter.DefaultCenter.PostNotification(this, "UdpateNoVideosPanel");
	}
	
	private void SetVideoURLOrPath(string url){
		videoPath = url;
	}
	
	private void SetTemplateLabel(string name){
		Text label = myTemplateLabel.GetComponent<Text>();
		label.text = name;
	}
	
	private void SetMusicLabel(string name){
		Text label = myMusicLabel.GetComponent<Text>();
		label.text = name;
	}
}
