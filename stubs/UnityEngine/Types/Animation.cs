// Part of the Unity engine stand-in: Animator, legacy Animation and state-machine types as plain state (no clips are evaluated).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Experimental.Director {
	public sealed class AnimatorControllerPlayable { }
}

namespace UnityEngine {
	using UnityEngine.Experimental.Director;

	public struct AnimatorStateInfo {
		public int shortNameHash { get; internal set; }
		public float normalizedTime { get; internal set; }
		public bool IsName(string name) { return Animator.StringToHash(name) == shortNameHash; }
	}

	// Its time runs with game time on each frame that it is enabled on an active scene object (a frame ticker among the engine's coroutines, after Update as in Unity).
	public class Animator : Behaviour {
		static readonly List<Animator> all = new List<Animator>();
		static Coroutine ticker;
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		int stateHash;
		float time;
		public Animator() {
			all.Add(this);
			if (ticker == null || !Engine.routines.Contains(ticker)) Engine.routines.Add(ticker = new Coroutine(null, Tick()));
		}
		static IEnumerator Tick() {
			while (true) {
				all.RemoveAll(a => a.destroyed);
				foreach (Animator a in all.ToArray()) if (a.isActiveAndEnabled && a.gameObject.live) a.time += Time.deltaTime;
				yield return null;
			}
		}
		public static int StringToHash(string name) {
			uint h = 2166136261;
			foreach (char c in name ?? "") h = (h ^ c) * 16777619;
			return (int)h;
		}
		public double GetTime() { return time; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { shortNameHash = stateHash, normalizedTime = time }; }
		public void Play(int stateNameHash, int layer, float normalizedTime) { stateHash = stateNameHash; if (!float.IsNegativeInfinity(normalizedTime)) time = normalizedTime; }
		public void Update(float deltaTime) { time += deltaTime; }
		public void Rebind() { parameters.Clear(); stateHash = 0; time = 0; }
		public void SetBool(string name, bool value) { parameters[name] = value; }
	}

	public abstract class StateMachineBehaviour : ScriptableObject {
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller) { }
	}

	public sealed class AnimationClip : Object {
		// No curves here: sampling changes nothing.
		public void SampleAnimation(GameObject go, float time) { }
	}

	public sealed class AnimationState {
		public float time { get; set; }
		public bool enabled { get; set; }
	}

	// Legacy animation: one state per clip (the default clip), keyed by the clip's name.
	public sealed class Animation : Behaviour {
		Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public AnimationClip clip { get; set; }
		public AnimationState this[string name] {
			get {
				AnimationState s;
				if (!states.TryGetValue(name, out s) && clip != null && clip.name == name) states[name] = s = new AnimationState();
				return s;
			}
		}
		public bool Play(string animation) {
			AnimationState s = this[animation];
			if (s == null) return false;
			foreach (AnimationState o in states.Values) o.enabled = false;
			s.enabled = true;
			return true;
		}
		public void Rewind(string animation) { AnimationState s = this[animation]; if (s != null) s.time = 0; }
		public void Stop() { foreach (AnimationState s in states.Values) { s.enabled = false; s.time = 0; } }
	}
}
