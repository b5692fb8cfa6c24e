// Part of the Unity engine stand-in: the host side (Engine: reset, frame loop, clicks), message dispatch, coroutines and yield instructions, Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine {
	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> routines = new List<Coroutine>();
		internal static List<Object> destroyQueue = new List<Object>();
		internal static List<string> guiClicks = new List<string>(), guiLabels = new List<string>();
		internal static int guiLabel;
		internal static bool creating;
		internal static int frame;
		// Outstanding HTTP requests of any client in the process (HttpClient metrics): a frame waiting on them lets real time pass.
		static long httpActive;
		static MeterListener meters;

		public static bool QuitRequested { get; internal set; }
		public static List<string> OpenedUrls = new List<string>();

		public static void Reset(string persistentDataPath, string dataPath) {
			foreach (Coroutine c in routines) c.done = true;
			foreach (GameObject go in objects.ToArray()) Kill(go, false);
			objects.Clear(); behaviours.Clear(); routines.Clear(); destroyQueue.Clear(); guiClicks.Clear(); guiLabels.Clear(); OpenedUrls.Clear();
			frame = 0; QuitRequested = false; idleWorkers = BusyWorkers();
			Time.time = 0; Time.deltaTime = 0; Time.frameCount = 0;
			Random.rng = new System.Random(1);
			Directory.CreateDirectory(persistentDataPath);
			Application.persistentDataPath = persistentDataPath;
			Application.dataPath = dataPath;
			PlayerPrefs.Load();
			Resources.cache.Clear();
			if (meters == null) {
				meters = new MeterListener();
				meters.InstrumentPublished = (inst, l) => { if (inst.Meter.Name == "System.Net.Http" && inst.Name == "http.client.active_requests") l.EnableMeasurementEvents(inst); };
				meters.SetMeasurementEventCallback<long>((inst, m, tags, state) => Interlocked.Add(ref httpActive, m));
				meters.Start();
			}
		}

		// One frame: Start, Update, coroutines, LateUpdate, OnPostRender, OnGUI, end-of-frame coroutines, destroy queue.
		public static void Step() {
			frame++;
			Time.frameCount = frame;
			// Each frame advances the clock by exactly 1/30 s, whatever real time has passed,
			// whereas Unity measures deltaTime from the actual duration of the frame.
			Time.deltaTime = 1f / 30f;
			Time.time = frame / 30f;
			bool found = true;
			while (found) {
				found = false;
				foreach (MonoBehaviour mb in behaviours.ToArray()) {
					if (!mb.running || mb.started || !mb.Alive) continue;
					mb.started = found = true;
					if (Call(mb, "Start") is IEnumerator e) mb.StartCoroutine(e);
				}
			}
			// No FixedUpdate pass runs here, unlike Unity, which calls FixedUpdate on its fixed
			// physics timestep ahead of Update.
			Broadcast("Update");
			RunRoutines(false);
			Broadcast("LateUpdate");
			foreach (GameObject go in objects.ToArray()) {
				if (!go.activeInHierarchy) continue;
				Camera cam = go.GetComponent<Camera>();
				if (cam == null || !cam.enabled) continue;
				foreach (Component c in go.comps.ToArray()) if (c is MonoBehaviour mb && mb.running) Call(mb, "OnPostRender");
			}
			guiLabel = 0;
			// OnGUI runs once per frame here, whereas Unity calls it several times a frame, for a
			// layout pass, a repaint pass and each input event.
			Broadcast("OnGUI");
			RunRoutines(true);
			// Objects passed to Destroy stay alive through OnGUI and end-of-frame coroutines here,
			// whereas Unity removes them after the Update loop, before rendering.
			while (destroyQueue.Count > 0) {
				Object[] q = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in q) DestroyNow(o);
			}
			if (WWW.pending > 0 || Interlocked.Read(ref httpActive) > 0 || PoolAtWork()) Thread.Sleep(10);
		}

		// Pool work besides the caller's and what the host keeps busy (the fewest busy threads seen since Reset, counted then): a request
		// being built or its answer parsed (RestSharp) is network time too.
		static int idleWorkers;
		static long lastCompleted;
		static int BusyWorkers() {
			ThreadPool.GetMaxThreads(out int max, out _);
			ThreadPool.GetAvailableThreads(out int free, out _);
			return max - free - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
		}

		static bool PoolAtWork() {
			int busy = BusyWorkers();
			long completed = ThreadPool.CompletedWorkItemCount;
			bool atWork = busy > idleWorkers || completed != lastCompleted || ThreadPool.PendingWorkItemCount > 0;
			idleWorkers = Math.Min(idleWorkers, busy);
			lastCompleted = completed;
			return atWork;
		}

		public static void Run(float seconds) {
			int n = (int)Math.Round(seconds * 30);
			for (int i = 0; i < n && !QuitRequested; i++) Step();
		}

		public static bool RunUntil(Func<bool> done, float maxSeconds) {
			int n = (int)Math.Round(maxSeconds * 30);
			// Each frame spent waiting lets at least a millisecond of real time pass, for work that no signal shows yet.
			for (int i = 0; i < n && !QuitRequested && !done(); i++) { Step(); Thread.Sleep(1); }
			return done();
		}

		// A user's tap: a Button's onClick (when interactable), else OnPointerClick of each IPointerClickHandler.
		public static bool Click(GameObject go) {
			if (!go || !go.activeInHierarchy) { Debug.LogWarning("Click: " + (go ? go.name + " is inactive" : "no object")); return false; }
			Button b = go.GetComponent<Button>();
			if (b != null) {
				if (!b.interactable || !b.enabled) { Debug.LogWarning("Click: " + go.name + " is not interactable"); return false; }
				Guard(() => b.onClick.Invoke());
				return true;
			}
			bool any = false;
			foreach (Component c in go.comps.ToArray()) if (c is IPointerClickHandler h && c.Alive) { any = true; Guard(() => h.OnPointerClick(new PointerEventData())); }
			if (!any) Debug.LogWarning("Click: " + go.name + " has nothing to click");
			return any;
		}

		public static void ClickGui(string label) { guiClicks.Add(label); }

		public static void ApplicationPause(bool paused) {
			foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.running) Call(mb, "OnApplicationPause", paused);
		}

		// ---- objects and messages ----
		internal static Component NewComponent(Type type, GameObject go) {
			Component c;
			bool was = creating;
			creating = true;
			try {
				c = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? (Component)Activator.CreateInstance(type, true)
					: (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			} finally { creating = was; }
			if (c.id == 0) c.InitObject();
			c.go = go;
			go.comps.Add(c);
			return c;
		}

		internal static void GoLive(GameObject go) {
			go.live = true;
			objects.Add(go);
			foreach (Component c in go.comps) if (c is MonoBehaviour mb) behaviours.Add(mb);
		}

		internal static void Enter(Component c) {
			if (c is MonoBehaviour mb) { behaviours.Add(mb); UpdateState(mb); }
		}

		// Calls Awake/OnEnable/OnDisable as the object's activation and the behaviour's enabled flag require.
		internal static void Refresh(GameObject go) {
			if (go.destroyed) return;
			foreach (Component c in go.comps.ToArray()) if (c is MonoBehaviour mb) UpdateState(mb);
			foreach (Transform t in go.tr.children.ToArray()) Refresh(t.go);
		}

		internal static void UpdateState(MonoBehaviour mb) {
			if (!mb.Alive || !mb.go.live) return;
			if (mb.go.activeInHierarchy && !mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
			if (!mb.Alive) return;
			bool act = mb.go.activeInHierarchy, run = act && mb.isEnabled;
			if (run && !mb.running) { mb.running = true; Call(mb, "OnEnable"); }
			else if (!run && mb.running) { mb.running = false; Call(mb, "OnDisable"); }
			if (!act) mb.StopAllCoroutines();
		}

		static void Broadcast(string msg) {
			foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.running && mb.started && mb.Alive) Call(mb, msg);
		}

		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static MethodInfo FindMethod(Type type, string name, int args) {
			var key = (type, name, args);
			if (methods.TryGetValue(key, out MethodInfo m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length == args) { m = mi; break; }
			return methods[key] = m;
		}

		internal static object Call(MonoBehaviour mb, string name, params object[] args) {
			MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
			return m == null ? null : Invoke(m, mb, args);
		}

		static object Invoke(MethodInfo m, object target, object[] args) {
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return null;
		}

		static void Guard(Action a) {
			try { a(); } catch (Exception e) { Debug.LogException(e); }
		}

		// SendMessage: a method of that name with one argument that takes the value, else one with none.
		internal static void Send(MonoBehaviour mb, string name, object value) {
			MethodInfo m = FindMethod(mb.GetType(), name, 1);
			if (m != null && (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value))) Invoke(m, mb, new[] { value });
			else if ((m = FindMethod(mb.GetType(), name, 0)) != null) Invoke(m, mb, new object[0]);
		}

		static void RunRoutines(bool eof) {
			foreach (Coroutine c in routines.ToArray()) if (!c.done && c.Ready(eof)) c.Advance();
			routines.RemoveAll(c => c.done);
		}

		// ---- destruction ----
		static void DestroyNow(Object o) {
			if (o.destroyed) return;
			if (o is GameObject go) {
				foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true)) if (mb.running) { mb.running = false; Call(mb, "OnDisable"); }
				foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true)) if (mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
				if (go.tr.parentT != null) go.tr.parentT.children.Remove(go.tr);
				go.tr.parentT = null;
				Kill(go, true);
			} else if (o is Component c) {
				if (c is MonoBehaviour mb) {
					if (mb.running) { mb.running = false; Call(mb, "OnDisable"); }
					if (mb.awoken) Call(mb, "OnDestroy");
					mb.StopAllCoroutines();
					behaviours.Remove(mb);
				}
				if (c.go != null) c.go.comps.Remove(c);
				c.destroyed = true;
			} else {
				o.destroyed = true;
			}
		}

		static void Kill(GameObject go, bool unlist) {
			foreach (Transform t in go.tr.children.ToArray()) Kill(t.go, unlist);
			foreach (Component c in go.comps) {
				if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.running = false; if (unlist) behaviours.Remove(mb); }
				c.destroyed = true;
			}
			go.destroyed = true;
			if (unlist) objects.Remove(go);
		}

		// ---- type lookup (prefab components, Java class names) ----
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		internal static Type FindType(string name) {
			if (types.TryGetValue(name, out Type found) && found != null) return found;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				if (a.IsDynamic) continue;
				Type[] all;
				try { all = a.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types; }
				foreach (Type t in all) {
					if (t == null || (t.FullName != name && t.Name != name)) continue;
					if (found == null || (found.FullName != name && (t.FullName == name || (typeof(Component).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(found))))) found = t;
				}
			}
			return types[name] = found;
		}
	}

	/// <summary>
	/// These values are set only by Engine.Reset and Engine.Step, so they stand still between
	/// frames. There is no timeScale here, so nothing scales them as Unity can.
	/// </summary>
	public sealed class Time {
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class AsyncOperation : YieldInstruction {
		/// <summary>
		/// Every AsyncOperation counts as finished from the moment it is created unless code clears
		/// done. In Unity, isDone turns true only when the operation completes.
		/// </summary>
		internal bool done = true;
		public bool isDone { get { return done; } }
	}

	// A running coroutine: a stack of iterators (a yielded IEnumerator runs nested) and what it waits for.
	public sealed class Coroutine : YieldInstruction {
		readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		readonly List<Coroutine> waiters = new List<Coroutine>();
		object wait;
		int yieldFrame;
		float until;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

		internal bool Ready(bool eof) {
			if (wait is WaitForEndOfFrame) return eof;
			if (eof || Engine.frame <= yieldFrame) return false;
			if (wait is WaitForSeconds) return Time.time >= until - 0.0001f;
			if (wait is WWW w) return w.isDone;
			if (wait is AsyncOperation a) return a.isDone;
			if (wait is Coroutine c) return c.done;
			return true;
		}

		internal void Advance() {
			while (!done) {
				IEnumerator top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); } catch (Exception e) { Debug.LogException(e); Stop(); return; }
				if (done) return;
				if (!more) {
					stack.Pop();
					if (stack.Count == 0) { Stop(); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { stack.Push(nested); continue; }
				wait = y;
				yieldFrame = Engine.frame;
				if (y is WaitForSeconds s) until = Time.time + s.seconds;
				if (y is Coroutine c && !c.done) c.waiters.Add(this);
				return;
			}
		}

		internal void Stop() {
			if (done) return;
			done = true;
			if (owner != null) owner.routines.Remove(this);
			foreach (Coroutine w in waiters) if (!w.done && w.wait == this && (w.owner == null || w.owner.Alive)) w.Advance();
		}
	}
}
