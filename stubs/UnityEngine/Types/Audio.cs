// Part of the Unity engine stand-in: audio clips (length from the WAV header), sources timed by game time (Play logs the clip), mixers as plain state (nothing is heard).
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine {
	public sealed class AudioClip : Object {
		public float length { get; private set; }
		internal AudioClip() { }
		// Reads the "fmt " and "data" chunks of a RIFF/WAVE file.
		internal static AudioClip FromWav(byte[] d) {
			AudioClip clip = new AudioClip();
			if (d == null || d.Length < 12 || Encoding.ASCII.GetString(d, 0, 4) != "RIFF" || Encoding.ASCII.GetString(d, 8, 4) != "WAVE") return clip;
			int bits = 16, channels = 0, frequency = 0;
			for (int i = 12; i + 8 <= d.Length;) {
				string id = Encoding.ASCII.GetString(d, i, 4);
				int size = BitConverter.ToInt32(d, i + 4);
				if (id == "fmt " && i + 24 <= d.Length) {
					channels = BitConverter.ToInt16(d, i + 10);
					frequency = BitConverter.ToInt32(d, i + 12);
					bits = BitConverter.ToInt16(d, i + 22);
				} else if (id == "data" && channels > 0 && bits > 0 && frequency > 0) {
					clip.length = (float)(Math.Min(size, d.Length - i - 8) / (channels * bits / 8)) / frequency;
				}
				i += 8 + size + (size & 1);
			}
			return clip;
		}
	}

	public sealed class AudioSettings {
		public static int outputSampleRate { get { return 44100; } }
	}

	// Playing time = game time since Play, less the pauses; a clip that is not looping stops at its end.
	public sealed class AudioSource : Behaviour {
		AudioClip c;
		bool playing, paused;
		float startedAt, pos;
		public float volume { get; set; } = 1;
		public bool loop { get; set; }
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
		public AudioClip clip { get { return c; } set { if (value != c) Stop(); c = value; } }
		void Advance() {
			if (!playing || paused) return;
			float t = Time.time - startedAt, len = c != null ? c.length : 0;
			if (t < len) pos = t;
			else if (loop && len > 0) pos = t % len;
			else { playing = false; pos = 0; }
		}
		public bool isPlaying { get { Advance(); return playing && !paused; } }
		public float time {
			get { Advance(); return pos; }
			set { Advance(); pos = Math.Max(0, value); if (playing && !paused) startedAt = Time.time - pos; }
		}
		public void Play() {
			Advance();
			if (c == null) return;
			Debug.Log("AudioSource: play " + c.name);
			if (!playing) pos = pos < c.length ? pos : 0;
			playing = true; paused = false; startedAt = Time.time - pos;
		}
		public void Stop() { playing = paused = false; pos = 0; }
		public void Pause() { Advance(); if (playing) paused = true; }
		public void UnPause() { if (playing && paused) { paused = false; startedAt = Time.time - pos; } }
	}
}

namespace UnityEngine.Audio {
	public class AudioMixerGroup : Object {
		public AudioMixer audioMixer { get; internal set; }
		internal string path;
	}

	// Read from JSON: {"groups":["Master","Master/Music"],"parameters":{"Delay":0}}; every mixer has a Master group.
	public class AudioMixer : Object {
		List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
		Dictionary<string, float> parameters = new Dictionary<string, float>();
		internal AudioMixer() { }
		internal static AudioMixer FromJson(string name, string json) {
			AudioMixer m = new AudioMixer { name = name };
			JObject o = json != null ? JObject.Parse(json) : new JObject();
			foreach (JToken g in (JArray)o["groups"] ?? new JArray("Master")) { string path = (string)g; m.groups.Add(new AudioMixerGroup { name = path.Substring(path.LastIndexOf('/') + 1), path = path, audioMixer = m }); }
			JObject p = o["parameters"] as JObject;
			if (p != null) foreach (var kv in p) m.parameters[kv.Key] = (float)kv.Value;
			return m;
		}
		public AudioMixerGroup[] FindMatchingGroups(string subPath) {
			return groups.FindAll(g => g.path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
		}
		// Only exposed parameters (those in the file) can be set.
		public bool SetFloat(string name, float value) { if (!parameters.ContainsKey(name)) return false; parameters[name] = value; return true; }
		public bool GetFloat(string name, out float value) { return parameters.TryGetValue(name, out value); }
	}
}
