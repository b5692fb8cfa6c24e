/*
 * Runs a horizontally looping carousel of music items. AddItem loads one item under the content
 * object per track and lays out every child again, FinishedAddingItems snaps to the first item and
 * selects it, Update wraps items from one end to the other, and LateUpdate shrinks items near the
 * panel edges. The lists itemPositions, musicItems and itemRects are rebuilt on every AddItem and
 * shared by scrolling, wrapping and selection. itemPositions keeps each slot's layout x, while
 * musicItems is rotated as items wrap. Scroll tweens come from the base class; tweening and
 * scrollingItem let the wrap logic re-aim a running tween.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MusicCarousel : CarouselBase
{
		/// <summary>
		/// Passed as the isRightSide argument of ScaleItems.
		/// </summary>
		private const bool LEFT_SIDE = false;
		private const bool RIGHT_SIDE = true;

		public GameObject selectedNameLabel;
		public GameObject lyricsContainer;

		private int selectedItem;
		private List<float> itemPositions;
		private List<MusicCarouselItem> musicItems;
		private List<RectTransform> itemRects = new List<RectTransform> ();
		private RectTransform contentRectT;
		private bool tweening;
		private bool velocityChanged;
		private int scrollingItem;
		/// <summary>
		/// World-space width taken from the last child measured in UpdateItemsPosition; ScaleItems
		/// and UpdateLoop use it as every item's width.
		/// </summary>
		private float itemExtent;

		private void Awake ()
		{
				// Cached once; the wrap logic shifts this anchoredPosition directly.
				contentRectT = content.GetComponent<RectTransform> ();
		}

		public override void AddItem (int position, object itemData)
		{
				// All three lists are recreated on each call and refilled by UpdateItemsPosition
				// from every child, so afterwards they hold one entry per item in child order.
				itemPositions = new List<float> (24);
				musicItems = new List<MusicCarouselItem> (24);
				itemRects = new List<RectTransform> (24);

				//Position item
				float itemSeparation = position * itemWidth * scaleMin;

				//Create item from prefab
				GameObject newItem = (GameObject)Instantiate (Resources.Load ("MusicCarouselItem"), Vector3.zero, Quaternion.identity);
				newItem.transform.SetParent (this.content.transform);
				//We set local transforms again because position, scale and rotation may change with the parent
				newItem.transform.localPosition = new Vector3 (0, 0, 0);
				newItem.transform.localEulerAngles = new Vector3 (0, 0, 0);
      
				newItem.transform.localScale = new Vector3 (1, 1, 1);
				RectTransform newItemRect = newItem.GetComponent<RectTransform> ();
				// Provisional x of position * itemWidth * scaleMin; UpdateItemsPosition replaces
				// it with a value that also counts padding and the centring offset.
				newItemRect.anchoredPosition = new Vector2 (itemSeparation, 0);
				newItemRect.sizeDelta = new Vector2 (itemWidth, itemHeight);
				//Initialize item with its data
				MusicCarouselItem script = newItem.GetComponent<MusicCarouselItem> ();
				script.InitWithMusicData ((MusicData)itemData, position, this);
				// The object is named after its starting position index.
				newItem.name = position.ToString ();
				//Arrange all items accordingly
				UpdateDimensions ();
		}

		public void DeselectItems()
		{
				// Called by an item's SetSelected before it marks itself, so only that item stays
				// selected.
				foreach (var item in musicItems) {
						item.DeselectItem ();
				}
		}

		public override void UpdateDimensions ()
		{
				// UpdateScrollRectDimensions is overridden with an empty body here, so only the
				// item positions are recomputed.
				UpdateScrollRectDimensions (true);
				UpdateItemsPosition ();
		}

		public void FinishedAddingItems()
		{
				// With no items the component is disabled, which stops Update and LateUpdate from
				// indexing the empty lists.
				if (musicItems == null || musicItems.Count == 0) {
						enabled = false;
						return;
				}
				// Goes through ForceScrollToItem so the early return in ScrollToItem cannot skip
				// the first snap.
				ForceScrollToItem (0);
				selectedItem = 0;
				musicItems [0].SetSelected ();
		}

		private void ForceScrollToItem (int i)
		{
				// Sets the same tween state as ScrollToItem, so UpdateLoop can re-aim this scroll
				// if items wrap while it runs.
				scrollingItem = i;
				tweening = true;
				base.ScrollToItem (i, 0.0f, true);
		}

		public override void UpdateScrollRectDimensions (bool resetX = true)
		{
				
		}

		public override void UpdateItemsPosition ()
		{
				int itemCount = this.GetItemCount ();
				float totalWidth = GetTotalWidth (0);
				//Position carousel container
				float xOffset = GetXOffsetForWidth (totalWidth);
      
				for (int i = 0; i < itemCount; i++) {
						GameObject go = content.transform.GetChild (i).gameObject;
						MusicCarouselItem item = go.GetComponent<MusicCarouselItem> ();
						RectTransform itemRect = go.GetComponent<RectTransform> ();
						// For example, with width 100, scaleMin 1, padding 10 and offset 0,
						// position 2 lands at x 220.
						itemRect.anchoredPosition = new Vector2 (item.position * itemWidth * scaleMin + item.position * itemPadding - xOffset, itemRect.anchoredPosition.y);
						// Slot x values are not updated when items wrap, so GetContentPos and the
						// selection checks always compare against the original layout.
						itemPositions.Add (itemRect.anchoredPosition.x);
						musicItems.Add (item);
						itemRects.Add (itemRect);
						itemExtent = CalculateItemExtent (itemRect);
				}


		}
  		
		public void SetSelectedName (string n)
		{
				selectedNameLabel.GetComponent<Text> ().text = n;
		}

		bool Approx (float a, float b)
		{
				// True only when a lies strictly within 0.01 of b.
				if (a < b + 0.01f && a > b - 0.01f)
						return true;
				return false;
		}

		public override void ScrollToItem (int i, float delay = 0, bool animate = true)
		{
				// Skips the scroll when i is already selected and the content already rests on its
				// slot.
				if (selectedItem == i && Approx (GetContentPos (), itemPositions [i]))
						return;
				scrollingItem = i;
				tweening = true;
				base.ScrollToItem (i, delay, animate);
		}

		public override void OnPointerDown (PointerEventData eventData)
		{
				base.OnPointerDown (eventData);
				// A press hands control to the drag, so UpdateLoop stops re-aiming the tween.
				tweening = false;
		}

		public override void UpdateItemsForPosition (Vector2 position)
		{

		}

		private float GetContentPos ()
		{
				// With slots at -400 and -290 and content x at -110, this returns -290, which
				// matches slot 1.
				return itemPositions [0] - contentRectT.anchoredPosition.x;
		}

		protected override void HasMoved (Vector2 newPosition)
		{
				base.HasMoved (newPosition);

				// Once the content leaves the selected slot, every cover animation is stopped.
				if (!Approx (GetContentPos (), itemPositions [selectedItem])) {
						foreach (var item in musicItems) {
								item.StopAnimation ();
						}
				}
		}

		void TestRescaling ()
		{
				RectTransform panel = content.transform.parent.parent.GetComponent<RectTransform> ();

				// Left pass first, then right. A middle item gets scale 1 from both passes, and
				// each edge item is skipped by the pass for the opposite side.
				ScaleItems (LEFT_SIDE);
				ScaleItems (RIGHT_SIDE);
		}

		private void ScaleItems (bool isRightSide)
		{
				RectTransform panel = content.transform.parent.parent.GetComponent<RectTransform> ();

				ItemBounds bound;
				// Items fade over half an item width inside each panel edge; on the right the
				// distance is negated so the fade runs inward from the right bound.
				float fadeDistance = itemExtent * 0.5f;
				if (!isRightSide) {
						bound = ItemBounds.LEFT_BOUND;
				} else {
						bound = ItemBounds.RIGHT_BOUND;
						fadeDistance *= -1.0f;
				}


				float fadefromPos = (GetItemBoundPositionOnScreen (bound, panel) + fadeDistance);
				float fadetoPos = GetItemBoundPositionOnScreen (bound, panel);
				foreach (var item in itemRects) { 

						float scaleFadeDistance = fadetoPos - fadefromPos;
						float itemCenter = GetItemBoundPositionOnScreen (ItemBounds.CENTER, item);

						// Skips items whose center is within one item width of the opposite edge,
						// so each pass leaves the other side's items alone.
						if (isRightSide && itemCenter < GetItemBoundPositionOnScreen (ItemBounds.LEFT_BOUND, panel) + itemExtent
								|| !isRightSide && itemCenter > GetItemBoundPositionOnScreen (ItemBounds.RIGHT_BOUND, panel) - itemExtent) {
								continue;
						}

						float itemCurrentDistance = itemCenter - fadefromPos;
						// Mathf.Lerp clamps this to 0..1. On the left with extent 200 and the
						// panel edge at 0, a center at 150 keeps scale 1, at 50 gets 0.5 and at 0
						// or less gets 0.
						float fadePharse = itemCurrentDistance / scaleFadeDistance;
						item.gameObject.transform.localScale = new Vector2 (Mathf.Lerp (1, 0, fadePharse), Mathf.Lerp (1, 0, fadePharse));
				}

		}

		private float GetItemBoundPositionOnScreen (ItemBounds bound, RectTransform rect)
		{
				// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so indexes
				// 0 and 3 give the left and right x in world space.
				Vector3[] corners = new Vector3[4];
				rect.GetWorldCorners (corners);
				switch (bound) {
				case ItemBounds.LEFT_BOUND:
						return corners [0].x;
				case ItemBounds.RIGHT_BOUND:
						return corners [3].x;
				case ItemBounds.CENTER:
						float length = corners [3].x - corners [0].x;
						return corners [0].x + length * 0.5f;
				default:
						Debug.LogError ("Unexpected carousel bound position.", gameObject);
						// Any other enum value is logged and yields -1.
						return -1;
				}
		}

		private enum ItemBounds
		{
				LEFT_BOUND,
				RIGHT_BOUND,
				CENTER
		}

		private void Update ()
		{
				// Wrapping runs only with five or more items.
				if (GetItemCount () >= 5) {
						UpdateLoop ();
				}
		}

		private void LateUpdate ()
		{
				// Runs after Update, so scaling sees positions after any wrap this frame.
				TestRescaling ();
		}

		private void UpdateLoop ()
		{
				bool callReorderOnItems = false;
				Vector2 contentMovement = Vector2.zero;

				Vector3[] panelCorners = new Vector3[4];

				//Get leftmost item center x value
				float itemCenter = ItemCenterInWorldSpace (musicItems [0].GetComponent<RectTransform> ());

				//Get leftmost panel x value
				content.transform.parent.parent.GetComponent<RectTransform> ().GetWorldCorners (panelCorners);
				float panelLeftBound = panelCorners [0].x;

				// A gap is opening on the left, so the content steps left by one item width and
				// the last item moves to the front.
				if (itemCenter >= panelLeftBound) {
						contentMovement = new Vector2 (-itemWidth, 0);
						contentRectT.anchoredPosition += contentMovement;

						if (tweening) {
								LeanTween.cancel (tweenID);
								// RearrangeItems rotates musicItems by one, so the pending target
								// index moves up by one; with 6 items, 5 becomes 0.
								int nextItem = (scrollingItem + 1) % GetItemCount ();
								ScrollToItem (nextItem, 0, true);
						}
						RearrangeItems (false, contentMovement);

						callReorderOnItems = true;
				} 


				float lastItemCenter = ItemCenterInWorldSpace (musicItems [musicItems.Count - 1].GetComponent<RectTransform> ());
				// Half an item width past the center reaches the last item's right edge.
				lastItemCenter += itemExtent * 0.5f;

				content.transform.parent.parent.GetComponent<RectTransform> ().GetWorldCorners (panelCorners);
				float panelRightBound = panelCorners [3].x;

				// A gap is opening on the right, so the content steps right and the first item
				// moves to the back.
				if (GetItemCount () > 4 && lastItemCenter <= panelRightBound) {
						contentMovement = new Vector2 (itemWidth, 0);
						contentRectT.anchoredPosition += contentMovement;
						RearrangeItems (true, contentMovement);

						if (callReorderOnItems) {
								// Both shifts firing in one frame means the items spanned less
								// than the panel; both have already been applied.
								Debug.LogError ("Carousel is calling both loops at the same time", gameObject);
						}
						if (tweening) {
								LeanTween.cancel (tweenID);
								// The index moves down by one to match the opposite rotation,
								// wrapping 0 to count - 1.
								ScrollToItem ((scrollingItem - 1 + GetItemCount ()) % GetItemCount (), 0, true);
						}
				}
		}

		private float CalculateItemExtent (RectTransform itemRect)
		{
				Vector3[] corners = new Vector3[4];
				itemRect.GetWorldCorners (corners);
				return corners [3].x - corners [0].x;
		}

		private float ItemCenterInWorldSpace (RectTransform itemRect)
		{
				Vector3[] corners = new Vector3[4];
				itemRect.GetWorldCorners (corners);
				float length = corners [3].x - corners [0].x;
				return corners [0].x + length * 0.5f;
		}

		public override void OnScrollTweenComplete ()
		{
				// Keeps the last slot the content rests on; if none matches, selectedItem keeps
				// its previous value.
				for (int i = 0; i < itemPositions.Count; i++) {
						if (Approx (GetContentPos (), itemPositions [i])) {
								selectedItem = i;
						}
				}
				musicItems [selectedItem].PlayAnimation ();
				print ("playing animation from item: " + musicItems [selectedItem].gameObject.name);
				tweening = false;
		}

		private float GetItemPosition (int index)
		{
				// With width 100 and padding 10, index 2 gives -220.
				return ((itemWidth + itemPadding) * index) * -1;
		}

		private void RearrangeItems (bool invert, Vector2 movement)
		{
				// The scroll rect's stored previous position moves by the same step as the
				// content.
				scrollRect.m_PrevPosition += movement;

				if (!invert) {
						int last = GetItemCount () - 1;

						for (int i = 0; i < GetItemCount (); i++) {
								if (i != last) {
										// Every item but the last steps right by one width plus
										// padding, and the last item takes the first slot's x.
										musicItems [i].rectTransform.anchoredPosition += new Vector2 (itemWidth + itemPadding, 0);
								} else {
										musicItems [i].rectTransform.anchoredPosition = new Vector2 (itemPositions [0], musicItems [i].GetComponent<RectTransform> ().anchoredPosition.y);
								}
						}
						UpdateItemIndexes ();		

				} else {				
						for (int i = 0; i < GetItemCount (); i++) {
								if (i != 0) {
										// Every item but the first steps left, and the first takes
										// the last slot's x.
										musicItems [i].rectTransform.anchoredPosition += new Vector2 (-(itemWidth + itemPadding), 0);
								} else {
										musicItems [i].rectTransform.anchoredPosition = new Vector2 (itemPositions [GetItemCount () - 1], musicItems [i].GetComponent<RectTransform> ().anchoredPosition.y);
								}
						}
						UpdateItemIndexes (invert);		
				}
				scrollRect.changedSensitivity = true;


		}

		private void UpdateItemIndexes (bool invert = false)
		{
				if (!invert) {
						// Rotates the list to match screen order, e.g. A B C D E becomes E A B C
						// D. Positions are then renumbered so each item's position equals its
						// index.
						MusicCarouselItem temp = musicItems [GetItemCount () - 1];
						musicItems.RemoveAt (GetItemCount () - 1);
						musicItems.Insert (0, temp);
				} else {
						MusicCarouselItem temp = musicItems [0];
						musicItems.RemoveAt (0);
						musicItems.Add (temp);
				}
				for (int i = 0; i < GetItemCount (); i++)
						musicItems [i].position = i;
		}
}
