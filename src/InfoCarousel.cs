/*
 * Lays out a horizontal carousel of information cards, each made from a prefab under the scroll
 * view's content and filled from InfoData. The two add methods differ only in prefab. Both expect
 * an InfoCarouselItem component and refresh the dimensions after adding. UpdateItemsPosition
 * places every card in its padded, centred slot.
 */
using UnityEngine;

public class InfoCarousel : CarouselBase
{
	public InfoCarousel()
	{
	}
	
	public void AddItem(int position, object itemData)
	{
		var xValue = position * itemWidth * scaleMin;

		var newItemPrefab = Resources.Load("InfoCarouselItem");
		GameObject item = (GameObject)Instantiate(newItemPrefab, Vector3.zero, Quaternion.identity);
		var parent = content.gameObject;
		
		item.transform.SetParent(parent.transform);
		item.transform.localPosition = new Vector3(0, 0, 0);
		item.transform.localEulerAngles = new Vector3(0, 0, 0);
		item.transform.localScale = new Vector3(1,1,1);

		var rt = item.GetComponent<RectTransform>();
		rt.anchoredPosition = new Vector2(xValue,0.0f);
		rt.sizeDelta = new Vector2(itemWidth, itemHeight);

		var script = item.GetComponent<InfoCarouselItem>();
		// A non-InfoData argument throws InvalidCastException here, unlike the type checks in the
		// gallery carousel.
		script.InitWithPageData((InfoData)itemData, position, this);
		
		UpdateDimensions();
	}
	
	public void AddExclusiveItem(int position, object itemData)
	{
		var xValue = position * itemWidth * scaleMin;

		// Layout and setup match AddItem; only the prefab differs.
		var newItemPrefab = Resources.Load("ExclusiveCarouselItem");
		GameObject item = (GameObject)Instantiate(newItemPrefab, Vector3.zero, Quaternion.identity);
		var parent = content.gameObject;
		
		item.transform.SetParent(parent.transform);
		item.transform.localPosition = new Vector3(0, 0, 0);
		item.transform.localEulerAngles = new Vector3(0, 0, 0);
		item.transform.localScale = new Vector3(1,1,1);

		var rt = item.GetComponent<RectTransform>();
		
		rt.anchoredPosition = new Vector2(xValue,0.0f);
		rt.sizeDelta = new Vector2(itemWidth, itemHeight);

		var script = item.GetComponent<InfoCarouselItem>();
		script.InitWithPageData((InfoData)itemData, position, this);
		
		UpdateDimensions();
	}

	public override void UpdateItemsForPosition(Vector2 position)
	{
	}
	
	/// <summary>
	/// Takes the card object directly and passes scale and alpha to its UpdateStyle.
	/// </summary>
	public virtual void UpdateItemScale(GameObject item, float scale, float alpha)
	{
		InfoCarouselItem script = item.GetComponent<InfoCarouselItem>();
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
			InfoCarouselItem script = item.GetComponent<InfoCarouselItem>();
			RectTransform rt=item.GetComponent<RectTransform>();
			// Same slot formula as the gallery carousel: position 1 with itemWidth 300, scaleMin
			// 1, padding 20 and offset 50 lands at 270.
			rt.anchoredPosition = new Vector2(script.position * itemWidth * scaleMin + (script.position * itemPadding) - xOffset, rt.anchoredPosition.y);
		}
	}
	
}
