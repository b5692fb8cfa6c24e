// Stand-in for the app's content server: answers every endpoint CMSRequests calls from the seed data in data/*.json
// ("{url}" there = this server's address) and what is sent to it, and serves the bundles, data/files/ and the uploads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

public class CmsServer {
	/// <summary>One request received: method, path with query, form fields (a file field gives its file name).</summary>
	public record Req(string Method, string Path, Dictionary<string, string> Form);

	public string Url { get; private set; }
	/// <summary>Seed folder: venues/audiotemplates/videotemplates/videos/versions .json and files/ (served at /files/).</summary>
	public string DataDir { get; private set; }
	/// <summary>Where uploaded media and thumbs are stored (served at /uploads/); deleted by Stop.</summary>
	public string RuntimeDir { get; private set; }
	public List<Req> Requests { get { lock (log) return log.ToList(); } }

	readonly List<Req> log = new List<Req>();
	readonly Dictionary<string, JToken> seed = new Dictionary<string, JToken>();
	readonly Dictionary<string, (string userId, string device, DateTime expires)> tokens = new Dictionary<string, (string, string, DateTime)>();
	List<JObject> videos;
	HttpListener listener;

	public static CmsServer Start(int port = 0) {
		if (port == 0) {
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
		}
		CmsServer s = new CmsServer { Url = "http://127.0.0.1:" + port + "/", DataDir = Path.Combine(AppContext.BaseDirectory, "data") };
		s.RuntimeDir = Path.Combine(Path.GetTempPath(), "cms-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(s.RuntimeDir);
		foreach (string f in Directory.GetFiles(s.DataDir, "*.json"))
			s.seed[Path.GetFileNameWithoutExtension(f)] = JToken.Parse(File.ReadAllText(f).Replace("{url}", s.Url));
		s.videos = s.seed["videos"]["videos"].Children<JObject>().ToList();
		s.listener = new HttpListener();
		s.listener.Prefixes.Add(s.Url);
		s.listener.Start();
		new Thread(s.Loop) { IsBackground = true }.Start();
		return s;
	}

	public void Stop() {
		if (!listener.IsListening) return;
		listener.Close();
		Directory.Delete(RuntimeDir, true);
	}

	void Loop() {
		while (true) {
			HttpListenerContext c;
			try { c = listener.GetContext(); } catch (Exception) { return; }
			ThreadPool.QueueUserWorkItem(_ => {
				try { Serve(c); c.Response.Close(); } catch (Exception e) { Console.Error.WriteLine(e.Message); c.Response.Abort(); }
			});
		}
	}

	void Serve(HttpListenerContext c) {
		HttpListenerRequest q = c.Request;
		Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
		Dictionary<string, string> form = ReadForm(q, files);
		lock (log) log.Add(new Req(q.HttpMethod, q.RawUrl, form));
		string F(string key) { return form.TryGetValue(key, out string v) ? v : null; }
		string[] p = q.Url.AbsolutePath.Trim('/').Split('/');
		bool get = q.HttpMethod == "GET", post = q.HttpMethod == "POST";
		lock (this) {
			JObject video = p.Length > 1 && p[0] == "videos" ? videos.FirstOrDefault(v => (string)v["id"] == p[1]) : null;
			switch (p[0]) {
			case "venues": case "audiotemplates": case "videotemplates": case "versions":
				if (get && p.Length == 1) { Json(c, seed[p[0]]); return; }
				break;
			case "files": case "bundles": case "uploads":
				string dir = p[0] == "files" ? Path.Combine(DataDir, "files") : p[0] == "bundles" ? Path.Combine(AppContext.BaseDirectory, "bundles") : RuntimeDir;
				if (get && p.Length == 2 && File.Exists(Path.Combine(dir, p[1]))) { SendFile(c, Path.Combine(dir, p[1])); return; }
				break;
			case "devices":
				if (post && p.Length == 1 && F("deviceToken") != null) {
					string userId = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(F("deviceToken")))).Substring(0, 24).ToLowerInvariant();
					Json(c, new JObject { ["userId"] = userId, ["deviceToken"] = F("deviceToken") });
					return;
				}
				break;
			case "tokens":
				if (post && p.Length == 2 && p[1] == "generate") {
					// ContentDownload asks for a new token once its token is a minute old: a token lives one minute.
					string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
					DateTime expires = DateTime.UtcNow.AddMinutes(1);
					tokens[token] = (F("userId"), F("deviceToken"), expires);
					Json(c, new JObject { ["token"] = token, ["expiresAt"] = new DateTimeOffset(expires).ToUnixTimeSeconds() });
					return;
				}
				break;
			case "videos":
				if (get && p.Length == 1) {
					Json(c, new JObject { ["videos"] = new JArray(videos.Where(v => q.QueryString["hot"] != "true" || (bool)v["hot"])) });
					return;
				}
				if (post && p.Length == 1) { Json(c, Upload(form, files)); return; }
				if (p.Length == 2 && get || p.Length == 3 && post && (p[2] == "ontv" || p[2] == "remove")) {
					if (video == null) { Error(c, 404, "Video not found"); return; }
					if (get) { Json(c, video); return; }
					if ((string)video["userId"] != F("userId")) { Error(c, 403, "Video belongs to another user"); return; }
					if (p[2] == "ontv") {
						video["onTv"] = bool.Parse(F("onTv"));
						video["userContact"] = F("userContact");
						Json(c, video);
						return;
					}
					if (!tokens.TryGetValue(F("token") ?? "", out var t) || t.userId != F("userId") || t.device != F("deviceToken") || t.expires < DateTime.UtcNow) {
						Error(c, 403, "Invalid or expired token");
						return;
					}
					videos.Remove(video);
					Json(c, new JObject { ["id"] = video["id"] });
					return;
				}
				break;
			}
			Error(c, 404, "Not found");
		}
	}

	JObject Upload(Dictionary<string, string> form, Dictionary<string, byte[]> files) {
		string id = Guid.NewGuid().ToString("N").Substring(0, 24);
		JObject v = new JObject();
		foreach (var kv in form)
			if (kv.Key != "deviceToken" && !files.ContainsKey(kv.Key)) v[kv.Key] = kv.Value;
		foreach (var f in files) {
			string name = id + "_" + f.Key + Path.GetExtension(form[f.Key]);
			File.WriteAllBytes(Path.Combine(RuntimeDir, name), f.Value);
			v[f.Key == "media" ? "videoUrl" : "placeholderWeb"] = Url + "uploads/" + name;
		}
		v["id"] = id;
		v["numberOfUsers"] = long.Parse(form["numberOfUsers"]);
		v["onTv"] = bool.Parse(form["onTv"]);
		v["hot"] = false;
		v["shortUrl"] = v["videoUrl"];   // the link that is shared: here the video itself
		v["audioTemplateName"] = seed["audiotemplates"]["audioTemplates"].FirstOrDefault(t => (string)t["id"] == form.GetValueOrDefault("audioTemplateId"))?["title"];
		v["videoTemplateName"] = seed["videotemplates"]["videoTemplates"].FirstOrDefault(t => (string)t["id"] == form.GetValueOrDefault("videoTemplateId"))?["title"];
		videos.Add(v);
		return v;
	}

	/// <summary>Form fields of a urlencoded or multipart body (RestSharp sends both with its Content-Type header "application/json").</summary>
	static Dictionary<string, string> ReadForm(HttpListenerRequest q, Dictionary<string, byte[]> files) {
		Dictionary<string, string> form = new Dictionary<string, string>();
		string body = new StreamReader(q.InputStream, Encoding.Latin1).ReadToEnd();
		Match boundary = Regex.Match(q.ContentType ?? "", "boundary=\"?([^\";]+)");
		if (boundary.Success) {
			foreach (string part in body.Split("--" + boundary.Groups[1].Value)) {
				int h = part.IndexOf("\r\n\r\n");
				if (h < 0) continue;
				string head = part.Substring(0, h), value = part.Substring(h + 4, part.Length - h - 6);
				string name = Regex.Match(head, "name=\"([^\"]*)\"").Groups[1].Value;
				Match file = Regex.Match(head, "filename=\"([^\"]*)\"");
				if (file.Success) files[name] = Encoding.Latin1.GetBytes(value);
				form[name] = file.Success ? file.Groups[1].Value : Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(value));
			}
		} else {
			foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
				string[] kv = pair.Split('=', 2);
				form[WebUtility.UrlDecode(kv[0])] = WebUtility.UrlDecode(kv.Length > 1 ? kv[1] : "");
			}
		}
		return form;
	}

	static void Json(HttpListenerContext c, JToken data) { Send(c, 200, new JObject { ["status"] = "success", ["message"] = "OK", ["code"] = 200, ["data"] = data }); }

	static void Error(HttpListenerContext c, int code, string message) { Send(c, code, new JObject { ["status"] = "error", ["message"] = message, ["code"] = code, ["data"] = null }); }

	static void Send(HttpListenerContext c, int code, JObject body) {
		c.Response.StatusCode = code;
		c.Response.ContentType = "application/json";
		Write(c, Encoding.UTF8.GetBytes(body.ToString(Newtonsoft.Json.Formatting.None)));
	}

	static void SendFile(HttpListenerContext c, string path) {
		string ext = Path.GetExtension(path).ToLowerInvariant();
		c.Response.ContentType = ext == ".json" ? "application/json" : ext == ".png" ? "image/png" : ext == ".jpeg" || ext == ".jpg" ? "image/jpeg"
			: ext == ".wav" ? "audio/wav" : ext == ".mp4" ? "video/mp4" : "application/octet-stream";
		Write(c, File.ReadAllBytes(path));
	}

	static void Write(HttpListenerContext c, byte[] bytes) {
		c.Response.ContentLength64 = bytes.Length;
		c.Response.OutputStream.Write(bytes, 0, bytes.Length);
	}
}
