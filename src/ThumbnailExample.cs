/*
 * Demonstrates the thumbnail pipeline. It downloads a video from THUMBNAIL_SAMPLE_URL, or a
 * default URL, and saves it under persistentDataPath. It then requests a 512x512 frame at 3
 * seconds, and loads the returned image into a sprite on outputTexture.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Collections;
using Calromex;


public class ThumbnailExample : MonoBehaviour 
{
	public Image outputTexture;

	void Start () 
	{
	}

	public void DownloadVideoAndGenerateThumbnail()
	{
		string url = System.Environment.GetEnvironmentVariable("THUMBNAIL_SAMPLE_URL") ?? "http://videos.example/files/sample_video.mp4";
		StartCoroutine(DownloadVideo(url));
	}



	IEnumerator DownloadVideo(string url)
	{		
		WWW www = new WWW(url);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.Log ("An error occurred: " + www.error);
			www.Dispose();
			yield break;
		}
		string fullPath = Application.persistentDataPath + "/sample_video.mp4";

		System.IO.File.WriteAllBytes(fullPath, www.bytes);
		www.Dispose();

		Debug.Log ("Path: " + fullPath);

		// The result goes to the GameObject named "Examples", so this component must sit on an
		// object with that name for the handler to run.
		Calromex.Thumbnail.Generate(fullPath, 3, 512, 512, "Examples", "OnThumbnailGenerationComplete");
	}
		
	public void OnThumbnailGenerationComplete(string thumbnailPath)
	{
		// A null or empty path means generation failed.
		if (thumbnailPath == null || thumbnailPath.Length == 0) 
		{
			Debug.Log ("An error occurred.");
		}
		else
		{
	
			StartCoroutine(LoadTexture(thumbnailPath));

		}	
	}


	IEnumerator LoadTexture (string path) 
	{
		// The 2x2 size is only a starting size; LoadImageIntoTexture resizes the texture to the
		// image's dimensions.
		Texture2D tex = new Texture2D(2, 2);

		WWW www = new WWW(path);
		yield return www;
		www.LoadImageIntoTexture (tex);
		www.Dispose ();

		Debug.Log ("Tex " + tex.width + ", " + tex.height);

		outputTexture.overrideSprite = Sprite.Create (tex, new Rect (0, 0, tex.width, tex.height), Vector2.zero);
       
	}

}
