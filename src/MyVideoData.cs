/*
 * A video the user recorded, kept in its own folder under MyVideoAssets: the video, its JPEG
 * thumbnail and RawJson.json holding MyVideoJSON (written by UploadStateController, read back by
 * AssetLoader). The paths are kept as file:// URLs for the video player; file callers strip the
 * prefix.
 */
using Newtonsoft.Json;
using UnityEngine;

public class MyVideoData
{
	public class MyVideoJSON
	{
		public string id;
		public string name;
		public int numberOfUsers;
		public bool appearOnTv;
		public string userContact;
		public string audioId;
		public string templateId;
		public string cityID;
		public string shareUrl;
	}

	public string videoPath;
	public string thumbnailPath;
	public Texture2D coverTexture;
	public MyVideoJSON data;

	public MyVideoData(string videoPath, string thumbnailPath, string jsonText, Texture2D texture)
		: this(videoPath, thumbnailPath, JsonConvert.DeserializeObject<MyVideoJSON>(jsonText), texture) {
	}

	public MyVideoData(string videoPath, string thumbnailPath, MyVideoJSON json, Texture2D texture) {
		this.videoPath = "file://" + videoPath;
		this.thumbnailPath = "file://" + thumbnailPath;
		data = json;
		coverTexture = texture;
	}
}
