/*
 * The carousels' ScrollRect: a drag moves the content by dragSensitivity times the finger's
 * movement. Setting changedSensitivity (after the sensitivity changes, or after a carousel shifts
 * its content to loop) makes the next drag step continue from where the content now is, so it does
 * not jump. m_PrevPosition, from which the drag velocity is measured, is open to the carousels for
 * the same shift.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomScrollRect : ScrollRect
{
	public float dragSensitivity = 1f;
	public bool changedSensitivity;
	private Vector2 lastPointer;

	public new Vector2 m_PrevPosition {
		get { return base.m_PrevPosition; }
		set { base.m_PrevPosition = value; }
	}

	public override void OnBeginDrag(PointerEventData eventData) {
		base.OnBeginDrag(eventData);
		lastPointer = eventData.position;
		changedSensitivity = false;
	}

	public override void OnDrag(PointerEventData eventData) {
		if (changedSensitivity) {
			m_PointerStartLocalCursor = lastPointer;
			m_ContentStartPosition = content.anchoredPosition;
			changedSensitivity = false;
		}
		lastPointer = eventData.position;
		PointerEventData scaled = new PointerEventData();
		scaled.position = m_PointerStartLocalCursor + (eventData.position - m_PointerStartLocalCursor) * dragSensitivity;
		base.OnDrag(scaled);
	}
}
