/*
 * Wraps two native CalromexLib calls that prepare a recording for sharing. One encodes a raw PCM
 * audio file to AAC, and the other muxes that AAC track into an MP4 written as a new output file.
 * Callers run them in that order, encoding first so the mux has an AAC file to read. Each call
 * builds a fresh helper bound to the current Unity activity.
 */
using UnityEngine;

namespace Calromex { 
	/// <summary>
	/// Audio muxer.
	/// Responsible for muxing audio and video files.
	/// Needs both audio and video file to be most the same duration or else the video wont be encoded at all.
	/// </summary>
	public class AudioMuxer{
		/// <summary>
		/// Encodes the pcm to aac format.
		/// </summary>
		/// <param name="pcmFile">Pcm file.</param>
		/// <param name="aacFile">Aac file.</param>
		public static void EncodePcmToAac(string pcmFile, string aacFile, int bitRate, int sampleRate, int channels){
			using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (var activity = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					using (AndroidJavaObject CalromexLib = new AndroidJavaObject("com.ixvotra.calromex.CalromexLib", activity))
					{
						// Paths and the three audio settings are forwarded unchanged; the example
						// passes 96000, 24000 and 2 channels.
						CalromexLib.Call("encodePcmToAac", pcmFile, aacFile, bitRate, sampleRate, channels);
					}
				}
			}
		}

		/// <summary>
		/// Muxs audio into mp4.
		/// Create an output file for muxed video with audio.
		/// </summary>
		/// <param name="sourceVideoPath">Source video path.</param>
		/// <param name="sourceAudioPath">Source audio path.</param>
		/// <param name="destinationVideoPath">Destination video path.</param>
		public static void MuxAudioIntoMp4(string sourceVideoPath, string sourceAudioPath, string destinationVideoPath){
			using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (var activity = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					using (AndroidJavaObject CalromexLib = new AndroidJavaObject("com.ixvotra.calromex.CalromexLib", activity))
					{
						CalromexLib.Call("muxAudioIntoMp4", sourceVideoPath, sourceAudioPath, destinationVideoPath);
					}
				}
			}
		}
	}
}
