// Part of the Unity engine stand-in: UnityEngine.Object (null semantics, Destroy, Find) and the script attributes.
using System;

namespace UnityEngine {
	public partial class Object {
		static int nextId;
		internal int id;
		string objName;
		internal bool destroyed, pendingDestroy;

		public Object() { InitObject(); }
		internal void InitObject() { id = ++nextId; }

		public virtual string name { get { return objName; } set { objName = value; } }
		internal virtual bool Alive { get { return !destroyed; } }

		public static bool operator ==(Object a, Object b) {
			if ((object)a == (object)b) return true;
			bool la = (object)a != null && a.Alive, lb = (object)b != null && b.Alive;
			if (!la && !lb) return true;
			return false;
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return (object)o != null && o.Alive; }
		public override bool Equals(object o) { return this == (o as Object) && (o == null || o is Object); }
		public override int GetHashCode() { return id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) {
			if (!obj || obj.pendingDestroy) return;
			obj.pendingDestroy = true;
			Engine.destroyQueue.Add(obj);
		}
		/// <summary>
		/// The body is empty here, so nothing is kept across scene loads as Unity would keep it.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		public static T FindObjectOfType<T>() where T : Object {
			foreach (GameObject go in Engine.objects.ToArray()) {
				if (!go || !go.activeInHierarchy) continue;
				foreach (Component c in go.comps) if (c is T t && c.Alive) return t;
			}
			return null;
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	public abstract class PropertyAttribute : Attribute { }
	public sealed class RangeAttribute : PropertyAttribute {
		public RangeAttribute(float min, float max) { }
	}
	public class HeaderAttribute : PropertyAttribute {
		public HeaderAttribute(string header) { }
	}
	public class TooltipAttribute : PropertyAttribute {
		public TooltipAttribute(string tooltip) { }
	}
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		/// <summary>
		/// The argument is ignored: AddComponent adds no required components here, whereas Unity
		/// adds them automatically.
		/// </summary>
		public RequireComponent(Type requiredComponent) { }
	}
	public sealed class ContextMenu : Attribute {
		public ContextMenu(string itemName) { }
	}
	public sealed class ExecuteInEditMode : Attribute { }
}
