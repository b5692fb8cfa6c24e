/*
 * The payload of "PlayFullScreenVideo": the video's path or URL and the cover shown while it loads.
 */
using UnityEngine;

public class VideoPlaybackData
{
	public string path;
	public Texture2D coverTexture;

	public VideoPlaybackData(string path, Texture2D cover) {
		this.path = path;
		coverTexture = cover;
	}
}
