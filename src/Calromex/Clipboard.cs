/*
 * Copies text to the Android clipboard. It asks a native CalromexLib helper, bound to the current
 * Unity activity, to do the copy and passes it the content and the confirmation message.
 */
using UnityEngine;

namespace Calromex {
	public class Clipboard{
		public static void CopyTo(string content, string confirmationTitle, string confirmationMessage) {
			using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (var activity = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					using (AndroidJavaObject CalromexLib = new AndroidJavaObject("com.ixvotra.calromex.CalromexLib", activity))
					{
						CalromexLib.Call("copyToClipboard", content, confirmationMessage);
					}
				}
			}
		}
	}
}
