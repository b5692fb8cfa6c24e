// Part of the Unity engine stand-in: turns an asset file's bytes into the engine object (the hook the prefab loader, Resources and AssetBundle use).
using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine.Audio;

namespace UnityEngine {
	internal static class AssetFiles {
		// type: the wanted type, or null to choose by extension. bytes: null when the file is missing (a blank placeholder then).
		internal static Object Load(Type type, string fileName, byte[] bytes) {
			string name = Path.GetFileNameWithoutExtension(fileName), ext = Path.GetExtension(fileName).ToLowerInvariant();
			if (type == null || type == typeof(Object)) {
				switch (ext) {
					case ".png": case ".jpg": case ".jpeg": type = typeof(Texture2D); break;
					case ".wav": type = typeof(AudioClip); break;
					case ".mixer": type = typeof(AudioMixer); break;
					case ".mat": type = typeof(Material); break;
					case ".mesh": type = typeof(Mesh); break;
					default: type = typeof(TextAsset); break;
				}
			}
			string text = bytes != null ? new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF') : null;
			Object o;
			if (type == typeof(Texture2D) || type == typeof(Texture)) o = Image(bytes);
			else if (type == typeof(Sprite)) { Texture2D t = Image(bytes); t.name = name; o = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f)); }
			else if (type == typeof(AudioClip)) o = AudioClip.FromWav(bytes);
			else if (type == typeof(AudioMixer)) o = AudioMixer.FromJson(name, text);
			else if (type == typeof(Material)) o = MaterialFrom(text);
			else if (type == typeof(Mesh)) o = MeshFrom(text);
			else if (type == typeof(TextAsset)) o = new TextAsset { text = text ?? "" };
			else o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}

		static Texture2D Image(byte[] bytes) {
			Texture2D t = new Texture2D(1, 1);
			if (bytes != null) t.LoadImage(bytes);
			return t;
		}

		// {"shader":"Name","renderQueue":2000,"properties":{"_Alpha":1,"_Color":[1,1,1,1],"_ModelPosition":[0,0,0,0]}}
		static Material MaterialFrom(string json) {
			JObject o = json != null ? JObject.Parse(json) : new JObject();
			Material m = new Material(Shader.Find((string)o["shader"] ?? ""));
			if (o["renderQueue"] != null) m.renderQueue = (int)o["renderQueue"];
			JObject props = o["properties"] as JObject;
			if (props != null) foreach (var kv in props) {
				JArray a = kv.Value as JArray;
				if (a != null) m.SetVector(kv.Key, new Vector4(F(a, 0), F(a, 1), F(a, 2), F(a, 3)));
				else if (kv.Value.Type == JTokenType.Float || kv.Value.Type == JTokenType.Integer) m.SetFloat(kv.Key, (float)kv.Value);
				else m.SetTexture(kv.Key, null);
			}
			return m;
		}

		// {"vertices":[[x,y,z],...],"uv":[[u,v],...],"uv2":[...],"triangles":[0,1,2,...]}
		static Mesh MeshFrom(string json) {
			Mesh m = new Mesh();
			if (json == null) return m;
			JObject o = JObject.Parse(json);
			Func<string, JArray> arr = k => o[k] as JArray ?? new JArray();
			m.vertices = Array.ConvertAll(arr("vertices").ToArray(), t => new Vector3(F(t, 0), F(t, 1), F(t, 2)));
			m.uv = Array.ConvertAll(arr("uv").ToArray(), t => new Vector2(F(t, 0), F(t, 1)));
			m.uv2 = Array.ConvertAll(arr("uv2").ToArray(), t => new Vector2(F(t, 0), F(t, 1)));
			m.triangles = Array.ConvertAll(arr("triangles").ToArray(), t => (int)t);
			return m;
		}
		static float F(JToken a, int i) { JArray arr = (JArray)a; return i < arr.Count ? (float)arr[i] : 0; }
	}
}
