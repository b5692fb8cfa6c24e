// Part of the Unity engine stand-in: UnityEvents, the event-system handlers and dispatch, and the UI components (plain state, ScrollRect with Unity's scrolling rules).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase {
		internal readonly List<Delegate> listeners = new List<Delegate>();
		// Persistent calls, as a scene or prefab wires them (target, method name): kept by Instantiate, called before the listeners.
		internal readonly List<KeyValuePair<Object, string>> calls = new List<KeyValuePair<Object, string>>();
		internal void InvokeCalls() {
			foreach (var c in calls.ToArray()) if (c.Key != null) c.Key.GetType().GetMethod(c.Value, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(c.Key, null);
		}
	}

	// Listeners are called in the order added; a listener added during Invoke waits for the next one.
	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void Invoke() { InvokeCalls(); foreach (Delegate d in listeners.ToArray()) ((UnityAction)d)(); }
	}

	public abstract class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		/// <summary>
		/// Persistent calls are not run here, unlike the UnityEvent above and unlike Unity, where a
		/// generic event also invokes its scene-wired calls before the runtime listeners.
		/// </summary>
		public void Invoke(T0 arg0) { foreach (Delegate d in listeners.ToArray()) ((UnityAction<T0>)d)(arg0); }
	}
}

namespace UnityEngine.EventSystems {
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public class BaseEventData { }

	public class PointerEventData : BaseEventData {
		public Vector2 position { get; set; }
		public bool dragging { get; set; }
		public PointerEventData() { }
	}

	public static class ExecuteEvents {
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
		public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return (h, e) => h.OnPointerDown((PointerEventData)e); } }
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return (h, e) => h.OnPointerClick((PointerEventData)e); } }
		public static EventFunction<IBeginDragHandler> beginDragHandler { get { return (h, e) => h.OnBeginDrag((PointerEventData)e); } }
		public static EventFunction<IDragHandler> dragHandler { get { return (h, e) => h.OnDrag((PointerEventData)e); } }
		public static EventFunction<IEndDragHandler> endDragHandler { get { return (h, e) => h.OnEndDrag((PointerEventData)e); } }

		// Calls the handler on each active, enabled component of target implementing T; true when there was one.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
			if (target == null || !target.activeInHierarchy) return false;
			List<T> handlers = new List<T>();
			foreach (Component c in target.comps.ToArray()) {
				Behaviour b = c as Behaviour;
				if (c is T && c && (b == null || b.enabled)) handlers.Add((T)(object)c);
			}
			// A handler that throws here stops the handlers after it, and the exception reaches
			// the caller; Unity catches each handler's exception, logs it and goes on to the next
			// handler.
			foreach (T h in handlers) functor(h, eventData);
			return handlers.Count > 0;
		}

		// The first object from root up the parent chain that handles the event, or null.
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler {
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
				if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
			return null;
		}
	}

	public abstract class UIBehaviour : MonoBehaviour {
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public abstract class BaseRaycaster : UIBehaviour { }
}

namespace UnityEngine.UI {
	public abstract class Graphic : UIBehaviour {
		public Color color { get; set; } = Color.white;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic {
		Sprite overrideSpr;
		public Sprite sprite { get; set; }
		public Sprite overrideSprite { get { return overrideSpr != null ? overrideSpr : sprite; } set { overrideSpr = value; } }
		// Size of the shown sprite in pixels (100 pixels per unit on a reference canvas of 100).
		public void SetNativeSize() {
			Sprite s = overrideSprite;
			// Only sizeDelta is set; Unity's SetNativeSize first sets anchorMax to anchorMin, so
			// stretched anchors collapse before the size is applied.
			if (s != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
		}
	}

	public class RawImage : MaskableGraphic {
		public Texture texture { get; set; }
	}

	public class Text : MaskableGraphic {
		public string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; }
		/// <summary>
		/// Empty in this stub; in Unity this marks the text for a rebuild after its font texture
		/// changes.
		/// </summary>
		public void FontTextureChanged() { }
	}

	public class Selectable : UIBehaviour {
		public bool interactable { get; set; } = true;
		public Graphic targetGraphic { get; set; }
		public Image image { get { return (targetGraphic != null ? targetGraphic : GetComponent<Graphic>()) as Image; } }
	}

	public class Button : Selectable, IPointerClickHandler {
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
		/// <summary>
		/// No mouse-button check here; Unity ignores clicks that are not the left button, and its
		/// interactable test also takes parent CanvasGroups into account.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && interactable) onClick.Invoke(); }
	}

	public class Dropdown : Selectable {
		public class OptionData {
			public string text { get; set; }
			public OptionData(string text) { this.text = text; }
		}
		public class DropdownEvent : UnityEvent<int> { }
		int val;
		public Text captionText { get; set; }
		public List<OptionData> options { get; } = new List<OptionData>();
		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
		// As Unity: clamped to the options, the caption refreshed, the listeners told; no change when equal or empty.
		public int value {
			get { return val; }
			set {
				if (value == val || options.Count == 0) return;
				val = Mathf.Clamp(value, 0, options.Count - 1);
				RefreshShownValue();
				onValueChanged.Invoke(val);
			}
		}
		public void RefreshShownValue() { if (captionText != null) captionText.text = options.Count > 0 ? options[Mathf.Clamp(val, 0, options.Count - 1)].text : ""; }
		public void AddOptions(List<OptionData> list) { options.AddRange(list); RefreshShownValue(); }
		public void ClearOptions() { options.Clear(); val = 0; RefreshShownValue(); }
	}

	public class GraphicRaycaster : BaseRaycaster { }

	// Unity's ScrollRect rules (elastic movement): content bounds in the viewport's space, elastic edges, inertia, onValueChanged from LateUpdate when the content moved.
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
		public class ScrollRectEvent : UnityEvent<Vector2> { }
		public RectTransform content { get; set; }
		public bool vertical { get; set; } = true;
		public float elasticity { get; set; } = 0.1f;
		public float decelerationRate { get; set; } = 0.135f;
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
		protected Bounds m_ContentBounds, m_ViewBounds;
		protected Vector2 m_ContentStartPosition, m_PointerStartLocalCursor, m_Velocity, m_PrevPosition;
		protected bool m_Dragging;
		Bounds prevContentBounds, prevViewBounds;

		public Vector2 velocity { get { return m_Velocity; } }
		protected RectTransform viewRect { get { return transform as RectTransform; } }
		public virtual void StopMovement() { m_Velocity = Vector2.zero; }

		public Vector2 normalizedPosition {
			get { return new Vector2(horizontalNormalizedPosition, GetNormalizedPosition(1)); }
			set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
		}
		public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }

		static float Axis(Vector3 v, int axis) { return axis == 0 ? v.x : v.y; }
		float GetNormalizedPosition(int axis) {
			UpdateBounds();
			float cMin = Axis(m_ContentBounds.min, axis), vMin = Axis(m_ViewBounds.min, axis), hidden = Axis(m_ContentBounds.size, axis) - Axis(m_ViewBounds.size, axis);
			if (hidden <= 0) return vMin > cMin ? 1 : 0;
			return (vMin - cMin) / hidden;
		}
		protected virtual void SetNormalizedPosition(float value, int axis) {
			if (content == null) return;
			UpdateBounds();
			float hidden = Axis(m_ContentBounds.size, axis) - Axis(m_ViewBounds.size, axis);
			float contentMin = Axis(m_ViewBounds.min, axis) - value * hidden;
			Vector3 p = content.localPosition;
			float np = Axis(p, axis) + contentMin - Axis(m_ContentBounds.min, axis);
			if (Mathf.Abs(Axis(p, axis) - np) > 0.01f) {
				if (axis == 0) { p.x = np; m_Velocity.x = 0; } else { p.y = np; m_Velocity.y = 0; }
				content.localPosition = p;
				UpdateBounds();
			}
		}

		// Content rectangle in the viewport's space (its parent's space when the viewport is that parent).
		protected void UpdateBounds() {
			RectTransform view = viewRect;
			if (view == null) return;
			Rect vr = view.rect;
			m_ViewBounds = new Bounds(new Vector3(vr.center.x, vr.center.y), new Vector3(vr.width, vr.height));
			if (content == null) { m_ContentBounds = new Bounds(); return; }
			// The second branch subtracts world positions, which ignores the viewport's rotation
			// and scale; Unity transforms the content's world corners into the viewport's local
			// space.
			Vector3 origin = content.parent == view ? content.localPosition : content.position - view.position;
			Rect cr = content.rect;
			Vector3 s = content.localScale;
			Vector3 size = new Vector3(cr.width * s.x, cr.height * s.y), min = origin + new Vector3(cr.x * s.x, cr.y * s.y);
			Vector3 center = min + size * 0.5f;
			if (size.x < vr.width) { center.x -= (vr.width - size.x) * (content.pivot.x - 0.5f); size.x = vr.width; }
			if (size.y < vr.height) { center.y -= (vr.height - size.y) * (content.pivot.y - 0.5f); size.y = vr.height; }
			m_ContentBounds = new Bounds(center, size);
		}

		Vector2 CalculateOffset(Vector2 delta) {
			Vector2 offset = Vector2.zero;
			Vector3 min = m_ContentBounds.min, max = m_ContentBounds.max, vmin = m_ViewBounds.min, vmax = m_ViewBounds.max;
			min.x += delta.x; max.x += delta.x;
			if (min.x > vmin.x) offset.x = vmin.x - min.x; else if (max.x < vmax.x) offset.x = vmax.x - max.x;
			if (vertical) {
				min.y += delta.y; max.y += delta.y;
				if (max.y < vmax.y) offset.y = vmax.y - max.y; else if (min.y > vmin.y) offset.y = vmin.y - min.y;
			}
			return offset;
		}
		static float RubberDelta(float over, float viewSize) { return (1 - 1 / (Mathf.Abs(over) * 0.55f / viewSize + 1)) * viewSize * Math.Sign(over); }

		protected virtual void SetContentAnchoredPosition(Vector2 position) {
			Vector2 cur = content.anchoredPosition;
			if (!vertical) position.y = cur.y;
			if (position.x != cur.x || position.y != cur.y) { content.anchoredPosition = position; UpdateBounds(); }
		}

		public virtual void OnBeginDrag(PointerEventData eventData) {
			if (!IsActive() || content == null) return;
			UpdateBounds();
			// The screen position is stored as it is; Unity first converts it to the viewport's
			// local space, so a drag here moves the content by screen pixels.
			m_PointerStartLocalCursor = eventData.position;
			m_ContentStartPosition = content.anchoredPosition;
			m_Dragging = true;
		}
		public virtual void OnDrag(PointerEventData eventData) {
			if (!IsActive() || content == null) return;
			UpdateBounds();
			Vector2 position = m_ContentStartPosition + (eventData.position - m_PointerStartLocalCursor);
			Vector2 offset = CalculateOffset(position - content.anchoredPosition);
			position += offset;
			if (offset.x != 0) position.x -= RubberDelta(offset.x, m_ViewBounds.size.x);
			if (offset.y != 0) position.y -= RubberDelta(offset.y, m_ViewBounds.size.y);
			SetContentAnchoredPosition(position);
		}
		public virtual void OnEndDrag(PointerEventData eventData) { m_Dragging = false; }

		protected virtual void LateUpdate() {
			if (content == null) return;
			UpdateBounds();
			// Scaled time is used here; Unity's ScrollRect uses Time.unscaledDeltaTime, so it
			// keeps scrolling when timeScale is 0, while this one stops.
			float dt = Time.deltaTime;
			Vector2 offset = CalculateOffset(Vector2.zero);
			if (!m_Dragging && dt > 0 && (offset.x != 0 || offset.y != 0 || m_Velocity.x != 0 || m_Velocity.y != 0)) {
				Vector2 position = content.anchoredPosition;
				for (int axis = 0; axis < 2; axis++) {
					float p = axis == 0 ? position.x : position.y, v = axis == 0 ? m_Velocity.x : m_Velocity.y, o = axis == 0 ? offset.x : offset.y;
					if (o != 0) p = SmoothDamp(p, p + o, ref v, elasticity, dt);
					else { v *= (float)Math.Pow(decelerationRate, dt); if (Mathf.Abs(v) < 1) v = 0; p += v * dt; }
					if (axis == 0) { position.x = p; m_Velocity.x = v; } else { position.y = p; m_Velocity.y = v; }
				}
				SetContentAnchoredPosition(position);
			}
			if (m_Dragging && dt > 0) {
				Vector2 newVelocity = (content.anchoredPosition - m_PrevPosition) / dt;
				m_Velocity = m_Velocity + (newVelocity - m_Velocity) * Mathf.Clamp01(dt * 10);
			}
			Vector2 now = content.anchoredPosition;
			if (now.x != m_PrevPosition.x || now.y != m_PrevPosition.y || !Same(m_ContentBounds, prevContentBounds) || !Same(m_ViewBounds, prevViewBounds)) {
				onValueChanged.Invoke(normalizedPosition);
				m_PrevPosition = content.anchoredPosition; prevContentBounds = m_ContentBounds; prevViewBounds = m_ViewBounds;
			}
		}
		static bool Same(Bounds a, Bounds b) { return a.center.x == b.center.x && a.center.y == b.center.y && a.size.x == b.size.x && a.size.y == b.size.y; }
		// Unity's Mathf.SmoothDamp with no speed limit.
		static float SmoothDamp(float current, float target, ref float velocity, float smoothTime, float dt) {
			smoothTime = Mathf.Max(0.0001f, smoothTime);
			float omega = 2 / smoothTime, x = omega * dt, exp = 1 / (1 + x + 0.48f * x * x + 0.235f * x * x * x);
			float change = current - target, temp = (velocity + omega * change) * dt;
			velocity = (velocity - omega * temp) * exp;
			float output = target + (change + temp) * exp;
			if (target - current > 0 == output > target) { output = target; velocity = 0; }
			return output;
		}
	}
}
