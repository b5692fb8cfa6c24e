/*
 * One track in the music carousel. InitWithMusicData stores the track, links the owning carousel
 * and fills the cover and title. A click selects the item: the others are deselected through the
 * carousel, the title is shown, and InitSong then PreviewSong notifications are posted. The
 * carousel drives the cover animation through PlayAnimation and StopAnimation, and moves the item
 * through rectTransform.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MusicCarouselItem : CarouselItemBase
{
		private MusicData musicData;
		public GameObject animatedMask;
		public GameObject newBadge;
		public RectTransform rectTransform;
		private bool itemCreated;
		private bool itemIsSelected;
		private MusicCarousel musicCarousel;


		public virtual void InitWithMusicData (MusicData data, int position, CarouselBase carousel)
		{
				HideNewBadge ();
				musicData = data;
				this.carousel = carousel;
				musicCarousel = carousel.GetComponent<MusicCarousel> ();
				this.position = position;
				// Cached for the carousel's RearrangeItems, which moves items through this field.
				rectTransform = GetComponent<RectTransform> ();

				SetThumbTexture ();
				SetTestLabel ();
		}

		public void ShowNewBadge ()
		{
				newBadge.SetActive (true);
		}

		public void HideNewBadge ()
		{
				newBadge.SetActive (false);
		}

		public override void UpdateStyle (float scale, float alpha)
		{
				RectTransform _rectTransform = gameObject.GetComponent<RectTransform> ();
				_rectTransform.localScale = new Vector3 (scale, scale, 1.0f);

				//Alpha
				gameObject.GetComponent<CanvasRenderer> ().SetAlpha (alpha);
		}

		public void SetSelected ()
		{
				// Selecting the same item again is ignored until DeselectItem clears the flag.
				if (itemIsSelected) {
						return;
				}

				Debug.Log ("Set selected music.");
				// Must run before the flag is set, since it also deselects this item.
				musicCarousel.DeselectItems ();
				itemIsSelected = true;
				((MusicCarousel)carousel).SetSelectedName (musicData.data.title);
				// The song data goes out with InitSong before the animation and the PreviewSong
				// notice.
				NotificationCenter.DefaultCenter.PostNotification (this, "InitSong", musicData);
				PlayAnimation ();
				NotificationCenter.DefaultCenter.PostNotification (this, "PreviewSong");
		}

		public override void OnItemClick ()
		{
				SetSelected ();
		}

		/// <summary>
		/// Drag and press handlers are overridden with empty bodies; only a click reaches
		/// OnItemClick.
		/// </summary>
		public override void OnBeginDrag (PointerEventData eventData)
		{
		}

		public override void OnDrag (PointerEventData eventData)
		{
		}

		public override void OnEndDrag (PointerEventData eventData)
		{
		}

		public override void OnPointerDown (PointerEventData eventData)
		{
		}

		public override void OnPointerClick (PointerEventData eventData)
		{
				OnItemClick ();
		}

		public void PlayAnimation ()
		{
				animatedMask.GetComponent<AnimatedMask> ().Play (coverImage, 0.1f);
		}

		public void DeselectItem ()
		{
				itemIsSelected = false;
				StopAnimation ();
		}

		public void StopAnimation ()
		{
				animatedMask.GetComponent<AnimatedMask> ().Stop (coverImage);
		}

		private void SetThumbTexture ()
		{
				Texture2D tex = musicData.thumbTexture;

				// Without a thumbnail, the cover keeps whatever sprite it had.
				if (tex == null) {
						Debug.LogWarning ("Texture2D is null!");
						return;
				}

				Sprite sprite = new Sprite ();
				// The sprite covers the whole texture, with its pivot at the bottom-left corner.
				sprite = Sprite.Create (tex, new Rect (0, 0, tex.width, tex.height), Vector2.zero);
				coverImage.GetComponent<Image> ().sprite = sprite;
		}

		private void SetTestLabel ()
		{
				Text labelComponent = label.GetComponent<Text> ();
				labelComponent.text = musicData.data.title;
		}
}
