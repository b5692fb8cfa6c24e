/*
 * Lays out and animates a horizontal carousel of gallery video items under the scroll view's
 * content. AddItem creates an item from a prefab, places it and fills it from one of three data
 * shapes, then refreshes the carousel dimensions. DeleteItem turns scrolling off, drops the
 * removed item off screen and destroys it, and slides the other items into their new slots.
 * Scrolling comes back on when the tween that finishes the sequence completes. ScrollToItem tweens
 * the scroll rect's normalized x position to a chosen item.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class GalleryCarousel : CarouselBase
{
	public GalleryCarousel(){
	}
	
	public override void AddItem(int position, object itemData)
	{
		// The starting x has no padding or centring offset; UpdateItemsPosition works out the
		// padded, offset layout. Example: position 3, itemWidth 200 and scaleMin 0.5 give 300.
		float xValue = position * itemWidth * scaleMin;

		var newItemPrefab = Resources.Load("GalleryCarouselItem");
		GameObject item = (GameObject)Instantiate (newItemPrefab, Vector3.zero, Quaternion.identity);
		GameObject parent = content.gameObject;
		
		item.transform.SetParent(parent.transform);
		item.transform.localPosition = new Vector3(0, 0, 0);
		item.transform.localEulerAngles = new Vector3(0, 0, 0);  
		item.transform.localScale = new Vector3(1,1,1);
		
		RectTransform rt = item.GetComponent<RectTransform>();
		
		rt.anchoredPosition = new Vector2(xValue,0.0f);
		rt.sizeDelta = new Vector2(itemWidth, itemHeight);
		
		GalleryCarouselItem script = item.GetComponent<GalleryCarouselItem>();
		// Types are tested in order: MyVideoData, then VideoData, and anything else is read as an
		// id string, so an object of another type reaches InitWithVideoId as null.
		MyVideoData myvideoData = itemData as MyVideoData;
		if(myvideoData != null){
			script.InitWithMyVideoData(myvideoData, position, this);
		} else {
			VideoData videoData = itemData as VideoData;
            if(videoData != null){
    			script.InitWithVideoData(videoData, position, this);
            
            } else {
            
                string videoId = itemData as string;
                script.InitWithVideoId(videoId, position, this);
            
            }
			
		}
		
		UpdateDimensions();
	}

	public override void HasScrolled ()
	{
	}

	public override void UpdateItemsForPosition(Vector2 position)
	{

	}

	/// <summary>
	/// Finds the item by child index of this transform and passes scale and alpha to its
	/// UpdateStyle, which GalleryCarouselItem leaves empty.
	/// </summary>
	public override void UpdateItemScale(int item, float scale, float alpha)
	{
		Transform child = transform.GetChild(item);
    	GalleryCarouselItem script = child.GetComponent<GalleryCarouselItem>();
    	script.UpdateStyle(scale, alpha);
	}

	public override void UpdateItemsPosition ()
	{	
		int itemCount = GetItemCount();
		float totalWidth = GetTotalWidth(0);
		float xOffset = GetXOffsetForWidth(totalWidth);
		
		for(int i = 0; i < itemCount; i++)
		{
			GameObject item = content.transform.GetChild(i).gameObject;
			GalleryCarouselItem script = item.GetComponent<GalleryCarouselItem>();
			RectTransform rt=item.GetComponent<RectTransform>();
			// The slot x is position times the scaled width, plus position times padding, minus
			// the centring offset. With itemWidth 200, scaleMin 0.5, itemPadding 10, position 2
			// and offset 0, the item lands at 220.
			rt.anchoredPosition = new Vector2(script.position * itemWidth * scaleMin + (script.position * itemPadding) - xOffset, rt.anchoredPosition.y);
		}
	}
	
	public void DeleteItem(int removePosition)
	{
		// Scrolling stays off for the whole animation. It comes back on when the tween of the item
		// landing in the last slot completes, or in DestroyItem when the removed item was the last
		// one.
		scrollRect.enabled = false;
		
		var itemCount = GetItemCount();
		// The offset is worked out for one item fewer, so the remaining items are centred for
		// their new count.
		float totalWidth = GetTotalWidth(itemCount-1);
		float xOffset = GetXOffsetForWidth(totalWidth);
		
		if(itemCount > 0){
			for(int i = 0; i < itemCount; i++)
			{
				GameObject item = content.transform.GetChild(i).gameObject;
				GalleryCarouselItem script = item.GetComponent<GalleryCarouselItem>();
				if(script.position == removePosition){
					
					RectTransform rt = item.GetComponent<RectTransform>();
					Vector2 finalPos = new Vector2(rt.anchoredPosition.x, -Screen.height);
					MoveItemTo(item, itemCount, finalPos, true);
					
				} else if (script.position > removePosition){
					
					// Items after the removed one move down one slot. Removing 1 from 0..3 turns
					// items 2 and 3 into 1 and 2.
					script.position--;
					
					RectTransform rt = item.GetComponent<RectTransform>();
					Vector2 finalPos = new Vector2(script.position * itemWidth * scaleMin + (script.position * itemPadding) - xOffset, rt.anchoredPosition.y);
					
					MoveItemTo(item, itemCount, finalPos);
					
				} else {
					RectTransform rt = item.GetComponent<RectTransform>();
					
					Vector2 finalPos = new Vector2(script.position * itemWidth * scaleMin + (script.position * itemPadding) - xOffset, rt.anchoredPosition.y);

					MoveItemTo(item, itemCount, finalPos);
				}
				
			}
		}
	}
	
	private void MoveItemTo(GameObject item, int count, Vector2 finalPos, bool destroy=false){
	
	    // The shift delay equals destroyTweenTime, so the remaining items start sliding as the
	    // removed one finishes its drop.
	    float delay = 0.2f;
	
	    float tweenTime = 0.2f;
	    float destroyTweenTime = 0.2f;
	    
		
		GalleryCarouselItem script = item.GetComponent<GalleryCarouselItem>();
		
		RectTransform itemRT = item.GetComponent<RectTransform>();
		
		if(destroy){
		
		    int next = script.position - 1;
		    if(count <= 0 || next < 0){
				next = 0;
			}
		
		    // The removed item is the last one when its position is count - 1, and only then does
		    // DestroyItem turn scrolling back on.
		    if(script.position >= count - 1){
		        
		        LeanTween.moveY(itemRT, -Screen.height, destroyTweenTime).setEase(LeanTweenType.easeInSine).setOnCompleteParam(item).setOnComplete ((object val)=> {
		            StartCoroutine(DestroyItem((GameObject)val, next, true));        
		        });
		        
		    } else {

		        LeanTween.moveY(itemRT, -Screen.height, destroyTweenTime).setEase(LeanTweenType.easeInSine).setOnCompleteParam(item).setOnComplete ((object val)=> {
		             StartCoroutine(DestroyItem((GameObject)val, next));
		        });
		        
		    }
		
		} else {
		    
		    // After the shift, the last remaining item sits at count - 2, so only tweens at or
		    // beyond that slot turn scrolling back on when they complete. With count 4 and item 1
		    // removed, slots 0..2 remain, and the item now at 2 does it.
		    if(script.position >= count - 2){
		        
                LeanTween.value(item, itemRT.anchoredPosition, finalPos, tweenTime)
                .setEase(LeanTweenType.easeInOutSine)
                .setDelay(delay)
                .setOnStart(() => {
                    UpdateScrollRectDimensions(true);
                })
                .setOnUpdate((Vector2 pos) =>
                {
                
                    itemRT.anchoredPosition = pos;
                
                })
                .setOnCompleteParam(item).setOnComplete ((object val)=> {
                    scrollRect.enabled = true;
                });
                
		    } else {
		        
                LeanTween.value(item, itemRT.anchoredPosition, finalPos, tweenTime)
                .setEase(LeanTweenType.easeInOutSine)
                .setDelay(delay)
                .setOnStart(() => {
                    UpdateScrollRectDimensions(true);
                })
                .setOnUpdate((Vector2 pos) =>
                {
                
                    itemRT.anchoredPosition = pos;
                
                });
                
		    }
		    
		}
	}
	
	private IEnumerator DestroyItem(GameObject itemRemove, int next, bool last=false){
	    
	    Destroy(itemRemove);
	    // Destroy takes effect at the end of the frame, so waiting one frame makes sure the item
	    // is gone before scrolling resumes.
	    yield return null;

		if(last){
		    scrollRect.enabled = true;
		}


	}
	
	
	public override void ScrollToItem(int i, float delay = 0, bool animate = true)
	{
		isAutoSnap = false;
		
		float itemX = GetXPositionToItem(i);
		Vector2 startPos = new Vector2(scrollRect.normalizedPosition.x, scrollRect.normalizedPosition.y);
		Vector2 endPos = new Vector2(itemX, scrollRect.normalizedPosition.y);
		Vector2 delta = startPos - endPos;
		float deltaFloat = Mathf.Abs(delta.x);
		
		if(animate){
		
			LeanTween.value(gameObject, startPos, endPos, 0.3f)
			.setEase(LeanTweenType.easeOutSine)
			.setDelay(delay)
			.setOnUpdateVector2(OnScrollTweenUpdate)
			.setOnComplete(OnScrollTweenComplete);
			
		
		} else {
			
			// When not animating, a zero-length tween is still used, so the delay and the same
			// update and complete callbacks still apply.
			LeanTween.value(gameObject, startPos, endPos, 0)
			.setDelay(delay)
			.setOnUpdate((Vector2 val) =>
			{
				OnScrollTweenUpdate(val);
				
			})
			.setOnComplete(OnScrollTweenComplete);		
		}
	}


}
