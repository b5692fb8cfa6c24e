// Stand-in for the OneSignal push SDK: Init registers the device, ids are derived from the device id, PostNotification logs and answers with the new notification's id; MiniJSON hands on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

public class OneSignal {
	static Action<string, Dictionary<string, object>, bool> handler;
	static string appId;

	public static void Init(string appId, string googleProjectNumber, Action<string, Dictionary<string, object>, bool> notificationHandler) {
		OneSignal.appId = appId;
		handler = notificationHandler;
		Debug.Log("OneSignal: init app " + appId + ", project " + googleProjectNumber);
	}

	static string Derive(string text) {
		byte[] h = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text));
		return new Guid(h).ToString();
	}

	// The push token exists only once Init has registered the device.
	public static void GetIdsAvailable(Action<string, string> idsAvailable) {
		string userId = Derive(SystemInfo.deviceUniqueIdentifier);
		idsAvailable(userId, appId == null ? null : Derive("push:" + appId + ":" + userId).Replace("-", ""));
	}

	public static void PostNotification(Dictionary<string, object> notification, Action<Dictionary<string, object>> onSuccess, Action<Dictionary<string, object>> onFailure) {
		string json = JsonConvert.SerializeObject(notification);
		Debug.Log("OneSignal: post " + json);
		onSuccess(new Dictionary<string, object> { { "id", Guid.NewGuid().ToString() }, { "recipients", notification.ContainsKey("include_player_ids") ? ((System.Collections.ICollection)notification["include_player_ids"]).Count : 0 } });
	}
}

namespace OneSignalPush.MiniJSON {
	public static class Json {
		public static string Serialize(object obj) { return JsonConvert.SerializeObject(obj); }
	}
}
