/*
 * Builds a native Android library object from the current Unity activity and asks it to make a
 * thumbnail of a video at a given second and size. The resulting path is delivered later to the
 * named method on the named GameObject.
 */
using UnityEngine;

namespace Calromex
{
	public class Thumbnail
	{
		public Thumbnail ()
		{
		}


		public static void Generate(string videoPath, int seconds, int width, int height, string receivingGameObject, string onCompleteHandler)
		{
			Debug.Log ("Video path: " + videoPath);
			using (AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject ca = unityClass.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					using (AndroidJavaObject CalromexLib = new AndroidJavaObject("com.ixvotra.calromex.CalromexLib", new object[]{ca}))
					{
						CalromexLib.Call("generateThumbnail", new object[]{videoPath,seconds,width,height, receivingGameObject, onCompleteHandler});
					}
				}
			}
		}
	}
}
