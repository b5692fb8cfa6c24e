// Stand-in for the LeanTween plug-in: value/move/moveY/alpha/alphaCanvas tweens run over game time by a hidden runner, with the eases, delay, repeat, callbacks, ids, cancel/pause/resume the app uses.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType { linear, easeInSine, easeOutSine, easeInOutSine }

public class LTDescr {
	internal enum Kind { Value, Move, MoveY, Alpha, AlphaCanvas }
	public int id;
	internal GameObject go;
	internal Kind kind;
	internal RectTransform rect;
	internal CanvasGroup group;
	internal CanvasRenderer canvasRenderer;
	internal Vector3 from, to;
	internal float time, delay, passed;
	internal int loops = 1;
	internal bool started, paused, done;
	internal LeanTweenType ease = LeanTweenType.linear;
	Action onStart, onComplete;
	Action<object> onCompleteObj;
	object completeParam;
	Action<float> onUpdateFloat;
	Action<Vector2> onUpdateVec2;

	public LTDescr setEase(LeanTweenType e) { ease = e; return this; }
	public LTDescr setDelay(float d) { delay = d; return this; }
	// -1 repeats forever; n > 0 plays n times before completing.
	public LTDescr setRepeat(int n) { loops = n; return this; }
	public LTDescr setOnStart(Action a) { onStart = a; return this; }
	public LTDescr setOnUpdate(Action<float> a) { onUpdateFloat = a; return this; }
	public LTDescr setOnUpdate(Action<Vector2> a) { onUpdateVec2 = a; return this; }
	public LTDescr setOnUpdateVector2(Action<Vector2> a) { return setOnUpdate(a); }
	public LTDescr setOnComplete(Action a) { onComplete = a; return this; }
	public LTDescr setOnComplete(Action<object> a) { onCompleteObj = a; return this; }
	public LTDescr setOnCompleteParam(object p) { completeParam = p; return this; }

	// Advances by dt; returns false once finished (or its object is gone).
	internal bool Step(float dt) {
		if (!go) return false;
		if (paused) return true;
		passed += dt;
		if (!started) {
			if (passed < delay) return true;
			passed -= delay;
			started = true;
			ReadStart();
			if (onStart != null) onStart();
		}
		float t = time <= 0f ? 1f : Mathf.Min(passed / time, 1f);
		Apply(from + (to - from) * Ease(t));
		if (t < 1f) return true;
		if (loops < 0 || --loops > 0) { passed = 0f; return true; }
		if (onComplete != null) onComplete();
		if (onCompleteObj != null) onCompleteObj(completeParam);
		return false;
	}

	// Move, moveY and alpha start from the target's present value when the delay has run out.
	void ReadStart() {
		switch (kind) {
		case Kind.Move: from = rect.anchoredPosition; break;
		case Kind.MoveY: from = new Vector3(rect.anchoredPosition.y, 0f, 0f); break;
		case Kind.Alpha: from = new Vector3(canvasRenderer.GetAlpha(), 0f, 0f); break;
		case Kind.AlphaCanvas: from = new Vector3(group.alpha, 0f, 0f); break;
		}
	}

	void Apply(Vector3 v) {
		switch (kind) {
		case Kind.Move: rect.anchoredPosition = new Vector2(v.x, v.y); break;
		case Kind.MoveY: rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, v.x); break;
		case Kind.Alpha: canvasRenderer.SetAlpha(v.x); break;
		case Kind.AlphaCanvas: group.alpha = v.x; break;
		}
		if (onUpdateFloat != null) onUpdateFloat(v.x);
		if (onUpdateVec2 != null) onUpdateVec2(new Vector2(v.x, v.y));
	}

	float Ease(float t) {
		switch (ease) {
		case LeanTweenType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
		case LeanTweenType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
		case LeanTweenType.easeInOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
		default: return t;
		}
	}
}

public class LeanTween {
	static readonly List<LTDescr> tweens = new List<LTDescr>();
	static LeanTweenRunner runner;
	static int lastId;

	class LeanTweenRunner : MonoBehaviour {
		void Update() {
			foreach (LTDescr t in tweens.ToArray())
				if (!t.done && !t.Step(Time.deltaTime)) Remove(t);
		}
	}

	static void Remove(LTDescr t) { t.done = true; tweens.Remove(t); }

	static LTDescr Add(GameObject go, LTDescr.Kind kind, Vector3 from, Vector3 to, float time) {
		if (!runner) {
			// A new runner means a new scene: tweens of the old one are dropped.
			tweens.Clear();
			runner = new GameObject("LeanTween").AddComponent<LeanTweenRunner>();
		}
		LTDescr t = new LTDescr { id = ++lastId, go = go, kind = kind, from = from, to = to, time = time };
		tweens.Add(t);
		return t;
	}

	public static LTDescr value(GameObject go, float from, float to, float time) {
		return Add(go, LTDescr.Kind.Value, new Vector3(from, 0f, 0f), new Vector3(to, 0f, 0f), time);
	}

	public static LTDescr value(GameObject go, Vector2 from, Vector2 to, float time) {
		return Add(go, LTDescr.Kind.Value, from, to, time);
	}

	public static LTDescr move(RectTransform rect, Vector3 to, float time) {
		LTDescr t = Add(rect.gameObject, LTDescr.Kind.Move, Vector3.zero, new Vector3(to.x, to.y, 0f), time);
		t.rect = rect;
		return t;
	}

	public static LTDescr moveY(RectTransform rect, float to, float time) {
		LTDescr t = Add(rect.gameObject, LTDescr.Kind.MoveY, Vector3.zero, new Vector3(to, 0f, 0f), time);
		t.rect = rect;
		return t;
	}

	public static LTDescr alpha(RectTransform rect, float to, float time) {
		LTDescr t = Add(rect.gameObject, LTDescr.Kind.Alpha, Vector3.zero, new Vector3(to, 0f, 0f), time);
		// The object's CanvasRenderer alpha (the one the app resets with SetAlpha).
		t.canvasRenderer = rect.GetComponent<CanvasRenderer>();
		return t;
	}

	public static LTDescr alphaCanvas(CanvasGroup group, float to, float time) {
		LTDescr t = Add(group.gameObject, LTDescr.Kind.AlphaCanvas, Vector3.zero, new Vector3(to, 0f, 0f), time);
		t.group = group;
		return t;
	}

	public static void cancel(GameObject go) {
		foreach (LTDescr t in tweens.ToArray()) if (t.go == go) Remove(t);
	}

	public static void cancel(int id) {
		foreach (LTDescr t in tweens.ToArray()) if (t.id == id) Remove(t);
	}

	public static void pause(GameObject go) {
		foreach (LTDescr t in tweens) if (t.go == go) t.paused = true;
	}

	public static void resume(GameObject go) {
		foreach (LTDescr t in tweens) if (t.go == go) t.paused = false;
	}
}
