/*
 * Sets up OneSignal push with a handler that logs incoming messages, and can send a test
 * notification back to this same device.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calromex {
	public class PushNotification {
		public static void Initialize() {
			OneSignal.Init ("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER", HandleNotification);
		}

		private static void HandleNotification (string message, Dictionary<string,object> additionalData, bool isActive)
		{
			Debug.Log ("Calromex:PushNotification:HandleNotification:message" + message);

			if (additionalData != null) {
				if (additionalData.ContainsKey("discount")) {
				} 
				else if (additionalData.ContainsKey("actionSelected")) {
				}
			}

		}
		
		public static void Send (string message){
			// The lambda runs once OneSignal reports IDs. A null push token means the device is
			// not registered, and then nothing is posted.
			OneSignal.GetIdsAvailable((userId, pushToken) => {
				if (pushToken != null) {
					var notification = new Dictionary<string, object>();                                 
					// "contents" maps a language code to the body text; only English is supplied.
					notification["contents"] = new Dictionary<string, string>() { {"en", message} }; //The message body
					// Targets only the current user's ID, so the notification comes back to the
					// sending device.
					notification["include_player_ids"] = new List<string>() {userId}; //User ID to receive it

					Debug.Log("Posting test notification now.");

					OneSignal.PostNotification(notification,
						(Dictionary<string, object> responseSuccess) => {
							// Response dictionaries are serialized to JSON text only for logging.
							Debug.Log("Push notification posted successful!\n" + OneSignalPush.MiniJSON.Json.Serialize(responseSuccess));
						},
						(Dictionary<string, object> responseFailure) => {
							Debug.Log("Push notification failed to post:\n" + OneSignalPush.MiniJSON.Json.Serialize(responseFailure));
						}
					);
				} else {
					Debug.Log("ERROR: Device is not registered.");
				}
			});
		}
	}
}
