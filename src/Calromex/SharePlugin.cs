using UnityEngine;

namespace Calromex {
	public class SharePlugin {

		private static ShareBase share;

		public enum ShareTarget : int
		{
			Facebook=0,
			Twitter=1,
			Whatsapp=2,
			SMS=3,
			Email=4
		};

		public static void Share(ShareTarget target, string message, string url, string subject = null, string imageUrl = "https://upload.wikimedia.org/wikipedia/en/4/42/TheIxtaRoTitles2011.jpg" /*this default to make iOS happy!*/){
			#if UNITY_ANDROID
			if (share == null) {
				share = new ShareAndroid ();
			}
			#elif UNITY_IPHONE
			if(share == null) {
				share = new ShareiOS ();
			}
			#endif

			switch(target){
			case ShareTarget.Email:
				share.ShareEmail(message, url, subject);
				break;
			case ShareTarget.Facebook:
				share.ShareToFacebook(url, imageUrl);
				break;
			case ShareTarget.SMS:
				share.ShareSMS(message, url);
				break;
			case ShareTarget.Twitter:
				share.ShareToTwitter(message, url, imageUrl);
				break;
			case ShareTarget.Whatsapp:
				share.ShareToWhatsapp(message, url);
				break;
			}
		}

		public static bool TargetEnabled(ShareTarget target){
			#if UNITY_ANDROID
			if (share == null) {
				share = new ShareAndroid ();
			}
			#elif UNITY_IPHONE
			if(share == null) {
				share = new ShareiOS ();
			}
			#endif

			switch(target){
			case ShareTarget.Email:
				return share.UserCanSendEmail();
			case ShareTarget.SMS:
				return share.UserCanSendSMS();
			case ShareTarget.Whatsapp:
				return share.UserHasWhatsapp();
			case ShareTarget.Twitter:
				return share.UserHasTwitter();
			case ShareTarget.Facebook:
				return true;
			}

			return true;
		}
	}
}
