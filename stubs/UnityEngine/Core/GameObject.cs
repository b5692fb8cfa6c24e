// Part of the Unity engine stand-in: GameObject, Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal List<Component> comps = new List<Component>();
		internal Transform tr;
		internal bool live, selfActive = true;
		public int layer;
		/// <summary>
		/// Any string is accepted as a tag here, whereas Unity throws when a tag that is not
		/// defined is assigned.
		/// </summary>
		public string tag = "Untagged";

		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool live) {
			this.name = name;
			tr = (Transform)Engine.NewComponent(typeof(Transform), this);
			if (live) Engine.GoLive(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return tr; } }
		public bool activeSelf { get { return selfActive; } }
		public bool activeInHierarchy { get { return selfActive && !destroyed && (tr.parentT == null || tr.parentT.go.activeInHierarchy); } }

		public void SetActive(bool value) {
			if (value == selfActive) return;
			selfActive = value;
			Engine.Refresh(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			if (type == typeof(RectTransform)) return Transform.MakeRect(this);
			Component c = Engine.NewComponent(type, this);
			if (live) Engine.Enter(c);
			return c;
		}

		internal Component GetComp(Type t) {
			foreach (Component c in comps) if (t.IsInstanceOfType(c) && c.Alive) return c;
			return null;
		}
		public T GetComponent<T>() {
			foreach (Component c in comps) if (c is T t && c.Alive) return t;
			return default(T);
		}
		public T GetComponentInChildren<T>() {
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) {
			var list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}
		static void Collect<T>(GameObject go, bool inactive, List<T> list) {
			if (!inactive && !go.activeInHierarchy) return;
			foreach (Component c in go.comps) if (c is T t && c.Alive) list.Add(t);
			foreach (Transform ch in go.tr.children) Collect(ch.go, inactive, list);
		}
		public T GetComponentInParent<T>() {
			for (Transform t = tr; t != null; t = t.parentT) {
				if (!t.go.activeInHierarchy) continue;
				T c = t.go.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		public static GameObject Find(string name) {
			// Only the exact object name is matched here, whereas Unity also treats a name
			// containing '/' as a path through the hierarchy.
			foreach (GameObject go in Engine.objects) if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null); }
		/// <summary>
		/// When no component has the method, nothing happens here, whereas Unity's default
		/// SendMessage logs an error for a message that has no receiver.
		/// </summary>
		public void SendMessage(string methodName, object value) {
			if (!activeInHierarchy) return;
			foreach (Component c in comps.ToArray()) if (c is MonoBehaviour mb && c.Alive) Engine.Send(mb, methodName, value);
		}
	}

	public class Component : Object {
		internal GameObject go;
		internal override bool Alive { get { return !destroyed && go != null; } }
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go == null ? null : go.tr; } }
		public override string name { get { return go == null ? base.name : go.name; } set { if (go == null) base.name = value; else go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }

		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		public void SendMessage(string methodName) { go.SendMessage(methodName, null); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
	}

	public class Behaviour : Component {
		internal bool isEnabled = true;
		public bool enabled {
			get { return isEnabled; }
			set {
				if (value == isEnabled) return;
				isEnabled = value;
				if (this is MonoBehaviour mb && go != null && go.live) Engine.UpdateState(mb);
			}
		}
		public bool isActiveAndEnabled { get { return isEnabled && go != null && go.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started, running;
		internal List<Coroutine> routines = new List<Coroutine>();

		public MonoBehaviour() {
			if (!Engine.creating) Debug.LogWarning("You are trying to create a MonoBehaviour using the 'new' keyword. This is not allowed. MonoBehaviours can only be added using AddComponent().");
		}

		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine) {
			if (go == null || !go.live || !go.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			routines.Add(c);
			Engine.routines.Add(c);
			c.Advance();
			return c;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
		public void StopAllCoroutines() { foreach (Coroutine c in routines.ToArray()) c.Stop(); }
	}
}
