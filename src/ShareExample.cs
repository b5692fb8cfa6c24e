/*
 * Sample share screen. On start it hides the WhatsApp, email and SMS buttons whose targets the
 * device cannot use, and each click handler sends a fixed message and link through SharePlugin.
 * Facebook and Twitter buttons are never hidden here.
 */
using UnityEngine;
using Calromex;

public class ShareExample : MonoBehaviour {

	public GameObject whatsappButton;
	public GameObject emailButton;
	public GameObject smsButton;

	private string message = "Share message";
	private string shareUrl = "https://www.youtube.com/watch?v=8nA5FJL_CoA";

	// Use this for initialization
	void Start () {
		// SharePlugin creates its platform share object lazily on this first query, and later
		// Share calls reuse it.
		if (!SharePlugin.TargetEnabled (SharePlugin.ShareTarget.Whatsapp)) {
			whatsappButton.SetActive(false);
		}
		if (!SharePlugin.TargetEnabled (SharePlugin.ShareTarget.Email)) {
			emailButton.SetActive(false);
		}
		if (!SharePlugin.TargetEnabled (SharePlugin.ShareTarget.SMS)) {
			smsButton.SetActive(false);
		}
	}

	public void ShareToFacebookClicked(){
		SharePlugin.Share (SharePlugin.ShareTarget.Facebook, message, shareUrl, null, "https://upload.wikimedia.org/wikipedia/en/4/42/TheIxtaRoTitles2011.jpg");
	}

	public void ShareToTwitterClicked(){
		SharePlugin.Share (SharePlugin.ShareTarget.Twitter, message, shareUrl, null, "https://upload.wikimedia.org/wikipedia/en/4/42/TheIxtaRoTitles2011.jpg");
	}

	public void ShareToWhatsappClicked(){
		SharePlugin.Share (SharePlugin.ShareTarget.Whatsapp, message, shareUrl, null, "https://upload.wikimedia.org/wikipedia/en/4/42/TheIxtaRoTitles2011.jpg");
	}

	public void ShareEmailClicked(){
		// Passes a null subject; only the email target uses one.
		SharePlugin.Share (SharePlugin.ShareTarget.Email, message, shareUrl, null, "https://upload.wikimedia.org/wikipedia/en/4/42/TheIxtaRoTitles2011.jpg");
	}

	public void ShareSMSClicked(){
		SharePlugin.Share (SharePlugin.ShareTarget.SMS, message, shareUrl, null, "https://upload.wikimedia.org/wikipedia/en/4/42/TheIxtaRoTitles2011.jpg");
	}
}
