/*
 * Demonstrates the audio pipeline end to end. It downloads a test audio file and then a test video
 * into persistent storage, and once both are saved it encodes the audio to AAC and muxes it into a
 * new MP4. The two downloads are chained coroutines, so muxing starts only after both files exist.
 */
using Calromex;
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class AudioMuxerExample : MonoBehaviour
{
	private string sourceVideoPath;
	private string sourceAudioPath;

	void Start()
	{
		StartCoroutine(DownloadAudioFile(Environment.GetEnvironmentVariable("AUDIOMUXER_SAMPLE_AUDIO_URL") ?? "http://www.files.example/files/TestAudio.wav"));
	}

	private IEnumerator DownloadAudioFile(string url)
	{
		WWW www = new WWW(url);
		// Polls once per frame until the request finishes, logging progress between 0 and 1.
		while (!www.isDone)
		{
			Debug.Log("Downloading audio file: " + www.progress);
			yield return null;
		}

		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.Log("Download failed: " + www.error);
			www.Dispose();
			yield break;
		}

		// Substring keeps the leading slash, so a URL ending in /TestAudio.wav is saved to
		// persistentDataPath + "/TestAudio.wav".
		string path = Application.persistentDataPath + url.Substring(url.LastIndexOf("/"));
		Debug.Log(path);
		File.WriteAllBytes(path, www.bytes);
		www.Dispose();

		sourceAudioPath = path;
		StartCoroutine(DownloadVideoFile(Environment.GetEnvironmentVariable("AUDIOMUXER_SAMPLE_VIDEO_URL") ?? "http://www.files.example/files/TestVideo.mp4")); 
	}

	private IEnumerator DownloadVideoFile(string url)
	{
		WWW www = new WWW(url);
		while (!www.isDone)
		{
			Debug.Log("Downloading video file: " + www.progress);
			yield return null;
		}

		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.Log("Download failed: " + www.error);
			www.Dispose();
			yield break;
		}

		string path = Application.persistentDataPath + url.Substring(url.LastIndexOf("/"));
		Debug.Log(path);
		File.WriteAllBytes(path, www.bytes);
		www.Dispose();

		sourceVideoPath = path;

		string destinationVideo = Application.persistentDataPath + "/dstVideo.mp4";
		Debug.Log("outmp4: " + destinationVideo);

		string aacFile = Application.persistentDataPath + "/encAac.aac";

		Debug.Log("EncodePcmToAac");
		AudioMuxer.EncodePcmToAac (sourceAudioPath, aacFile, 96000, 24000, 2);
				
		Debug.Log("MuxAudioIntoMp4");
		AudioMuxer.MuxAudioIntoMp4(sourceVideoPath, aacFile, destinationVideo);
	}
}
