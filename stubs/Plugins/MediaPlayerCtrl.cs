// Stand-in for the MediaPlayerCtrl video-texture plug-in: loads a video file and plays it over game time for the duration in its MP4 header.
// MP4 rule: the duration is the first top-level "moov" box's "mvhd" duration / timescale (version 0: 32-bit fields, version 1: 64-bit);
// a file without them (blank or not an MP4) lasts 0 s. A missing file or a failed download fires OnVideoError. Paths: "file://<absolute>",
// "local://<X>" = streamingAssetsPath/X, "http(s)://…" downloaded (streamed), an absolute path as is, anything else relative to streamingAssetsPath.
using System;
using System.IO;
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour {
	public enum MEDIAPLAYER_STATE { NOT_READY, READY, END, PLAYING, PAUSED, STOPPED, ERROR }
	public enum MEDIAPLAYER_ERROR { MEDIA_ERROR_IO = -1004, MEDIA_ERROR_UNKNOWN = 1 }

	public string m_strFileName;
	public Action OnReady, OnVideoFirstFrameReady, OnEnd;
	public Action<MEDIAPLAYER_ERROR, MEDIAPLAYER_ERROR> OnVideoError;

	MEDIAPLAYER_STATE state = MEDIAPLAYER_STATE.NOT_READY;
	string loadedPath;
	float duration, position, volume = 1f;
	bool pendingReady, pendingError, firstFrameSent;
	Texture2D coverTexture;
	WWW download;

	static string ResolvePath(string name) {
		if (name.StartsWith("http://") || name.StartsWith("https://")) return name;
		if (name.StartsWith("file://")) return name.Substring(7);
		if (name.StartsWith("local://")) return Path.Combine(Application.streamingAssetsPath, name.Substring(8));
		return Path.IsPathRooted(name) ? name : Path.Combine(Application.streamingAssetsPath, name);
	}

	public void Load(string name) {
		m_strFileName = name;
		loadedPath = ResolvePath(name);
		position = 0f;
		firstFrameSent = false;
		download = null;
		if (loadedPath.StartsWith("http")) {
			download = new WWW(loadedPath);
			state = MEDIAPLAYER_STATE.NOT_READY;
		} else if (File.Exists(loadedPath)) {
			duration = ReadDuration(File.ReadAllBytes(loadedPath));
			state = MEDIAPLAYER_STATE.NOT_READY;
			pendingReady = true;
		} else {
			Debug.LogError("MediaPlayerCtrl: no video at " + loadedPath);
			state = MEDIAPLAYER_STATE.ERROR;
			pendingError = true;
		}
	}

	public void Play() {
		if (loadedPath == null && !string.IsNullOrEmpty(m_strFileName)) Load(m_strFileName);
		if (state == MEDIAPLAYER_STATE.ERROR || loadedPath == null) return;
		if (state == MEDIAPLAYER_STATE.END) position = 0f;
		state = MEDIAPLAYER_STATE.PLAYING;
	}

	public void Pause() { if (state == MEDIAPLAYER_STATE.PLAYING) state = MEDIAPLAYER_STATE.PAUSED; }

	public void Stop() {
		if (loadedPath == null || state == MEDIAPLAYER_STATE.ERROR) return;
		state = MEDIAPLAYER_STATE.STOPPED;
		position = 0f;
	}

	public void UnLoad() {
		loadedPath = null;
		download = null;
		pendingReady = pendingError = false;
		position = duration = 0f;
		state = MEDIAPLAYER_STATE.NOT_READY;
	}

	public void SetVolume(float v) { volume = v; }
	public float GetVolume() { return volume; }
	public MEDIAPLAYER_STATE GetCurrentState() { return state; }
	public void SetCoverTexture(Texture2D tex) { coverTexture = tex; }

	public bool CheckIfVideoAlreadyLoaded(string name) {
		return loadedPath != null && state != MEDIAPLAYER_STATE.ERROR && loadedPath == ResolvePath(name);
	}

	// Loads the file, or rewinds it when it is already loaded; OnReady follows either way.
	public void StartVideoPlayback(string name) {
		if (!CheckIfVideoAlreadyLoaded(name)) { Load(name); return; }
		position = 0f;
		firstFrameSent = false;
		state = MEDIAPLAYER_STATE.READY;
		pendingReady = true;
	}

	void Update() {
		if (download != null) {
			if (!download.isDone) return;
			if (download.error == null) {
				duration = ReadDuration(download.bytes);
				pendingReady = true;
			} else {
				Debug.LogError("MediaPlayerCtrl: no video at " + loadedPath + " (" + download.error + ")");
				state = MEDIAPLAYER_STATE.ERROR;
				pendingError = true;
			}
			download = null;
		}
		if (pendingError) {
			pendingError = false;
			if (OnVideoError != null) OnVideoError(MEDIAPLAYER_ERROR.MEDIA_ERROR_UNKNOWN, MEDIAPLAYER_ERROR.MEDIA_ERROR_IO);
			return;
		}
		if (pendingReady) {
			pendingReady = false;
			if (state == MEDIAPLAYER_STATE.NOT_READY) state = MEDIAPLAYER_STATE.READY;
			if (OnReady != null) OnReady();
		}
		if (state != MEDIAPLAYER_STATE.PLAYING) return;
		if (!firstFrameSent) {
			firstFrameSent = true;
			if (OnVideoFirstFrameReady != null) OnVideoFirstFrameReady();
		} else position += Time.deltaTime;
		if (state == MEDIAPLAYER_STATE.PLAYING && position >= duration) {
			position = duration;
			state = MEDIAPLAYER_STATE.END;
			if (OnEnd != null) OnEnd();
		}
	}

	static float ReadDuration(byte[] b) {
		long moov = FindBox(b, 0, b.Length, "moov", out long moovEnd);
		if (moov < 0) return 0f;
		long mvhd = FindBox(b, moov, moovEnd, "mvhd", out long mvhdEnd);
		if (mvhd < 0 || mvhd + 4 > mvhdEnd) return 0f;
		bool v1 = b[mvhd] == 1;
		long p = mvhd + (v1 ? 20 : 12);
		if (p + (v1 ? 12 : 8) > mvhdEnd) return 0f;
		ulong scale = ReadBE(b, p, 4), dur = ReadBE(b, p + 4, v1 ? 8 : 4);
		return scale == 0 ? 0f : (float)((double)dur / scale);
	}

	// Returns the start of the payload of the first box of the given type in [start, end), or -1.
	static long FindBox(byte[] b, long start, long end, string type, out long boxEnd) {
		long p = start;
		while (p + 8 <= end) {
			long size = (long)ReadBE(b, p, 4), header = 8;
			if (size == 1 && p + 16 <= end) { size = (long)ReadBE(b, p + 8, 8); header = 16; }
			else if (size == 0) size = end - p;
			if (size < header || p + size > end) break;
			if (b[p + 4] == type[0] && b[p + 5] == type[1] && b[p + 6] == type[2] && b[p + 7] == type[3]) {
				boxEnd = p + size;
				return p + header;
			}
			p += size;
		}
		boxEnd = -1;
		return -1;
	}

	static ulong ReadBE(byte[] b, long p, int n) {
		ulong v = 0;
		for (int i = 0; i < n; i++) v = (v << 8) | b[p + i];
		return v;
	}
}
