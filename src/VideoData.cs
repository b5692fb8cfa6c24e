/*
 * A video from the server's Top Picks: its metadata and the cover downloaded for it. Dispose
 * frees the cover when the Gallery is left.
 */
using UnityEngine;

public class VideoData
{
	public class VideoJSON : MyVideoData.MyVideoJSON
	{
		public string videoUrl;
		public string audioName;
		public string templateName;
	}

	public VideoJSON data;
	public Texture2D coverTexture;
	public int position;

	public VideoData(Texture2D thumb, VideoJSON data) {
		coverTexture = thumb;
		this.data = data;
	}

	public void Dispose() {
		Object.Destroy(coverTexture);
		coverTexture = null;
	}
}
