/*
 * Carousel test that, for a given scroll position, resizes each item's image by the item's
 * distance from the center X that the base class computes. Images shrink by 15 percent per item
 * width of distance and are clamped at zero. An item exactly at the center stays 100 by 100.
 */
using UnityEngine;

public class ScrollScaleTest : CarouselBase {

	// Use this for initialization
	void Start () {
        Init();
    }

    public override void UpdateItemsForPosition(Vector2 position)
    {
        Debug.Log("UpdateItemsForPosition");

        int childCount = GetItemCount();
        float xPos = GetXRelativeToPosition(position);
        float left = xPos - (itemWidth * 0.5f);
        float right = xPos + (itemWidth * 0.5f);
        float leftDist = xPos - left;
        float rightDist = right - xPos;
        float childLeftFocus = xPos - (itemWidth * focusFactor);
        float childRightFocus = xPos + (itemWidth * focusFactor);
        RectTransform middleChildTrans = null;
        float scale = scaleMin;
        float alpha = alphaMin;
        float scaleFactor = 0.15f;    // the speed of which, the scales change
        float offsetX = -1.0f;

        if (childCount > 0)
        {
            for (int i = 0; i < childCount; i++)
            {
                GameObject child = content.transform.GetChild(i).gameObject;
                RectTransform childTrans = child.GetComponent<RectTransform>();
                float childX = childTrans.anchoredPosition.x;
                float scaleOffsetX = 0.0f;
                ScrollTestItem item = child.GetComponent<ScrollTestItem>();
                RectTransform img = item.image.GetComponent<RectTransform>();

                if (childX < xPos)
                {
                    // Example: with itemWidth 200 and a child 300 left of xPos, the scale is 1 -
                    // 1.5 * 0.15 = 0.775, so the image becomes 77.5 square.
                    scale = 1.0f - ((xPos - childX) / itemWidth) * scaleFactor;
                }
                else if (childX > xPos)
                {
                    offsetX = -1.0f;
                    scale = 1.0f - ((childX - xPos) / itemWidth) * scaleFactor;
                }
                else
                {
                    scale = alpha = 1.0f;
                }


                // Records a child within itemWidth * focusFactor of the center. When several are
                // in range, the last one wins.
                if (childX >= childLeftFocus && childX <= childRightFocus)
                {
                    middleChildTrans = childTrans;
                }

                alpha = 1.0f;

                // Only reached beyond about 6.67 item widths from the center, since 1 / 0.15 ≈
                // 6.67.
                if (scale < 0.0f)
                    scale = 0.0f;

                scaleOffsetX = 0.0f;

                img.sizeDelta = new Vector2(scale*100,scale*100);
            }
        }

    }



}
