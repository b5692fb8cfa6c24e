/*
 * Fills one carousel item from string data and relays its pointer events to the owning carousel,
 * so dragging an item scrolls the whole row. InitWithData must run first, because every handler
 * uses the stored carousel. On release, the item chooses between a one-item swipe and the
 * carousel's own release snapping. A tap that was not a drag scrolls to the item and posts its
 * name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class CarouselItemBase : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerClickHandler {
    public GameObject label;
    public GameObject coverImage;

    public CarouselBase carousel;
    public Dictionary<string, object> itemData;
    /// <summary>
    /// Zero-based index read from the "order" entry; layout places the item at this index, and a
    /// tap scrolls to it.
    /// </summary>
    public int position;

    public string name;

    private bool isDragging;
    private Vector2 pointStart;
    private Vector2 pointEnd;

    public virtual void InitWithData(Dictionary<string, string> data, CarouselBase carousel) {
        if (data != null) {
            string labelValue;
            if (!data.TryGetValue("label", out labelValue)) {
                labelValue = "No Label";
            }

            Text labelText = label.GetComponent<Text>();
            labelText.text = labelValue;

            string posValue;
            if (data.TryGetValue("order", out posValue)) {
                // int.Parse throws a FormatException when the value is not an integer.
                position = int.Parse(posValue);
            } else {
                position = 0;
            }

            string nameValue;
            if (data.TryGetValue("name", out nameValue)) {
                name = nameValue;
            } else {
                name = "No Name Set";
            }
        }

        this.carousel = carousel;
    }

    public virtual void UpdateStyle(float scale, float alpha) {
        RectTransform rect = gameObject.GetComponent<RectTransform>();
        rect.localScale = new Vector3(scale, scale, 1f);
        gameObject.GetComponent<CanvasRenderer>().SetAlpha(alpha);
    }

    public virtual void OnBeginDrag(PointerEventData eventData) {
        isDragging = true;
        ExecuteEvents.ExecuteHierarchy<IBeginDragHandler>(carousel.gameObject, eventData, ExecuteEvents.beginDragHandler);
    }

    public virtual void OnDrag(PointerEventData eventData) {
        ExecuteEvents.ExecuteHierarchy<IDragHandler>(carousel.gameObject, eventData, ExecuteEvents.dragHandler);
    }

    /// <summary>
    /// With swipe support, horizontal travel since the press that lies strictly between
    /// swipeDeltaMin and swipeDeltaMax steps one item in that direction. Shorter or longer drags
    /// fall back to OnPointerUp, which snaps by speed.
    /// </summary>
    public virtual void OnEndDrag(PointerEventData eventData) {
        pointEnd = eventData.position;
        ExecuteEvents.ExecuteHierarchy(carousel.gameObject, eventData, ExecuteEvents.endDragHandler);
        if (carousel.hasSwipeSupport) {
            Vector2 deltaPoint = pointEnd - pointStart;
            float deltaX = deltaPoint.x;
            float deltaXAbs = Mathf.Abs(deltaX);

            if (deltaXAbs > carousel.swipeDeltaMin && deltaXAbs < carousel.swipeDeltaMax) {
                carousel.ForceSwipe(deltaX);
            } else {
                carousel.OnPointerUp(eventData);
            }
        } else {
            carousel.OnPointerUp(eventData);
        }

    }

    public virtual void OnPointerDown(PointerEventData eventData) {
        isDragging = false;
        pointStart = eventData.position;
        ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(carousel.gameObject, eventData, ExecuteEvents.pointerDownHandler);
    }

    /// <summary>
    /// isDragging is reset on each press and set by a begin-drag, so only a press with no drag
    /// counts as a tap.
    /// </summary>
    public virtual void OnPointerClick(PointerEventData eventData) {
        Debug.Log("Item OnPointerClick");
        if (!isDragging) {
            OnItemClick();
        }
    }

    public virtual void OnItemClick() {
        carousel.ScrollToItem(position);
        NotificationCenter.DefaultCenter.PostNotification(this, "HandleCarouselSelectionWithName", name);
    }
}
