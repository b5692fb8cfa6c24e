/*
 * Stops the screen from sleeping on Awake; GetAppStoreVersion always returns an empty string.
 */
using UnityEngine;

public class AppSettings : MonoBehaviour 
{
	#region MonoBehaviour Functions

	void Awake()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	#endregion

	#region Public Static Functions

	public static string GetAppStoreVersion ()
	{
		return string.Empty;
	}

	#endregion
}
