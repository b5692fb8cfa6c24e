// Part of the Unity engine stand-in: Transform (hierarchy, local and world TRS) and RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Transform : Component, IEnumerable {
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();
		internal Vector3 lp, ls = new Vector3(1, 1, 1);
		internal Quaternion lr = Quaternion.identity;

		/// <summary>
		/// Read-only in this stub, while Unity's Transform.parent also has a setter; reparenting
		/// goes through SetParent here.
		/// </summary>
		public Transform parent { get { return parentT; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public Transform Find(string path) {
			Transform t = this;
			foreach (string part in path.Split('/')) {
				Transform next = null;
				foreach (Transform c in t.children) if (c.go.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays) {
			if ((object)p == parentT) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			if (parentT != null) parentT.children.Remove(this);
			parentT = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				localScale = p == null ? scale : Div(scale, p.lossyScale);
			}
			if (go.live) Engine.Refresh(go);
		}

		internal virtual Vector3 GetLocalPosition() { return lp; }
		internal virtual void SetLocalPosition(Vector3 v) { lp = v; }
		public Vector3 localPosition { get { return GetLocalPosition(); } set { SetLocalPosition(value); } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }
		public Vector3 position {
			get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
			set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentT == null ? lr : Mul(parentT.rotation, lr); }
			set { lr = parentT == null ? value : Mul(Inv(parentT.rotation), value); }
		}
		/// <summary>
		/// Internal in this stub, while Unity exposes lossyScale publicly.
		/// </summary>
		internal Vector3 lossyScale { get { return parentT == null ? ls : Scale(parentT.lossyScale, ls); } }
		public Vector3 forward { get { return Rot(rotation, new Vector3(0, 0, 1)); } set { rotation = Quaternion.LookRotation(value); } }

		public Vector3 TransformPoint(Vector3 v) {
			Vector3 p = localPosition + Rot(lr, Scale(ls, v));
			return parentT == null ? p : parentT.TransformPoint(p);
		}
		/// <summary>
		/// Internal in this stub, while Unity's InverseTransformPoint is public.
		/// </summary>
		internal Vector3 InverseTransformPoint(Vector3 v) {
			if (parentT != null) v = parentT.InverseTransformPoint(v);
			return Div(Rot(Inv(lr), v - localPosition), ls);
		}
		public Vector3 TransformVector(Vector3 v) {
			Vector3 r = Rot(lr, Scale(ls, v));
			return parentT == null ? r : parentT.TransformVector(r);
		}
		public void Rotate(Vector3 eulers) { lr = Mul(lr, Quaternion.Euler(eulers)); }
		public void Rotate(Vector3 axis, float angle) { lr = Mul(lr, Quaternion.AngleAxis(angle, axis)); }
		public void LookAt(Transform target) { LookAt(target, new Vector3(0, 1, 0)); }
		public void LookAt(Transform target, Vector3 worldUp) {
			Vector3 d = target.position - position;
			if (d.x != 0 || d.y != 0 || d.z != 0) rotation = Quaternion.LookRotation(d, worldUp);
		}

		internal virtual void CopyLocal(Transform s) { lp = s.lp; lr = s.lr; ls = s.ls; }

		// Replaces the plain Transform of a GameObject by a RectTransform (AddComponent<RectTransform>).
		internal static RectTransform MakeRect(GameObject g) {
			if (g.tr is RectTransform have) return have;
			Transform old = g.tr;
			var rt = (RectTransform)Engine.NewComponent(typeof(RectTransform), g);
			g.comps.Remove(rt);
			g.comps[g.comps.IndexOf(old)] = rt;
			rt.CopyLocal(old);
			rt.parentT = old.parentT;
			if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
			rt.children = old.children;
			foreach (Transform c in rt.children) c.parentT = rt;
			rt.localPosition = old.lp;
			old.children = new List<Transform>();
			old.destroyed = true;
			g.tr = rt;
			return rt;
		}

		internal static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		internal static Vector3 Div(Vector3 a, Vector3 b) { return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z); }
		internal static Quaternion Inv(Quaternion q) { return new Quaternion { x = -q.x, y = -q.y, z = -q.z, w = q.w }; }
		internal static Quaternion Mul(Quaternion a, Quaternion b) {
			return new Quaternion {
				x = a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				y = a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				z = a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				w = a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z
			};
		}
		internal static Vector3 Rot(Quaternion q, Vector3 v) {
			float x = q.x * 2f, y = q.y * 2f, z = q.z * 2f;
			float xx = q.x * x, yy = q.y * y, zz = q.z * z, xy = q.x * y, xz = q.x * z, yz = q.y * z, wx = q.w * x, wy = q.w * y, wz = q.w * z;
			return new Vector3((1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
				(xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
				(xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
		}
	}

	public sealed class RectTransform : Transform {
		internal Vector2 ap, sd = new Vector2(100, 100), amin = new Vector2(0.5f, 0.5f), amax = new Vector2(0.5f, 0.5f), pv = new Vector2(0.5f, 0.5f);

		public Vector2 anchoredPosition { get { return ap; } set { ap = value; } }
		public Vector2 sizeDelta { get { return sd; } set { sd = value; } }
		public Vector2 anchorMin { get { return amin; } set { amin = value; } }
		public Vector2 anchorMax { get { return amax; } set { amax = value; } }
		public Vector2 pivot { get { return pv; } set { pv = value; } }
		public Vector2 offsetMin {
			get { return new Vector2(ap.x - sd.x * pv.x, ap.y - sd.y * pv.y); }
			set {
				Vector2 o = new Vector2(value.x - offsetMin.x, value.y - offsetMin.y);
				sd = new Vector2(sd.x - o.x, sd.y - o.y);
				ap = new Vector2(ap.x + o.x * (1 - pv.x), ap.y + o.y * (1 - pv.y));
			}
		}
		public Vector2 offsetMax {
			get { return new Vector2(ap.x + sd.x * (1 - pv.x), ap.y + sd.y * (1 - pv.y)); }
			set {
				Vector2 o = new Vector2(value.x - offsetMax.x, value.y - offsetMax.y);
				sd = new Vector2(sd.x + o.x, sd.y + o.y);
				ap = new Vector2(ap.x + o.x * pv.x, ap.y + o.y * pv.y);
			}
		}
		public Rect rect {
			get {
				float w = sd.x, h = sd.y;
				if (parentT is RectTransform p) { Rect pr = p.rect; w += pr.width * (amax.x - amin.x); h += pr.height * (amax.y - amin.y); }
				return new Rect(-pv.x * w, -pv.y * h, w, h);
			}
		}
		Vector2 AnchorRef() {
			if (!(parentT is RectTransform p)) return new Vector2(0, 0);
			Rect pr = p.rect;
			return new Vector2(pr.x + pr.width * (amin.x + (amax.x - amin.x) * pv.x), pr.y + pr.height * (amin.y + (amax.y - amin.y) * pv.y));
		}
		internal override Vector3 GetLocalPosition() { Vector2 r = AnchorRef(); return new Vector3(r.x + ap.x, r.y + ap.y, lp.z); }
		internal override void SetLocalPosition(Vector3 v) { Vector2 r = AnchorRef(); ap = new Vector2(v.x - r.x, v.y - r.y); lp = new Vector3(0, 0, v.z); }
		internal override void CopyLocal(Transform s) {
			base.CopyLocal(s);
			if (s is RectTransform r) { ap = r.ap; sd = r.sd; amin = r.amin; amax = r.amax; pv = r.pv; }
		}

		public void GetWorldCorners(Vector3[] fourCornersArray) {
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0));
			fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0));
			fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0));
			fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0));
		}
	}
}
