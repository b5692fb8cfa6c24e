/*
 * Forwards drag and press events to the parent's hierarchy, so a touch that lands on a button
 * inside the carousel still scrolls it. A click is passed on only if no drag began since the last
 * press; each press clears isDragging and any drag event sets it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

//Just passes through to the parent carousel
public class CarouselButton : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerClickHandler {
    private bool isDragging;
    private Vector2 lastPos;
    private float dragThreshold = 0.005f;

    public void OnBeginDrag(PointerEventData eventData) {
        isDragging = true;
        ExecuteEvents.ExecuteHierarchy<IBeginDragHandler>(gameObject.transform.parent.gameObject, eventData, ExecuteEvents.beginDragHandler);
    }

    public void OnDrag(PointerEventData eventData) {
        isDragging = true;
        ExecuteEvents.ExecuteHierarchy<IDragHandler>(gameObject.transform.parent.gameObject, eventData, ExecuteEvents.dragHandler);
    }

    public void OnEndDrag(PointerEventData eventData) {
        ExecuteEvents.ExecuteHierarchy<IEndDragHandler>(gameObject.transform.parent.gameObject, eventData, ExecuteEvents.endDragHandler);
    }

    public void OnPointerDown(PointerEventData eventData) {
        isDragging = false;
        lastPos = eventData.position;
        ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(gameObject.transform.parent.gameObject, eventData, ExecuteEvents.pointerDownHandler);
    }

    public void OnPointerClick(PointerEventData eventData) {
        float deltaX = lastPos.x - eventData.position.x;
        float deltaY = lastPos.y - eventData.position.y;
        // eventData.dragging covers drags the EventSystem tracked, and isDragging also catches
        // drag events that reached this object.
        if (!eventData.dragging && !isDragging) {
            ExecuteEvents.ExecuteHierarchy<IPointerClickHandler>(gameObject.transform.parent.gameObject, eventData, ExecuteEvents.pointerClickHandler);
        }
    }
}
