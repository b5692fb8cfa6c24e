/*
 * Reads a version string from the same native Android library used for thumbnails. The library
 * object is built with the current activity and disposed right after the call returns.
 */
using UnityEngine;
using UnityEngine.Networking;
public class StoreVersion  {
	
	public  StoreVersion()
	{
	}

	public static string GetStoreVersion()
	{
		using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject ca = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				AndroidJavaObject CalromexLib = new AndroidJavaObject("com.ixvotra.calromex.CalromexLib", new object[]{ca});
				string version = CalromexLib.Call<string>("getStoreVersion");
				CalromexLib.Dispose();
				return version;
			}
		}
	}
}
