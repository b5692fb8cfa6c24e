/*
 * What a platform's share implementation offers: the Share* methods hand a message and link to a
 * target app, the User* queries say whether that target is available.
 */
namespace Calromex {
	public interface ShareBase {
		void ShareEmail(string message, string url, string subject);
		void ShareToFacebook(string url, string imageUrl);
		void ShareSMS(string message, string url);
		void ShareToTwitter(string message, string url, string imageUrl);
		void ShareToWhatsapp(string message, string url);
		bool UserCanSendEmail();
		bool UserCanSendSMS();
		bool UserHasWhatsapp();
		bool UserHasTwitter();
	}
}
