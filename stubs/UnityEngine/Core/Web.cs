// Part of the Unity engine stand-in: WWW (file:// read at once, http(s):// by HttpClient in the background) and AndroidJavaObject/AndroidJavaClass (calls into the C# class named like the Java class).
using System;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine {
	public sealed class WWW : IDisposable {
		static readonly HttpClient http = new HttpClient();
		internal static int pending;
		volatile bool done;
		byte[] data;
		string err;
		AssetBundle bundle;

		public string url { get; private set; }

		public WWW(string url) {
			this.url = url;
			if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) {
				Interlocked.Increment(ref pending);
				Task.Run(async () => {
					try {
						using (HttpResponseMessage r = await http.GetAsync(url)) {
							data = await r.Content.ReadAsByteArrayAsync();
							if (!r.IsSuccessStatusCode) err = (int)r.StatusCode + " " + r.ReasonPhrase;
						}
					} catch (Exception e) { err = e.Message; }
					finally { done = true; Interlocked.Decrement(ref pending); }
				});
				return;
			}
			string path = LocalPath(url);
			try { data = File.ReadAllBytes(path); } catch (Exception) { err = "Couldn't open file " + path; }
			done = true;
		}

		internal static string LocalPath(string url) {
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) url = url.Substring(7);
			while (url.StartsWith("//")) url = url.Substring(1);
			return url;
		}

		public bool isDone { get { return done; } }
		/// <summary>
		/// Only 0 or 1 in this stub, while Unity's WWW reports fractional progress while a download
		/// runs.
		/// </summary>
		public float progress { get { return done ? 1 : 0; } }
		public string error { get { return done ? err : null; } }
		public byte[] bytes { get { return done && data != null ? data : new byte[0]; } }
		public string text {
			get {
				byte[] b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}
		public Texture2D texture {
			get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; }
		}
		public AssetBundle assetBundle { get { return bundle ?? (bundle = AssetBundle.LoadFromMemory(bytes)); } }
		public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }
		public void Dispose() { }
	}

	// The Java side: the C# class whose full name is the Java name ('$' marks a nested class).
	public class AndroidJavaObject : IDisposable {
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
		internal readonly Type cls;
		internal readonly object obj;

		public AndroidJavaObject(string className, params object[] args) {
			cls = Class(className);
			obj = Activator.CreateInstance(cls, Any, null, Unwrap(args), null);
		}
		internal AndroidJavaObject(Type cls, object obj) { this.cls = cls; this.obj = obj; }

		internal static Type Class(string name) {
			Type t = Engine.FindType(name.Replace('$', '+'));
			if (t == null || t.FullName != name.Replace('$', '+')) throw new Exception("java.lang.ClassNotFoundException: " + name);
			return t;
		}
		static object[] Unwrap(object[] args) { return (args ?? new object[0]).Select(a => a is AndroidJavaObject j ? j.obj : a).ToArray(); }

		object Invoke(string method, object[] args) {
			args = Unwrap(args);
			// Overloads are matched only by name and argument count, taking the first hit, while
			// Unity picks the Java method by a signature built from the argument types.
			MethodInfo m = cls.GetMethods(Any).FirstOrDefault(x => x.Name == method && !x.IsStatic && x.GetParameters().Length == args.Length);
			if (m == null) throw new Exception("java.lang.NoSuchMethodError: " + method);
			try { return m.Invoke(obj, args); }
			catch (TargetInvocationException e) { throw e.InnerException; }
		}

		static T Convert<T>(object v) {
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)(v == null ? null : v as AndroidJavaObject ?? new AndroidJavaObject(v.GetType(), v));
			return v is T t ? t : (T)System.Convert.ChangeType(v, typeof(T));
		}

		public void Call(string methodName, params object[] args) { Invoke(methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return Convert<T>(Invoke(methodName, args)); }
		public T GetStatic<T>(string fieldName) {
			FieldInfo f = cls.GetField(fieldName, Any);
			if (f == null) throw new Exception("java.lang.NoSuchFieldError: " + fieldName);
			return Convert<T>(f.GetValue(null));
		}
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) : base(Class(className), null) { }
	}
}
