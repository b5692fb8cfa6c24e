/*
 * Lays out child items in a row inside a horizontal CustomScrollRect, restyles them as the scroll
 * position changes, and snaps to whole items. Init must run first: it sizes items, wires the
 * buttons and subscribes HasMoved to the scroll rect, and every later call relies on that. Item
 * positions, content width, the index-to-position mapping and the nearest-index lookup all come
 * from GetTotalWidth and GetXOffsetForWidth, so they agree only while itemWidth, scaleMin and
 * itemPadding stay unchanged. Release and swipe input set or clear isAutoSnap, which HasMoved
 * reads to snap once inertia slows. LeanTween drives each snap by writing normalizedPosition every
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class CarouselBase : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

    /// <summary>
    /// Zero or negative means fill the parent's width (or height, for itemHeight) when Init runs.
    /// Init may then shrink both to fit an aspect ratio.
    /// </summary>
    public float itemWidth = 100f;
    public float itemHeight = 100f;
    public float itemPadding = 0f;
    /// <summary>
    /// An item half an itemWidth or more from the centre gets these scale and alpha values, and an
    /// item exactly at the centre gets 1.
    /// </summary>
    public float scaleMin = 0.7f;
    public float alphaMin = 0.5f;

    public float stoppingTreshold = 100f; //pixels per second, to detect auto-snap threshold
    public float focusFactor = 0.35f;
    public float speedMin = 0.2f; //Min time to animate
    /// <summary>
    /// Range of horizontal pointer travel, in screen pixels, that CarouselItemBase treats as a
    /// one-item swipe; both ends are exclusive.
    /// </summary>
    public float swipeDeltaMin = 200f;
    public float swipeDeltaMax = 700f;

    public bool is16by9 = false;
    public bool has3by3Support = false;
    public bool hasSwipeSupport = false;

    public GameObject content;
    public Button nextButton;
    public Button prevButton;

    public bool hasCarouselInit { get; private set; }
    protected CustomScrollRect scrollRect;

    /// <summary>
    /// These hold 1 - scaleMin and 1 - alphaMin and are set in Init. They are zero before Init, so
    /// width math done earlier leaves out the extra full-size room.
    /// </summary>
    protected float scaleMinDif;
    protected float alphaMinDif;

    /// <summary>
    /// Set when a release is too fast to snap at once, so HasMoved snaps after inertia falls to
    /// stoppingTreshold. A new press, a swipe or any ScrollToItem clears it.
    /// </summary>
    public bool isAutoSnap = false;

    protected int tweenID = 0;

    /// <summary>
    /// Runs only once. It needs a parent RectTransform and a CustomScrollRect on this object, and
    /// because HasMoved is subscribed here, restyling and auto-snap do nothing until Init is
    /// called.
    /// </summary>
    public void Init() {
        if (!hasCarouselInit) {
            hasCarouselInit = true;
            RectTransform parent = gameObject.transform.parent.GetComponent<RectTransform>();
            RectTransform myRect = gameObject.transform.GetComponent<RectTransform>();
            if (itemWidth <= 0) {
                itemWidth = parent.rect.width;
                myRect.sizeDelta = new Vector2(itemWidth, myRect.sizeDelta.y);
            }
            if (itemHeight <= 0) {
                itemHeight = parent.rect.height;
            }

            // Fits the largest 16:9 box into itemWidth by itemHeight: for 160 by 100, 16:9 of the
            // height is 177.8 wide, which is too wide, so the item becomes 160 by 90. On tablets
            // with has3by3Support, a 4:3 box found the same way replaces it.
            if (is16by9) {
                float newHeight = itemHeight; 
                float newWidth = itemHeight * 16f / 9f;
                if (newWidth > itemWidth) {
                    newWidth = itemWidth;
                    newHeight = (newWidth * 9f / 16f);
                }

                if (DeviceHelper.Instance.IsTabletDevice() && has3by3Support) {
                    newHeight = itemHeight;
                    newWidth = itemHeight * 4f / 3f;
                    if (newWidth > itemWidth) {
                        newWidth = itemWidth;
                        newHeight = (newWidth * 3f / 4f);
                    }
                }

                itemHeight = newHeight;
                itemWidth = newWidth;
                myRect.sizeDelta = new Vector2(itemWidth, myRect.sizeDelta.y);
            }

            if (nextButton != null) {
                nextButton.onClick.AddListener(ScrollToNextItem);
            }
            if (prevButton != null) {
                prevButton.onClick.AddListener(ScrollToPreviousItem);
            }

            scaleMinDif = 1f - scaleMin;
            alphaMinDif = 1f - alphaMin;

            scrollRect = transform.gameObject.GetComponent<CustomScrollRect>();
            scrollRect.onValueChanged.AddListener(HasMoved);
        }
            
    }

    public virtual void ResetScroll() {
        // Destruction runs in a coroutine so the layout is rebuilt a frame later, once the
        // children are really gone.
        StartCoroutine(RemoveAllItems());
    }

    public virtual void ResetScrollPosition() {
        UpdateItemsForPosition(scrollRect.normalizedPosition);
    }

    /// <summary>
    /// A slow release, at or under stoppingTreshold pixels per second, snaps at once; a faster one
    /// lets inertia run and leaves the snap to HasMoved.
    /// </summary>
    public virtual void OnPointerUp(PointerEventData eventData) {

        //Auto Scroll
        float velX = Mathf.Abs(scrollRect.velocity.x);
        if (velX <= stoppingTreshold) {
            scrollRect.StopMovement();
            int index = FindNearestTo(scrollRect.normalizedPosition);
            ScrollToItem(index, 0f, true);
        } else {
            isAutoSnap = true;
        }
    }

    /// <summary>
    /// Steps one item from the nearest one and clamps at the ends: a positive delta (pointer moved
    /// right) goes to the previous index, anything else to the next.
    /// </summary>
    public void ForceSwipe(float delta) {
        isAutoSnap = false;
        scrollRect.StopMovement();

        int index = FindNearestTo(scrollRect.normalizedPosition);

        if (delta > 0f) { //left to right
            int newIndex = index - 1;
            if (newIndex < 0) {
                newIndex = 0;
            }
            ScrollToItem(newIndex, 0f, true);
        } else { //right to left
            int lastIndex = GetItemCount() - 1;
            int newIndex = index + 1;
            if (newIndex > lastIndex) {
                newIndex = lastIndex;
            }
            ScrollToItem(newIndex, 0f, true);
        }
    }

    public bool IsCarouselMoving() {
        if (Mathf.Abs(scrollRect.velocity.x) > 0) {
            return true;
        }

        return false;
    }

    public virtual void OnPointerDown(PointerEventData eventData) {
        isAutoSnap = false;
        LeanTween.cancel(tweenID);
    }

    public virtual void AddItem(int position, object itemData) {
        
        // This x is provisional: UpdateDimensions below recomputes every item's x from its
        // data-driven position and also resets the scroll to the start.
        float xPosition = position * itemWidth * scaleMin;

        GameObject item = Instantiate(Resources.Load("CarouselItem"), Vector3.zero, Quaternion.identity) as GameObject;
        item.transform.SetParent(content.transform);
        item.transform.localPosition = new Vector3(0f, 0f, 0f);
        item.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        item.transform.localScale = new Vector3(1f, 1f, 1f);
        RectTransform r = item.GetComponent<RectTransform>();
        r.anchoredPosition = new Vector2(xPosition, 0f);

        CarouselItemBase o = item.GetComponent<CarouselItemBase>();
        // itemData must be a Dictionary<string, string>; any other type makes this cast throw.
        o.InitWithData((Dictionary<string, string>)itemData, this);

        UpdateDimensions();
    }

    /// <summary>
    /// Called on every scroll change, including the ones the snap tween writes. ScrollToItem clears
    /// isAutoSnap first, so a running snap does not start another.
    /// </summary>
    protected virtual void HasMoved(Vector2 newPosition) {
        HasScrolled();
        UpdateItemsForPosition(newPosition);
        if (isAutoSnap) {
            float velX = Mathf.Abs(scrollRect.velocity.x);
            if (velX <= stoppingTreshold) {
                scrollRect.StopMovement();
                int index = FindNearestTo(newPosition);
                ScrollToItem(index, 0f, true);
            }
        }
    }

    public virtual void HasScrolled() {}

    /// <summary>
    /// Does nothing at the last item; ScrollToPreviousItem likewise stops at the first.
    /// </summary>
    public void ScrollToNextItem() {
        int index = FindNearestTo(scrollRect.normalizedPosition);
        int count = GetItemCount();
        if (index < count - 1) {
            ScrollToItem(index + 1, 0f, true);
        }
    }

    public void ScrollToFirstItem() {
        ScrollToItem(0, 0f, true);
    }

    public void ScrollToPreviousItem() {
        int index = FindNearestTo(scrollRect.normalizedPosition);
        if (index > 0) {
            ScrollToItem(index - 1, 0f, true);
        }
    }

    /// <summary>
    /// Tween length in seconds equals the normalized distance, with speedMin as the floor: going
    /// from 0 to 0.5 takes 0.5 s, and going from 0.5 to 0.55 takes 0.2 s with the default. The
    /// non-animated branch is a zero-length tween, so the position still goes through
    /// OnScrollTweenUpdate and OnScrollTweenComplete. A running snap is cancelled first, as a press
    /// cancels it, so only one tween writes the position.
    /// </summary>
    public virtual void ScrollToItem(int i, float delay = 0f, bool animate = true) {
        if (GetItemCount() == 0) {
            return;
        }
        isAutoSnap = false;
        float newX = GetXPositionToItem(i);
        Vector2 startPosition = new Vector2(scrollRect.normalizedPosition.x, scrollRect.normalizedPosition.y);
        Vector2 endPosition = new Vector2(newX, scrollRect.normalizedPosition.y);
        Vector2 delta = startPosition - endPosition;
        float diff = Mathf.Abs(delta.x);
        float time = diff;
        if (time < speedMin) {
            time = speedMin;
        }

        LeanTween.cancel(tweenID);
        if (animate) {
            tweenID = LeanTween.value(gameObject, startPosition, endPosition, time)
                .setEase(LeanTweenType.easeOutSine)
                .setDelay(delay)
                .setOnUpdateVector2(OnScrollTweenUpdate)
                .setOnComplete(OnScrollTweenComplete).id;
        } else {
            tweenID = LeanTween.value(gameObject, startPosition, endPosition, 0f)
                .setDelay(delay)
                .setOnUpdate((Vector2 val) => {
                    OnScrollTweenUpdate(val);
                })
                .setOnComplete(OnScrollTweenComplete).id;
        }


    }

    /// <summary>
    /// True when the scroll is within 0.001 (normalized) of item i's stop. A single item always
    /// counts as selected, because with one item the scrollable width is zero.
    /// </summary>
    public bool IsItemSelected(int i) {
        if (GetItemCount() == 0) {
            return false;
        } else if (GetItemCount() == 1) {
            return true;
        }
        float newX = GetXPositionToItem(i);
        Vector2 startPosition = new Vector2(scrollRect.normalizedPosition.x, scrollRect.normalizedPosition.y);
        Vector2 endPosition = new Vector2(newX, scrollRect.normalizedPosition.y);
        Vector2 delta = startPosition - endPosition;
        float diff = Mathf.Abs(delta.x);
        if (diff <= 0.001f) {
            return true;
        }
        return false;
    }

    public int GetItemCount() {
        return content.transform.childCount;
    }

    public void RemoveAllItemsImmediate() {
        int count = GetItemCount();
        if (count > 0) {
            for (int c = 0; c < count; c++) {
                GameObject item = content.transform.GetChild(c).gameObject;
                // Destroy takes effect at the end of the frame, so child indices stay stable
                // during this loop and GetItemCount still counts the old items until then.
                Destroy(item);
                item = null;
            }
        }
    }

    public IEnumerator RemoveAllItems() {
        int count = GetItemCount();
        if (count > 0) {
            for (int c = 0; c < count; c++) {
                GameObject item = content.transform.GetChild(c).gameObject;
                Destroy(item);
                item = null;
            }
        }

        // Waits one frame so the destroyed children are gone before UpdateDimensions recounts
        // them.
        yield return 0;

        UpdateDimensions();
        scrollRect.normalizedPosition = new Vector2(0f, 0f);

    }

    public void OnScrollTweenUpdate(Vector2 newPos) {
        scrollRect.normalizedPosition = newPos;
    }

    public virtual void OnScrollTweenComplete() {
    }

    /// <summary>
    /// Items within half an itemWidth of the viewport centre grow linearly toward scale and alpha
    /// 1, and the rest get the minimums. With itemWidth 100 and scaleMin 0.7, an item 25 left of
    /// centre is halfway in, so its scale is 0.7 + 0.5 * 0.3 = 0.85. Results go to UpdateItemScale,
    /// which does nothing here.
    /// </summary>
    public virtual void UpdateItemsForPosition(Vector2 position) {
        int count = GetItemCount();

        float currX = GetXRelativeToPosition(position);
        float leftBounds = currX - (itemWidth * 0.5f);
        float rightBounds = currX + (itemWidth * 0.5f);
        float leftDiff = currX - leftBounds;
        float rightDiff = rightBounds - currX;

        float leftFocusBounds = currX - (itemWidth * focusFactor);
        float rightFocusBounds = currX + (itemWidth * focusFactor);

        RectTransform focusItem = null;
        float scale = scaleMin;
        float alpha = alphaMin;

        if (count > 0) {
            for (int i = 0; i < count; i++) {
                GameObject item = content.transform.GetChild(i).gameObject;
                RectTransform rect = item.GetComponent<RectTransform>();

                float nextX = rect.anchoredPosition.x;

                if (nextX <= leftBounds || nextX >= rightBounds) {
                    scale = scaleMin;
                    alpha = alphaMin;
                } else {
                    if (nextX < currX) {
                        float deltaX = nextX - leftBounds;
                        float deltaX_Percent = deltaX / leftDiff;
                        scale = scaleMin + deltaX_Percent * (scaleMinDif);
                        alpha = alphaMin + deltaX_Percent * (alphaMinDif);
                    } else if (nextX > currX) {
                        float deltaX = rightBounds - nextX;
                        float deltaX_Percent = deltaX / rightDiff;
                        scale = scaleMin + deltaX_Percent * (scaleMinDif);
                        alpha = alphaMin + deltaX_Percent * (alphaMinDif);
                    } else {
                        scale = alpha = 1f;
                    }

                    if (nextX >= leftFocusBounds && nextX <= rightFocusBounds) {
                        focusItem = rect;
                    }
                }

                UpdateItemScale(i , scale, alpha);
            }
        }
    }

    public virtual void UpdateItemScale(int item, float scale, float alpha) {
        
    }

    public virtual void UpdateDimensions() {
        UpdateScrollRectDimensions(true);
        UpdateItemsPosition();
    }

    /// <summary>
    /// Sets the content's right edge offset to the total width; resetX also moves the scroll back
    /// to the start.
    /// </summary>
    public virtual void UpdateScrollRectDimensions(bool resetX = true) {
        int count = GetItemCount();
        float newWidth = GetTotalWidth();
        RectTransform contentRect = content.GetComponent<RectTransform>();
        if (resetX) {
            scrollRect.horizontalNormalizedPosition = 0f;
        }

        contentRect.offsetMax = new Vector2(newWidth, contentRect.offsetMax.y);
    }

    /// <summary>
    /// Places each item at position * (itemWidth * scaleMin + itemPadding) minus the offset, which
    /// centres the row on x 0. Five items of width 100 with scaleMin 0.7 and no padding land at
    /// -140, -70, 0, 70 and 140. Children are read as CarouselItem, so each one needs that
    /// component.
    /// </summary>
    public virtual void UpdateItemsPosition() {
        int count = GetItemCount();
        float newWidth = GetTotalWidth();
        float xOffset = GetXOffsetForWidth(newWidth);
        print("GOT: " + count + " CHILDREN"); 
        for (int i = 0; i < count; i++) {
            GameObject item = content.transform.GetChild(i).gameObject;
            CarouselItemBase c = item.GetComponent<CarouselItem>();
            RectTransform itemRect = item.GetComponent<RectTransform>();
            itemRect.anchoredPosition = new Vector2(((c.position * (itemWidth * scaleMin)) + (c.position * itemPadding)) - xOffset, itemRect.anchoredPosition.y);
        }
    }

    /// <summary>
    /// A count of 0 means use the current child count. Each item takes itemWidth * scaleMin, plus
    /// one extra itemWidth * scaleMinDif so the end items fit at full size, plus padding between
    /// items: five items of width 100 with scaleMin 0.7 give 350 + 30 = 380.
    /// </summary>
    public float GetTotalWidth(int count = 0) {
        if (count == 0) {
            count = GetItemCount();
        }
        return (count * (itemWidth * scaleMin)) + (itemWidth * scaleMinDif) + ((count - 1) * itemPadding);
    }

    /// <summary>
    /// Half the width minus half a full-size item: for 380 that is 190 - 35 - 15 = 140, the shift
    /// that puts the middle item at x 0.
    /// </summary>
    public float GetXOffsetForWidth(float width) {
        return (width * 0.5f) - (itemWidth * scaleMin * 0.5f) - (itemWidth * scaleMinDif * 0.5f);
    }

    /// <summary>
    /// Converts the scroll position to a content x and rounds to the nearest item step. In the
    /// five-item example, position 0.5 gives x 0; adding 140 and dividing by 70 gives index 2.
    /// </summary>
    protected virtual int FindNearestTo(Vector2 position) {
        float totalWidth = GetTotalWidth();
        float xOffset = GetXOffsetForWidth(totalWidth);
        float x = GetXRelativeToPosition(position);
        x += xOffset;
        return Mathf.RoundToInt(x / (itemWidth * scaleMin + itemPadding));
    }

    /// <summary>
    /// Maps a normalized 0..1 value linearly onto the item x range. With total width 380 and
    /// itemWidth 100 this is 280p - 140, so 0 lands on the first item at -140 and 1 on the last at
    /// 140.
    /// </summary>
    public float GetXRelativeToPosition(Vector2 position) {
        float percentage = position.x;
        float totalWidth = GetTotalWidth();
        float xOffset = GetXOffsetForWidth(totalWidth);
        return (totalWidth * percentage) - (percentage * itemWidth) - xOffset;
    }

    /// <summary>
    /// Inverse of GetXRelativeToPosition: the item's offset from the first item, divided by the
    /// scrollable width. In the five-item example, item 2 gives 140 / 280 = 0.5. The (item / count)
    /// term is integer division and is 0 for every index below count. An empty carousel would
    /// divide by zero there, which is why ScrollToItem returns early. A single item has no
    /// scrollable width, so its position is 0.
    /// </summary>
    public virtual float GetXPositionToItem(int item) {
        int count = GetItemCount();
        float totalWidth = GetTotalWidth() - itemWidth;

        float deltaX = ((item * (itemWidth * scaleMin)) - ((item / count) * itemWidth)) + (item * itemPadding);
        return totalWidth > 0f ? deltaX / totalWidth : 0f;
    }

    public float GetXNormalizedPosition(float position) {
        float totalWidth = GetTotalWidth();
        return position / totalWidth;
    }

    public float GetVelocityX() {
        return Mathf.Abs(scrollRect.velocity.x);
    }
}
