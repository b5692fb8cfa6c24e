using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Takes the CarouselBase class and implements an horizontal
/// carousel, made of items with different sizes.
/// 
/// At the moment the class is implemented to receive a list of
/// string as items.
/// </summary>
public class CustomCarousel : CarouselBase {

    //==========
    #region Properties

    private enum CarouselState { IDLE, MOVING_RIGHT, MOVING_LEFT }

    protected const float SCALE_FACTOR = 0.2f;
    protected const float GAP_BETWEEN_ITEMS = 15f;
    private int prevCount = -1;

    // System that keeps track of what element in the
	// carousel is selected. This is used to select it on click
	protected int selectedItem;
    private int selectedAux;
    private float itemX;

	// our transform
	private RectTransform contentRect;

	// Carousel Items
	protected List<GameObject> goItems;
	protected List<RectTransform> itemsRT;

    private float pointerDownTime;
    private float dynamicTreshold;
    private float thisSensitivity = 1f;
    private bool pointerIsDown;

    private CarouselState state;

    #endregion
    //==========


    //==========
    #region MonoBehaviour

    protected virtual void Awake() {
		contentRect = content.GetComponent<RectTransform>();
		goItems     = new List<GameObject>();
		itemsRT     = new List<RectTransform>();
	}

    private void Update() {
        if (selectedItem == GetItemCount() - 1 || selectedItem == 0) {
            if (!pointerIsDown && HasContentReachedLimits()) {
                scrollRect.StopMovement();
            }
        }
    }

    #endregion
    //==========


    //==========
    #region Protected Methods

    private bool HasContentReachedLimits() {
        if (itemsRT[0].localScale.x >= .999f || itemsRT[GetItemCount() - 1].localScale.x >= .999f)
            return true;

        return false;
    }

    private void LateUpdate() {
        int totalItems = GetItemCount();
        CalculateBarModifier();
        // At LateUpdate so all the items go to position
        FindScrollingDirectionByPosition();
        for (int i = 0; i < totalItems; i++) {
            // go through all child items and update the scale based on which 
            // element is being scrolled to and what element we're dragging towards
            UpdateItemScaleByIndex(FindItemProgression(i), i);
            UpdateItemsPositionByScale();
        }

        for (int i = 0; i < totalItems; i++) {
            Transform itemTransform = content.transform.GetChild(i).gameObject.transform;
            AssignSelectedItem(itemTransform, i);
        }
    }

    /// <summary>
    /// This function returns a value [0, 1] which determines the progression
    /// between the first point and second point.
    /// 
    /// If for example we're trying to reach item 2, and our items are 100 pixels
    /// long, then we want our FindItemProgression to return the value:
    /// 
    /// The position of the content is 100, so 100 - 0 / 200 - 0 = 0.5
    /// This means it is halfway to getting to the second element to the center (whose final
    /// value will be 1.0).
    /// </summary>
    /// <returns>The item progression.</returns>
    /// <param name="item">Item.</param>
    private float FindItemProgression(int item) {
        // what item we're comparing at this point and what 
        // direction we are going towards
        int itemToReach = item;
        switch (state) {
            case CarouselState.IDLE:
                return 0;
            case CarouselState.MOVING_LEFT:
                itemToReach = selectedItem - 1;
                break;
            case CarouselState.MOVING_RIGHT:
                itemToReach = selectedItem + 1;
                break;
        }

        // Using both from and to points, determine where we are between them by using
        // the Mathf.Clamp01 function to determine how much between [0, 1] we've reached
        // so far. If we've reached at least 1.0, meaning at least the position of our
        // to point, we can move on to scaling the elemnent to 100%.
        float from   = GetXCoordinateToItem(itemToReach);
        float to     = GetXCoordinateToItem(selectedItem);
		float xValue = contentRect.anchoredPosition.x;

        float total = from - to;
        if (total == 0) { return 0; }

        xValue = Mathf.Abs(xValue) - Mathf.Abs(to);
        float result = Mathf.Abs(xValue / total);
        result = Mathf.Clamp(result, 0, 1);
        
        return result;
    }

    /// <summary>
    /// Use Mathf.Lerp to return a value [0, 1] which determines the position
    /// between the minimum and maximum scale that the child element should be at.
    /// </summary>
    /// <returns>The item scale.</returns>
    /// <param name="t">Range value [0.0, 1.0].</param>
    private float CalculateItemScale(float t, int item) {
        // if we don't subtract this scale, when the distance between
        // fromValue and toValue is 0, we return result(toValue) 
        // and this applies to all items and not just the selectedItem
        int itemDistance = Mathf.Abs(selectedItem - item);
        float itemDistanceToScale = 1f - (itemDistance * SCALE_FACTOR);
        float toValue = 0;
        switch (state) {
            case CarouselState.MOVING_LEFT:
                toValue = (selectedItem > item) ? itemDistanceToScale + SCALE_FACTOR : itemDistanceToScale - SCALE_FACTOR;
                break;
            case CarouselState.MOVING_RIGHT:
                toValue = (selectedItem >= item) ? itemDistanceToScale - SCALE_FACTOR : itemDistanceToScale + SCALE_FACTOR;
                break;
            default:
                toValue = itemDistanceToScale;
                break;
        }

        // Better to simply set it to zero when we reach the end of the list --- 0 == hide
        if (toValue < 0) { toValue = 0; }

        float result = Mathf.Lerp(itemDistanceToScale, toValue, t);
        if (itemDistanceToScale < -.199f) { return 0f; }
        
        return result;
    }

    //---

    protected virtual void UpdateItemsPositionByScale() { }
    
    private void AssignSelectedItem(Transform itemTransform, int item) {
        float scale = itemTransform.localScale.x;
        if (scale > 0.999f) {
            selectedItem = item;
            scale = 1.0f;
        }
    }

    private void UpdateItemScaleByIndex(float t, int item) {
        float newScale = CalculateItemScale(t, item);
        UpdateItemScale(item, newScale, 1f);
    }

    //---

    public override void OnPointerUp(PointerEventData eventData) {
        pointerIsDown = false;
        float differenceFromTimeUp = Time.time - pointerDownTime;
        float forceApplied         = Mathf.Abs(scrollRect.velocity.x);
        dynamicTreshold            = stoppingTreshold * thisSensitivity;

        if ((differenceFromTimeUp < 0.25f) && forceApplied < dynamicTreshold
            && forceApplied > dynamicTreshold * .1f) {
            scrollRect.StopMovement();
            if (state == CarouselState.MOVING_LEFT) {
                int previousItem = selectedItem - 1;
                if (previousItem < 0) { previousItem = 0; }
                ScrollToItem(previousItem, 0f);
            }
            else {
                int maxItem = GetItemCount() - 1;
                int nextItem = selectedItem + 1;
                if (nextItem > maxItem) { nextItem = maxItem; }
                ScrollToItem(nextItem, 0f);
            }
            return;
        }
        else if (forceApplied <= dynamicTreshold) {
            // are we clicking on the item?
            if (selectedItem == 0 || selectedItem == GetItemCount() - 1) {
                goItems[selectedItem].GetComponent<CarouselItemBase>().OnItemClick();
                return;
            }
        }

        isAutoSnap = true;
    }

    public override void OnPointerDown(PointerEventData eventData) {
        isAutoSnap = false;
        LeanTween.cancel(tweenID);
        pointerDownTime = Time.time;
        pointerIsDown = true;
    }

    /// <summary>
    /// The delegate function calls this function
    /// </summary>
    /// <param name="newPosition">New position.</param>
    protected override void HasMoved(Vector2 newPosition) {

        // First alert the base class that our content has moved
        HasScrolled();

        // Update our items list data until the end of the list
        UpdateItemsForPosition(newPosition);

        // Have we stopped moving? If so, we want to calculate what item
        // should be selected now based on our position

        if (isAutoSnap) {
            float xVel = Mathf.Abs(scrollRect.velocity.x);
            if(xVel <= dynamicTreshold) {
                // are we clicking on the item?
                if (selectedItem == 0 || selectedItem == GetItemCount() - 1) {
                    goItems[selectedItem].GetComponent<CarouselItemBase>().OnItemClick();
                    return;
                }
                else {
                    scrollRect.StopMovement();
                    int nextItem = FindNearestTo(newPosition);
                    ScrollToItem(nextItem, 0f);
                }
            }
        }
    }

    //---

    private void CalculateBarModifier() {
        float stretchMaxRange = 0f;
        float scaleDiff = 0f;
        if (selectedItem == GetItemCount()-1) {
            scaleDiff = GetXCoordinateToItem(selectedItem);
            stretchMaxRange = -scaleDiff;
            scrollRect.content.anchoredPosition = new Vector2(Mathf.Clamp(scrollRect.content.anchoredPosition.x, stretchMaxRange, 100), scrollRect.content.anchoredPosition.y);
        }
        
        float currentSensitivity = scrollRect.dragSensitivity;
        float itemScale          = CalculateItemScale(FindItemProgression(1), 1);
        int totalElements        = 5;

        float dragSensitivity = itemScale * itemWidth + GAP_BETWEEN_ITEMS * totalElements;
        dragSensitivity /= itemWidth + GAP_BETWEEN_ITEMS;

        // *Why .18f? It depends on how many elements you need on screen
        if (itemScale < .19f) { dragSensitivity = .18f; }
        dragSensitivity = Mathf.Clamp(dragSensitivity, .1f, 1f);

        if (dragSensitivity != currentSensitivity) {
            scrollRect.dragSensitivity = dragSensitivity;
            thisSensitivity = dragSensitivity;        
            scrollRect.changedSensitivity = true;
        }
    }

    public override void UpdateItemsForPosition(Vector2 position) {
        // nothing to do in this class
    }

    public override void OnScrollTweenComplete() {
        selectedItem = selectedAux;
    }

    public override float GetXPositionToItem(int item) {
        FindScrollingDirectionByItem(item);
        float totalWidth = GetTotalWidth(0) - itemWidth;

        // we want the middle of the item out X coordinate to be 0, that way the 0,0,0 point on the screen
        // represents the center of the object
        float itemX = CalculateItemX(item);
        selectedAux = item;

        return totalWidth > 0f ? itemX / totalWidth : 0f;
    }

    private float CalculateItemX(int item) {
        int itemCount = GetItemCount();
        return CalculateDestination(item) * scaleMin - (item / itemCount) * itemWidth;
    }
    
    private float GetXCoordinateToItem(int item) {
        if (item < 0) {
            // if we couldn't go to the previous item, just return 0
            return 0f;
        }

        return CalculateItemX(item);
    }

    /// <summary>
    /// Find what direction the content is scrolling through
    /// and store it in state.
    /// </summary>
    /// <param name="item">Item.</param>
    private void FindScrollingDirectionByItem(int item) {
        state = (item < selectedItem) ? CarouselState.MOVING_LEFT
                               : (item > selectedItem) ? CarouselState.MOVING_RIGHT
                               : CarouselState.IDLE;
    }

    /// <summary>
    /// Find what direction the content is scrolling through
    /// and store it in state.
    /// </summary>
    private void FindScrollingDirectionByPosition() {
        float xValue    = contentRect.anchoredPosition.x;

        float xCoordSelectedItem = -GetXCoordinateToItem(selectedItem);
        float absoluteX = Mathf.Abs(xValue - xCoordSelectedItem);
        if (absoluteX < 0.001f) { state = CarouselState.IDLE; }
        else if(xValue > xCoordSelectedItem)
            state = CarouselState.MOVING_LEFT;
        else
            state = CarouselState.MOVING_RIGHT;
    }
    
    /// <summary>
    /// Meant to be overrided, this method should move
    /// the item and return a value that represents how much
    /// the item moved aka: a[0, 1], a) (0 <-> 1), a(-1 <-> 0).
    /// </summary>
    /// <returns>[1, 0], whichever direction it goes.</returns>
    /// <param name="item">Item.</param>
    protected virtual float MoveSlider(int item) { return 0f; }

    private float CalculateDestination(int item) {
        float result = 0;
        if (item != 0) {
            result = MoveSlider(item) * itemWidth + GAP_BETWEEN_ITEMS * item;
        }
        return result;
    }

    #endregion
    //==========
}
