// Stand-in for the native camera-permission plug-in: reports and asks the permission the host set, answering a request on the next frame with "OnCameraAllowed"/"OnCameraDenied".
using UnityEngine;

public class AllowCameraPlugin : MonoBehaviour {
	// Host settings: 0 denied, 1 allowed, anything else not asked yet; and the user's answer when asked.
	public static int PermissionType = 2;
	public static bool AllowWhenAsked = true;

	static AllowCameraPlugin instance;
	public static AllowCameraPlugin Instance {
		get {
			if (!instance) instance = new GameObject("AllowCameraPlugin").AddComponent<AllowCameraPlugin>();
			return instance;
		}
	}

	float askedAt = -1f;

	public int GetCameraPermissionsType() { return PermissionType; }
	public bool HasCameraPermissions() { return PermissionType == 1; }
	public void AskCameraPermissions() { askedAt = Time.time; }
	public void OpenSettings() { Debug.Log("AllowCameraPlugin: opening the app's settings page"); }

	void Update() {
		if (askedAt < 0f || askedAt >= Time.time) return;
		askedAt = -1f;
		PermissionType = AllowWhenAsked ? 1 : 0;
		NotificationCenter.DefaultCenter.PostNotification(this, AllowWhenAsked ? "OnCameraAllowed" : "OnCameraDenied");
	}
}
