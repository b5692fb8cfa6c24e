// Stand-in for the NativeShare plug-in: Share logs the share sheet it would open.
using UnityEngine;

public class NativeShare {
	public void Share(string body, string filePath, string url, string subject) {
		Debug.Log("NativeShare: body=\"" + body + "\" file=\"" + filePath + "\" url=\"" + url + "\" subject=\"" + subject + "\"");
	}
}
