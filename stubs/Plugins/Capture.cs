// Stand-in for the Android screen-recorder component: times the recording over game time and on stop writes a minimal MP4 (ftyp + moov/mvhd with that duration) and persistentDataPath/RawAudioCapture.wav (8 kHz mono 16-bit silence of that duration).
using System.IO;
using UnityEngine;

public class Capture : MonoBehaviour {
	public bool isRecording;
	string path;
	bool paused;
	float recorded, segmentStart;

	public void StartCapturing(string mp4Path) {
		path = mp4Path;
		isRecording = true;
		paused = false;
		recorded = 0f;
		segmentStart = Time.time;
		Debug.Log("Capture: recording to " + mp4Path);
	}

	public void PauseCapturing() {
		if (!isRecording || paused) return;
		recorded += Time.time - segmentStart;
		paused = true;
	}

	public void ResumeCapturing() {
		if (!isRecording || !paused) return;
		segmentStart = Time.time;
		paused = false;
	}

	public void StopCapturing() {
		if (!isRecording) return;
		if (!paused) recorded += Time.time - segmentStart;
		isRecording = false;
		File.WriteAllBytes(path, Mp4(recorded));
		File.WriteAllBytes(Application.persistentDataPath + "/RawAudioCapture.wav", Wav(recorded));
		Debug.Log("Capture: wrote " + path + " (" + recorded.ToString("0.00") + " s)");
	}

	static byte[] Mp4(float seconds) {
		MemoryStream m = new MemoryStream();
		BinaryWriter w = new BinaryWriter(m);
		BE(w, 24); w.Write("ftypisom".ToCharArray()); BE(w, 0x200); w.Write("isommp41".ToCharArray());
		BE(w, 8 + 108); w.Write("moov".ToCharArray());
		BE(w, 108); w.Write("mvhd".ToCharArray());
		BE(w, 0); BE(w, 0); BE(w, 0);                       // version/flags, creation, modification
		BE(w, 1000); BE(w, (uint)Mathf.RoundToInt(seconds * 1000f));  // timescale (ms), duration
		BE(w, 0x00010000); w.Write(new byte[] { 1, 0 }); w.Write(new byte[10]);  // rate 1.0, volume 1.0, reserved
		uint[] matrix = { 0x00010000, 0, 0, 0, 0x00010000, 0, 0, 0, 0x40000000 };
		foreach (uint x in matrix) BE(w, x);
		w.Write(new byte[24]); BE(w, 1);                    // pre-defined, next track id
		w.Flush();
		return m.ToArray();
	}

	static byte[] Wav(float seconds) {
		int samples = Mathf.RoundToInt(seconds * 8000f), data = samples * 2;
		MemoryStream m = new MemoryStream();
		BinaryWriter w = new BinaryWriter(m);
		w.Write("RIFF".ToCharArray()); w.Write(36 + data); w.Write("WAVEfmt ".ToCharArray());
		w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
		w.Write("data".ToCharArray()); w.Write(data); w.Write(new byte[data]);
		w.Flush();
		return m.ToArray();
	}

	static void BE(BinaryWriter w, uint v) { w.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }); }
}
