// Tests of the engine stand-in's rules the scripts depend on: null after Destroy, Start order, coroutines, end-of-frame Destroy, Instantiate references.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class EngineTests {
	public static List<string> Log = new List<string>();

	class Probe : MonoBehaviour {
		public int updates;
		void Start() { Log.Add("Start " + updates); }
		void Update() { updates++; }
		void OnDestroy() { Log.Add("OnDestroy"); }
	}

	class CoStart : MonoBehaviour {
		IEnumerator Start() {
			Log.Add("start " + Time.frameCount);
			yield return null;
			Log.Add("resumed " + Time.frameCount);
		}
	}

	class Nested : MonoBehaviour {
		public IEnumerator Outer() {
			Log.Add("outer begin");
			yield return StartCoroutine(Inner());
			Log.Add("outer end " + Time.frameCount);
		}
		IEnumerator Inner() {
			yield return new WaitForSeconds(1);
			Log.Add("inner end " + Time.frameCount);
		}
	}

	class Killer : MonoBehaviour {
		public GameObject target;
		void Update() { if (target != null) { Destroy(target); Log.Add("destroy called, null: " + (target == null)); } }
		void LateUpdate() { if (Log.Count > 0 && Log.Count < 2) Log.Add("late, null: " + (target == null)); }
	}

	public class Holder : MonoBehaviour {
		public GameObject child;
		public Holder self;
		public List<Transform> parts = new List<Transform>();
		public GameObject outside;
	}

	public EngineTests() {
		string dir = Path.Combine(Path.GetTempPath(), "enginetests-" + System.Guid.NewGuid().ToString("N"));
		Engine.Reset(dir, dir);
		Log.Clear();
	}

	[Fact]
	public void DestroyedObjectIsNull() {
		var go = new GameObject("a");
		Probe p = go.AddComponent<Probe>();
		Assert.True(go != null && p);
		Object.Destroy(go);
		Engine.Step();
		Assert.True(go == null);
		Assert.True(p == null);
		Assert.False(go);
		Assert.Contains("OnDestroy", Log);
	}

	[Fact]
	public void StartRunsBeforeFirstUpdateAndIEnumeratorStartIsACoroutine() {
		Probe p = new GameObject("p").AddComponent<Probe>();
		new GameObject("c").AddComponent<CoStart>();
		Assert.Equal(0, p.updates);
		Engine.Step();
		Engine.Step();
		Assert.Equal(new[] { "Start 0", "start 1", "resumed 2" }, Log);
		Assert.Equal(2, p.updates);
	}

	[Fact]
	public void NestedStartCoroutineWaitsForTheInnerOne() {
		Nested n = new GameObject("n").AddComponent<Nested>();
		n.StartCoroutine(n.Outer());
		Engine.Run(2);
		Assert.Equal(new[] { "outer begin", "inner end 30", "outer end 30" }, Log);
	}

	[Fact]
	public void DestroyTakesEffectAtTheEndOfTheFrame() {
		Killer k = new GameObject("k").AddComponent<Killer>();
		k.target = new GameObject("t");
		Engine.Step();
		Assert.Equal(new[] { "destroy called, null: False", "late, null: False" }, Log);
		Assert.True(k.target == null);
	}

	[Fact]
	public void InstantiatePointsReferencesInsideTheCopyAtTheCopy() {
		var outside = new GameObject("outside");
		var root = new GameObject("root");
		var child = new GameObject("child");
		child.transform.SetParent(root.transform);
		Holder h = root.AddComponent<Holder>();
		h.child = child; h.self = h; h.outside = outside;
		h.parts.Add(child.transform);
		GameObject copy = Object.Instantiate(root);
		Holder c = copy.GetComponent<Holder>();
		Assert.Equal("root(Clone)", copy.name);
		Assert.True(c.child == copy.transform.Find("child").gameObject);
		Assert.True(c.self == c);
		Assert.True(c.parts[0] == copy.transform.GetChild(0));
		Assert.NotSame(h.parts, c.parts);
		Assert.True(c.outside == outside);
	}
}
