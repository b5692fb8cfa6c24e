// Stand-in for the iTween plug-in: ValueTo tweens a Vector2 over game time and delivers each step by SendMessage to the "onupdate" method of the target.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour {
	public enum EaseType { linear, easeInSine, easeInOutSine, easeOutBack }

	Vector2 from, to;
	float time, passed;
	EaseType ease;
	string onUpdate;

	public static Hashtable Hash(params object[] args) {
		Hashtable h = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
		return h;
	}

	// Each tween is a component on its target, removed when it ends.
	public static void ValueTo(GameObject target, Hashtable args) {
		iTween t = target.AddComponent<iTween>();
		t.from = (Vector2)args["from"];
		t.to = (Vector2)args["to"];
		t.time = System.Convert.ToSingle(args["time"]);
		t.ease = (EaseType)args["easetype"];
		t.onUpdate = (string)args["onupdate"];
	}

	void Update() {
		passed += Time.deltaTime;
		float k = time <= 0f ? 1f : Mathf.Min(passed / time, 1f);
		gameObject.SendMessage(onUpdate, from + (to - from) * Ease(k));
		if (k >= 1f) Destroy(this);
	}

	float Ease(float t) {
		switch (ease) {
		case EaseType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
		case EaseType.easeInOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
		case EaseType.easeOutBack: { const float s = 1.70158f; t -= 1f; return t * t * ((s + 1f) * t + s) + 1f; }
		default: return t;
		}
	}
}
