/*
 * Android implementation of the share targets. Every method forwards to one native CalromexLib
 * object, which the constructor creates for the current activity and the instance keeps for its
 * lifetime. The User* queries report whether an app or capability is available, and the Share*
 * methods pass the message and URL to the native side.
 */
using UnityEngine;

namespace Calromex {
	public class ShareAndroid : ShareBase {

		private AndroidJavaObject javaObj;

		public ShareAndroid()
		{
			using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				Debug.Log("javaUnityPlayer");
				using (var activity = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					Debug.Log("currentActivity");
					// This object is reused for every later call, while the other helpers create a
					// new one per call.
					javaObj = new AndroidJavaObject("com.ixvotra.calromex.CalromexLib", activity);
				}
			}
		}

		public bool UserHasWhatsapp()
		{
			return javaObj.Call<bool>("userHasWhatsapp");
		}

		public bool UserCanSendEmail()
		{
			return javaObj.Call<bool>("userCanSendEmail");
		}

		public bool UserCanSendSMS()
		{
			return javaObj.Call<bool>("userCanSendSMS");
		}

		public bool UserHasTwitter()
		{
			return javaObj.Call<bool>("userHasTwitter");
		}

		public void ShareEmail(string message, string url, string subject)
		{
			javaObj.Call("shareEmail", message, url, subject);
		}

		public void ShareToFacebook(string url, string imageUrl)
		{
			javaObj.Call("shareToFacebook", url);
		}

		public void ShareToTwitter(string message, string url, string imageUrl)
		{
			javaObj.Call("shareToTwitter", message, url);
		}

		public void ShareToWhatsapp(string message, string url)
		{
			javaObj.Call("shareToWhatsapp", message, url);
		}

		public void ShareSMS(string message, string url)
		{
			javaObj.Call("shareSMS", message, url);
		}
	}
}
