/*
 * One template in the template carousel. InitWithTemplateData stores the template, links the
 * owning carousel and fills the cover and title. Selection runs through a coroutine that waits 0.1
 * s, shows the title with a performer count, posts CreateTemplate with the data, plays the cover
 * animation and posts ResumeTracking. A press posts PauseTracking, and a click scrolls the
 * carousel to this item.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TemplateCarouselItem : CarouselItemBase
{
		private TemplateData templateData;
		public GameObject animatedMask;
		public RectTransform rectTransform;
		public GameObject newBadge;

		private bool templateCreated;
		/// <summary>
		/// Holds the pending selection coroutine so a newer call can replace it.
		/// </summary>
		private Coroutine setSelectedRoutine;

		public virtual void InitWithTemplateData (TemplateData data, int position, CarouselBase carousel)
		{
				HideNewBadge ();
				templateData = data;
				this.carousel = carousel;
				this.position = position;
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
				// Restarting means only the last call within the 0.1 s wait completes.
				if (setSelectedRoutine != null)
						StopCoroutine (setSelectedRoutine);
				setSelectedRoutine = StartCoroutine (DoSetSelected ());
		}

		IEnumerator DoSetSelected ()
		{
				yield return new WaitForSeconds (0.1f);

				int performers = (int)templateData.data.numberOfParticipants;
		
				if (DeviceHelper.Instance.IsLowEndDevice ()) {
						// Low-end devices show at most two performers.
						performers = Mathf.Min (performers, 2);
				}

				// For example, 1 gives "1 Performer" and 3 gives "3 Performers".
				string performersLabel = performers.ToString () + " Performer";
				if (performers > 1)
						performersLabel += "s";

				((TemplateCarousel)carousel).SetSelectedName (templateData.data.title + " - " + performersLabel);
				// CreateTemplate carries the template data; ResumeTracking follows after the
				// animation starts.
				NotificationCenter.DefaultCenter.PostNotification (this, "CreateTemplate", templateData);
				PlayAnimation ();
				NotificationCenter.DefaultCenter.PostNotification (this, "ResumeTracking");
		}

		public override void OnPointerDown (PointerEventData eventData)
		{
				base.OnPointerDown (eventData);
				TemplateCarousel templateCarousel = (carousel as TemplateCarousel);
				// Tracking is paused on press and resumed once a selection completes or an already
				// selected item is clicked.
				NotificationCenter.DefaultCenter.PostNotification (this, "PauseTracking");
		}

		public void PlayAnimation ()
		{
				animatedMask.GetComponent<AnimatedMask> ().Play (coverImage, 0.1f);
		}

		public void StopAnimation ()
		{
				animatedMask.GetComponent<AnimatedMask> ().Stop (coverImage);
		}

		public override void OnItemClick ()
		{
				carousel.ScrollToItem (position);
				// If the carousel already reports this item selected, tracking resumes; otherwise
				// the scroll is requested again.
				if (carousel.IsItemSelected (position)) {
						NotificationCenter.DefaultCenter.PostNotification (this, "ResumeTracking");
				} else {
						carousel.ScrollToItem (position);
				}
		}

		private void SetTestObject ()
		{
				TemplateCarousel templateCarousel = (TemplateCarousel)carousel;
				GameObject parent = templateCarousel.testTemplateObjetcs;
				int children = parent.transform.childCount;

				if (children > 0) {
						// Destroy takes effect at the end of the frame, so childCount and GetChild
						// stay valid through the loop.
						for (int i = 0; i < children; i++) {
								GameObject child = parent.transform.GetChild (i).gameObject;
								Destroy (child);
								child = null;
						}
				}
		
				// The template's prefab is instantiated under the test container.
				GameObject temp = Instantiate (templateData.Prefab) as GameObject;
				temp.transform.SetParent (parent.transform);
		
		}

		private void SetThumbTexture ()
		{
				Texture2D tex = templateData.thumbTexture;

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
				labelComponent.text = templateData.data.title;
		}
}
