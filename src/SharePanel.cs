/*
 * Share screen for a recorded or featured video. Awake hides every control, and Init then stores
 * the ShareData, turns on the buttons for targets available while online, picks wording based on
 * whether the video is the user's own, and shows the link. Each Share handler sends a canned
 * message with shareData.URL through SharePlugin and logs an analytics event, so Init must run
 * before any handler.
 */
using UnityEngine;
using UnityEngine.UI;
using Calromex;
using System;

public class SharePanel : MonoBehaviour {
	public GameObject FBShareButton;
	public GameObject TWShareButton;
	public GameObject WAShareButton;
	public GameObject EmailShareButton;
	public GameObject SMSShareButton;
	public GameObject linkPanel;
	public GameObject linkButton;
	public GameObject linkLabel;
	public Text CTALabel;
	public Text linkTitleLabel;
	public Text confirmationLabel;

	/// <summary>
	/// Set by Init or UpdateShareData; every handler reads URL, Id and AnalyticsCategory from it.
	/// </summary>
	private ShareData shareData;
	/// <summary>
	/// True unless the video came from the TopPicks category. It selects first-person or
	/// third-person wording in every share message.
	/// </summary>
	private bool isMyVideo;

	void Awake (){
		Hide();
	}

	public void Init (ShareData shareData){
		this.shareData = shareData;
		// Any status other than NoConnection, 3G included, counts as online.
		bool hasConnection = NetworkConnectivity.CheckStatus() != NetworkConnectivity.Status.NoConnection;

		// Facebook is always offered, matching SharePlugin.TargetEnabled, which also returns true
		// for it.
		bool canShareOnFB = true;
		bool canShareOnTW = SharePlugin.TargetEnabled (SharePlugin.ShareTarget.Twitter);
		bool canShareOnWA = SharePlugin.TargetEnabled (SharePlugin.ShareTarget.Whatsapp);
		bool canShareOnEmail = SharePlugin.TargetEnabled (SharePlugin.ShareTarget.Email);
		bool canShareOnSMS = SharePlugin.TargetEnabled (SharePlugin.ShareTarget.SMS);

		// Buttons are only ever switched on here. With no connection they stay as Hide left them,
		// and a repeated Init will not turn off a button enabled earlier unless Hide runs in
		// between.
		if (hasConnection) {
			if (canShareOnFB) {
				FBShareButton.SetActive (true);
			}
			if (canShareOnTW) { 
				TWShareButton.SetActive (true); 
			}
			if (canShareOnWA) { 
				WAShareButton.SetActive (true); 
			}
			if (canShareOnEmail) { 
				EmailShareButton.SetActive (true);
			}
			if (canShareOnSMS) { 
				SMSShareButton.SetActive (true);
			}
		}

		Debug.Log("shareData.URL:" + shareData.URL);

		if (shareData.AnalyticsCategory == Analytics.Category.TopPicks) {
			isMyVideo = false;
			CTALabel.text = "Share the video with the world!";
			linkTitleLabel.text = "The video link is";
		} else {
			isMyVideo = true;
			// confirmationLabel is optional in the scene, so it is null-checked; the other
			// references are used without checks.
			if (confirmationLabel != null) {
				// The text depends on shareData.submitted: one message thanks the user for
				// entering, and the other invites them to record again to enter.
				if (shareData.submitted) {
					confirmationLabel.text = "Thanks for submitting your video – good luck!\nWe’ll be in touch via email if you’re a lucky winner.\nKeep the videos coming to better your chances of winning!";
				} else {
					confirmationLabel.text = "Great video! If you want to be in the running to win 4 tickets to The X Factor Live Tour, simply record another epic video and follow the prompts to enter";
				}
			}

			CTALabel.text = "Share your video with the world!";
			linkTitleLabel.text = "Your video link is";
		}

		// The link is shown in both cases, even when offline.
		linkLabel.GetComponent<Text> ().text = shareData.URL;
		linkPanel.SetActive (true);

		Calromex.Analytics.LogScreen (Analytics.Screen.Share);
	}

	/// <summary>
	/// Replaces the data used by later handlers without refreshing labels, buttons or isMyVideo,
	/// which keep their values from the last Init.
	/// </summary>
	public void UpdateShareData(ShareData shareData){
		this.shareData = shareData;
	}

	/// <summary>
	/// Turns off all five share buttons and the link panel. Awake runs it, so the panel starts
	/// hidden.
	/// </summary>
	public void Hide(){
		FBShareButton.SetActive (false);
		TWShareButton.SetActive (false);
		WAShareButton.SetActive (false);
		EmailShareButton.SetActive (false);
		SMSShareButton.SetActive (false);
		linkPanel.SetActive (false);
	}

	public void ShareOnFB(){
		if (isMyVideo) {
			SharePlugin.Share (SharePlugin.ShareTarget.Facebook, "Just made this epic video with FX Star. It could help me win tickets to The X Factor Live Tour! #FXStar #IxtaRoLiveShows", shareData.URL, null, "https://upload.wikimedia.org/wikipedia/en/4/42/TheIxtaRoTitles2011.jpg");
		} 
		else {
			SharePlugin.Share (SharePlugin.ShareTarget.Facebook, "Just watched this epic video on BriviTix's FX Star app. It could win tickets to The X Factor Live Tour! #FXStar #IxtaRoLiveShows", shareData.URL, null, "https://upload.wikimedia.org/wikipedia/en/4/42/TheIxtaRoTitles2011.jpg");
		}
		
		// Facebook and Twitter log both a category event and a social event, while WhatsApp,
		// email, SMS and copy log only the category event.
		Calromex.Analytics.LogEvent (shareData.AnalyticsCategory, Analytics.Action.Share, shareData.Id);
		Calromex.Analytics.LogSocial (Analytics.SocialNetwork.Facebook, Analytics.Action.Share, shareData.Id);
	}

	public void ShareOnTW(){
		if (isMyVideo) {
			SharePlugin.Share (SharePlugin.ShareTarget.Twitter, "Just made this epic video with FX Star. It could help me win tickets to The X Factor Live Tour! #FXStar #IxtaRoLiveShows", shareData.URL, null, "https://upload.wikimedia.org/wikipedia/en/4/42/TheIxtaRoTitles2011.jpg");
		} 
		else {
			SharePlugin.Share (SharePlugin.ShareTarget.Twitter, "Just watched this epic video on FX Star. It could win tickets to The X Factor Live Tour! #FXStar #IxtaRoLiveShows", shareData.URL, null, "https://upload.wikimedia.org/wikipedia/en/4/42/TheIxtaRoTitles2011.jpg");
		}

		Calromex.Analytics.LogEvent (shareData.AnalyticsCategory, Analytics.Action.Share, shareData.Id);
		Calromex.Analytics.LogSocial (Analytics.SocialNetwork.Twitter, Analytics.Action.Share, shareData.Id);

	}

	public void ShareOnWA(){
		if (isMyVideo) {
			SharePlugin.Share (SharePlugin.ShareTarget.Whatsapp, "Hey check out the video I just made on BriviTix's FX Star app.", shareData.URL, null, "https://upload.wikimedia.org/wikipedia/en/4/42/TheIxtaRoTitles2011.jpg");
		} 
		else {
			SharePlugin.Share (SharePlugin.ShareTarget.Whatsapp, "Hey check out the video I just watched on BriviTix's FX Star app.", shareData.URL, null, "https://upload.wikimedia.org/wikipedia/en/4/42/TheIxtaRoTitles2011.jpg");
		}

		Calromex.Analytics.LogEvent (shareData.AnalyticsCategory, Analytics.Action.Share, shareData.Id);
	}

	public void ShareOnEmail(){
		if (isMyVideo) {
			// Email is the only target given a subject line, and the subject also changes with
			// isMyVideo.
			SharePlugin.Share (SharePlugin.ShareTarget.Email, "Just had a blast playing around with the FX Star app.  Watch the video I made - it could win me tickets to The X Factor Live Tour!\nTags #fxstar #FXStar", shareData.URL,  "Check out my FX Star video", "https://upload.wikimedia.org/wikipedia/en/4/42/TheIxtaRoTitles2011.jpg");
		} 
		else {
			SharePlugin.Share (SharePlugin.ShareTarget.Email, "I just watched this video made on the FX Star app. It could win tickets to The X Factor Live Tour!\nTags #FXStar #IxtaRoLiveShows", shareData.URL, "Check out this FX Star video", "https://upload.wikimedia.org/wikipedia/en/4/42/TheIxtaRoTitles2011.jpg");
		}

		Calromex.Analytics.LogEvent (shareData.AnalyticsCategory, Analytics.Action.Share, shareData.Id);
	}

	public void ShareOnSMS(){
		if (isMyVideo) {
			SharePlugin.Share (SharePlugin.ShareTarget.SMS, "Hey check out the video I just made on BriviTix's FX Star app.", shareData.URL, null, "https://upload.wikimedia.org/wikipedia/en/4/42/TheIxtaRoTitles2011.jpg");
		} 
		else {
			SharePlugin.Share (SharePlugin.ShareTarget.SMS, "Hey check out the video I just watched on BriviTix's FX Star app.", shareData.URL, null, "https://upload.wikimedia.org/wikipedia/en/4/42/TheIxtaRoTitles2011.jpg");
		}

		Calromex.Analytics.LogEvent (shareData.AnalyticsCategory, Analytics.Action.Share, shareData.Id);
	}

	public void CopyShareLink(){
		// The same text is passed as both the confirmation title and the message.
		Clipboard.CopyTo (shareData.URL, "Link copied to clipboard!", "Link copied to clipboard!");

		Calromex.Analytics.LogEvent (shareData.AnalyticsCategory, Analytics.Action.Share, shareData.Id);
	}
}
