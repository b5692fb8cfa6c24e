/*
 * Runs a horizontally looping carousel of template items on the same pattern as the music
 * carousel: items are added and laid out, wrapped from end to end in Update, and shrunk near the
 * panel edges in LateUpdate. Selection happens when a scroll tween finishes: OnScrollTweenComplete
 * finds the slot the content rests on and tells that item to select itself. Each wrap rotates
 * templateItems and renames every item's object to its new index. tweening and scrollingItem let
 * the wrap logic re-aim a running tween.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TemplateCarousel : CarouselBase
{
		private const bool LEFT_SIDE = false;
		private const bool RIGHT_SIDE = true;

		public GameObject selectedNameLabel;
		public GameObject testTemplateObjetcs;
		private int selectedItem;
		private List<float> itemPositions;
		private List<TemplateCarouselItem> templateItems;
		private RectTransform contentRectT;
		private bool tweening;
		private bool waitingForTween;
		private Vector3 carouselVelocity;
		private bool velocityChanged;
		private int scrollingItem;

		private float itemExtent;
		private List<RectTransform> itemRects = new List<RectTransform> ();

		private void Awake ()
		{
				contentRectT = content.GetComponent<RectTransform> ();
		}

		public override void AddItem (int position, object itemData)
		{
				// All three lists are recreated here and refilled from every child by
				// UpdateItemsPosition, so they hold one entry per item in child order.
				itemPositions = new List<float> (24);
				templateItems = new List<TemplateCarouselItem> (24);
				itemRects = new List<RectTransform> (24);

				//Position item
				float itemSeparation = position * itemWidth * scaleMin;

				//Create item from prefab
				GameObject newItem = (GameObject)Instantiate (Resources.Load ("TemplateCarouselItem"), Vector3.zero, Quaternion.identity);
				newItem.transform.SetParent (this.content.transform);
				//We set local transforms again because position, scale and rotation may change with the parent
				newItem.transform.localPosition = new Vector3 (0, 0, 0);
				newItem.transform.localEulerAngles = new Vector3 (0, 0, 0);

				newItem.transform.localScale = new Vector3 (1, 1, 1);
				RectTransform newItemRect = newItem.GetComponent<RectTransform> ();
				newItemRect.anchoredPosition = new Vector2 (itemSeparation, 0);
				newItemRect.sizeDelta = new Vector2 (itemWidth, itemHeight);
				//Initialize item with its data
				TemplateCarouselItem script = newItem.GetComponent<TemplateCarouselItem> ();
				// The item keeps its starting index in position; the carousel renumbers it as
				// items wrap.
				script.InitWithTemplateData ((TemplateData)itemData, position, this);
				//Arrange all items accordingly
				UpdateDimensions ();
		}

		public void FinishedAddingItems ()
		{
				// Only snaps to the first item; selection follows in OnScrollTweenComplete when
				// the scroll ends.
				ForceScrollToItem (0);
		}

		public override void UpdateItemsPosition ()
		{
				int itemCount = this.GetItemCount ();
				float totalWidth = GetTotalWidth (0);
				//Position carousel container
				float xOffset = GetXOffsetForWidth (totalWidth);

				for (int i = 0; i < itemCount; i++) {
						GameObject go = content.transform.GetChild (i).gameObject;
						TemplateCarouselItem item = go.GetComponent<TemplateCarouselItem> ();
						RectTransform itemRect = go.GetComponent<RectTransform> ();
						// x = position * itemWidth * scaleMin + position * itemPadding - xOffset;
						// with width 100, scaleMin 1, padding 10 and offset 0, position 3 gives
						// 330.
						itemRect.anchoredPosition = new Vector2 (item.position * itemWidth * scaleMin + item.position * itemPadding - xOffset, itemRect.anchoredPosition.y);
						itemPositions.Add (itemRect.anchoredPosition.x);
						templateItems.Add (item);
						itemRects.Add (itemRect);
						// The last child measured sets the width used for every item.
						itemExtent = CalculateItemExtent (itemRect);
				}
		}

		public void SetSelectedName (string n)
		{
				selectedNameLabel.GetComponent<Text> ().text = n;
		}

		public override void OnScrollTweenComplete ()
		{
				for (int i = 0; i < itemPositions.Count; i++) {
						if (Approx (GetContentPos (), itemPositions [i])) {
								selectedItem = i;
								// The matching item is told to select itself; its SetSelected
								// waits 0.1 s before acting.
								templateItems [i].SetSelected ();
						}
				}
				templateItems [selectedItem].PlayAnimation ();
				tweening = false;
				// waitingForTween is cleared one frame later by the coroutine.
				StartCoroutine (WaitForTween ());
		}

		bool Approx (float a, float b)
		{
				if (a < b + 0.01f && a > b - 0.01f)
						return true;
				return false;
		}

		private void ForceScrollToItem (int i)
		{
				scrollingItem = i;
				tweening = true;
				base.ScrollToItem (i, 0.0f, true);
		}

		public override void ScrollToItem (int i, float delay = 0, bool animate = true)
		{
				// Skips the scroll when i is already selected and the content already sits on its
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
				// Offset of the content from the first slot, compared against itemPositions to
				// find which item it rests on.
				return itemPositions [0] - contentRectT.anchoredPosition.x;
		}

		protected override void HasMoved (Vector2 newPosition)
		{
				base.HasMoved (newPosition);

				// Once the content leaves the selected slot, every cover animation is stopped.
				if (!Approx (GetContentPos (), itemPositions [selectedItem])) {
						foreach (var item in templateItems) {
								item.StopAnimation ();
						}
				}
		}

		void TestRescaling ()
		{
				RectTransform panel = content.transform.parent.parent.GetComponent<RectTransform> ();

				ScaleItems (LEFT_SIDE);
				ScaleItems (RIGHT_SIDE);
		}

		private void ScaleItems (bool isRightSide)
		{
				RectTransform panel = content.transform.parent.parent.GetComponent<RectTransform> ();

				ItemBounds bound;
				// Items fade over half an item width inside each panel edge; on the right it is
				// negated so the fade runs inward.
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

						// Each pass skips items within one item width of the opposite edge.
						if (isRightSide && itemCenter < GetItemBoundPositionOnScreen (ItemBounds.LEFT_BOUND, panel) + itemExtent
								|| !isRightSide && itemCenter > GetItemBoundPositionOnScreen (ItemBounds.RIGHT_BOUND, panel) - itemExtent) {
								continue;
						}

						float itemCurrentDistance = itemCenter - fadefromPos;
						// Mathf.Lerp clamps this to 0..1, so items beyond the fade zone keep scale
						// 1 and items at the panel edge reach 0.
						float fadePharse = itemCurrentDistance / scaleFadeDistance;
						item.gameObject.transform.localScale = new Vector2 (Mathf.Lerp (1, 0, fadePharse), Mathf.Lerp (1, 0, fadePharse));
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

				//Get leftmost item center x value				
				RectTransform leftmostItemRect = templateItems [0].GetComponent<RectTransform> ();
				float itemCenter = GetItemBoundPositionOnScreen (ItemBounds.CENTER, leftmostItemRect);

				//Get leftmost panel x value				
				RectTransform panelRect = content.transform.parent.parent.GetComponent<RectTransform> ();
				float panelLeftBound = GetItemBoundPositionOnScreen (ItemBounds.LEFT_BOUND, panelRect);

				// A gap is opening on the left, so the content steps left and the last item moves
				// to the front.
				if (itemCenter >= panelLeftBound) {
						contentMovement = new Vector2 (-itemWidth, 0);
						contentRectT.anchoredPosition += contentMovement;
						// UpdateVelocity has an empty body, so this call does nothing.
						UpdateVelocity ();

						if (tweening) {
								LeanTween.cancel (tweenID);
								// The list rotation moves the target up one index; with 6 items, 5
								// becomes 0.
								ScrollToItem ((scrollingItem + 1) % GetItemCount (), 0, true);
						}
						RearrangeItems (false, contentMovement);

						callReorderOnItems = true;
				}

				RectTransform rightMostItemRect = templateItems [templateItems.Count - 1].GetComponent<RectTransform> ();
				// Despite the name, this is the rightmost item's right edge.
				float rightMostItemCenter = GetItemBoundPositionOnScreen (ItemBounds.RIGHT_BOUND, rightMostItemRect);
				float rightMostItemPanel = GetItemBoundPositionOnScreen (ItemBounds.RIGHT_BOUND, panelRect);

				// A gap is opening on the right, so the content steps right and the first item
				// moves to the back.
				if (GetItemCount () > 4 && rightMostItemCenter <= rightMostItemPanel) {
						contentMovement = new Vector2 (itemWidth, 0);
						contentRectT.anchoredPosition += contentMovement;
						UpdateVelocity ();

						RearrangeItems (true, contentMovement);

						if (callReorderOnItems) {
								Debug.LogError ("Carousel is calling both loops at the same time", gameObject);
						}

						if (tweening) {
								LeanTween.cancel (tweenID);
								// Here the items are already rotated before the target moves down
								// one index, wrapping 0 to count - 1.
								ScrollToItem ((scrollingItem - 1 + GetItemCount ()) % GetItemCount (), 0, true);
						}
				}
		}

		private float GetItemBoundPositionOnScreen (ItemBounds bound, RectTransform rect)
		{
				Vector3[] corners = new Vector3[4];
				// Corners run bottom-left, top-left, top-right, bottom-right, so indexes 0 and 3
				// give the left and right x in world space.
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
						return -1;
				}
		}

		private float CalculateItemExtent (RectTransform itemRect)
		{
				Vector3[] corners = new Vector3[4];
				itemRect.GetWorldCorners (corners);
				return corners [3].x - corners [0].x;
		}

		private float GetItemPosition (int index)
		{
				// With width 100 and padding 10, index 2 gives -220.
				return ((itemWidth + itemPadding) * index) * -1;
		}

		private IEnumerator WaitForTween ()
		{
				// Waits one frame before clearing waitingForTween.
				yield return null;
				waitingForTween = false;
		}

		private void UpdateVelocity ()
		{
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
										templateItems [i].rectTransform.anchoredPosition += new Vector2 (itemWidth + itemPadding, 0);
								} else {
										templateItems [i].rectTransform.anchoredPosition = new Vector2 (itemPositions [0], 
																templateItems [i].GetComponent<RectTransform> ().anchoredPosition.y);
								}
						}
						UpdateItemIndexes ();		
			

				} else {				
						for (int i = 0; i < GetItemCount (); i++) {
								if (i != 0) {
										// Every item but the first steps left, and the first takes
										// the last slot's x.
										templateItems [i].rectTransform.anchoredPosition += new Vector2 (-(itemWidth + itemPadding), 0);
								} else {
										templateItems [i].rectTransform.anchoredPosition = new Vector2 (itemPositions [GetItemCount () - 1], 
																templateItems [i].GetComponent<RectTransform> ().anchoredPosition.y);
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
						// D.
						TemplateCarouselItem temp = templateItems [GetItemCount () - 1];
						templateItems.RemoveAt (GetItemCount () - 1);
						templateItems.Insert (0, temp);
				} else {
						TemplateCarouselItem temp = templateItems [0];
						templateItems.RemoveAt (0);
						templateItems.Add (temp);
				}
				for (int i = 0; i < GetItemCount (); i++) {
						templateItems [i].position = i;
						// Each object is renamed to its new index, so names follow screen order.
						templateItems [i].gameObject.name = i.ToString ();
				}
		}
}
