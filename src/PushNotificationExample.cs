/*
 * Initializes push at startup and sends a test notification when the button handler fires.
 */
using UnityEngine;

public class PushNotificationExample : MonoBehaviour {
	// Use this for initialization
	void Start () {
		Calromex.PushNotification.Initialize ();
	}

	public void OnNotificationButtonTouched(){
		Calromex.PushNotification.Send ("Calromex test notification");
	}
}
