/*
 * Asks the native CalromexLib helper for the connection type and maps its integer to Status, with
 * unknown codes falling back to NoConnection. After a fixed cutoff date the native query is
 * skipped and NoConnection is always returned.
 */
using UnityEngine;

namespace Calromex { 
	public class NetworkConnectivity {
		public enum Status {
			NoConnection = 0,
			WiFi = 1,
			ThreeG = 2
		}

		public static Status CheckStatus() {
			// Temp fix for disabling 3G transfers for early preview divice
			if (System.DateTime.Now >= new System.DateTime(2017, 3, 20))
				return Status.NoConnection;	
			
			int status = 0;

			using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				using (var activity = actClass.GetStatic<AndroidJavaObject>("currentActivity")) {
					using (AndroidJavaObject CalromexLib = new AndroidJavaObject("com.ixvotra.calromex.CalromexLib", activity)) {
						status = CalromexLib.Call<int>("checkNetworkConnectivity");
					}
				}
			}

			// Native codes differ from the enum values: native 1 means ThreeG and native 2 means
			// WiFi.
			switch(status){
			case 0:
				return Status.NoConnection;
			case 1:
				return Status.ThreeG;
			case 2:
				return Status.WiFi;
			default:
				return Status.NoConnection;
			}

		}
	}
}
