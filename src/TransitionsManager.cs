/*
 * Shared slide and fade animations for UI, built on LeanTween. The instance is created lazily and
 * kept across scene loads. Slide-in objects rest hidden above their anchor, offset by their own
 * height plus topPadding. Fades animate the CanvasGroup alpha. Every method first cancels any
 * running tween on the object, so a new transition replaces the old one. When a notification name
 * is given, it is posted as the tween completes, which lets callers chain steps.
 */
using UnityEngine;

public class TransitionsManager : MonoBehaviour
{
	private static TransitionsManager instance;
	
	public float introSpeed
	{
		get;
		private set;
	}
	
	public float outroSpeed
	{
		get;
		private set;
	}
	
	public LeanTweenType introEase
	{
		get;
		private set;
	}
	
	public LeanTweenType outroEase
	{
		get;
		private set;
	}
	
	private float topPadding = 10;
	
	public static TransitionsManager Instance
	{
		get
		{
			// Unity's overloaded null check also treats a destroyed instance as missing, so a new
			// one is created.
			if (!instance)
			{
				var obj = new GameObject("TransitionsManager");
				instance = obj.AddComponent<TransitionsManager>();
				instance.Init();
				DontDestroyOnLoad(instance);
			}

			return instance;
		}
	}

	private void Init()
	{
		introEase = LeanTweenType.easeOutSine;
		outroEase = LeanTweenType.easeInSine;
		
		// In seconds: 0.3 to show and 0.2 to hide.
		introSpeed = 0.3f;
		outroSpeed = 0.2f;
	}
	
	public void InitTopObject(GameObject obj)
	{
		LeanTween.cancel(obj);
		
		var rect = obj.GetComponent<RectTransform>();
		
		// Example: a button 100 units tall ends up at y = 110, above its anchor, and is then
		// deactivated.
		rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, rect.sizeDelta.y + topPadding);
		
		obj.SetActive(false);
	}
	
	public void ShowTopObject(GameObject obj, float delay = 0, float offset = 0)
	{
		LeanTween.cancel(obj);
		
		obj.SetActive(true);

		var rect = obj.GetComponent<RectTransform>();
		
		// Tweens the anchored y to offset, where 0 is the resting position. The object is
		// activated first so the slide can be seen.
		LeanTween.moveY(rect, offset, introSpeed).setEase(introEase).setDelay(delay).setOnComplete(() =>
		{
			
		});
	}
	
	public void ShowTopObjectInstantly(GameObject obj, float offset = 0)
	{
		obj.SetActive(true);
		
		var rect = obj.GetComponent<RectTransform>();
		
		rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, offset);
	}
	
	public void HideTopObject(GameObject obj, string noti = "")
	{
		LeanTween.cancel(obj);
		
		var rect = obj.GetComponent<RectTransform>();
		
		// Moves back to height plus padding, then deactivates the object before posting noti.
		LeanTween.moveY(rect, rect.sizeDelta.y + topPadding, outroSpeed).setEase(outroEase).setOnComplete(() =>
		{
			obj.SetActive(false);
			
			if (!noti.Equals(string.Empty))
			{
				NotificationCenter.DefaultCenter.PostNotification(this, noti);
			}
		});
	}
	
	public void InitFadeObject(GameObject obj, bool interactive = true)
	{
		LeanTween.cancel(obj);
		
		// Requires a CanvasGroup. Unlike the fade methods, there is no null check here.
		var cg = obj.GetComponent<CanvasGroup>();
		
		cg.alpha = 0;
		
		if (interactive)
		{
			cg.interactable = false;
		}
	}
	
	public void FadeInObject(GameObject obj, float delay = 0, string noti = "", bool interactive = true, float increment = 0)
	{
		LeanTween.cancel(obj);

		var cg = obj.GetComponent<CanvasGroup>();
		
		if (cg != null)
		{
			// Duration is introSpeed plus increment, for example 0.3 + 0.2 = 0.5 seconds.
			// Interactable is enabled only once the fade ends.
			LeanTween.alphaCanvas(obj.GetComponent<CanvasGroup>(), 1, introSpeed + increment).setDelay(delay).setEase(introEase).setOnComplete(() =>
			{
				if (interactive)
				{
					cg.interactable = true;
				}
				
				if (!noti.Equals(string.Empty))
				{
					NotificationCenter.DefaultCenter.PostNotification(this, noti);
				}
			});
		}
		else
		{
			Debug.LogWarning("FadeInObject needs a CanvasGroup component!");
		}
	}
	
	public void FadeOutObject(GameObject obj, float delay = 0, string noti = "", bool interactive = true, float increment = 0)
	{
		LeanTween.cancel(obj);

		var cg = obj.GetComponent<CanvasGroup>();
		
		if (cg != null)
		{
			// Leaves the object active at zero alpha. FadeOutObjectAndDisable also deactivates it.
			LeanTween.alphaCanvas(obj.GetComponent<CanvasGroup>(), 0, outroSpeed + increment).setDelay(delay).setEase(outroEase).setOnComplete(() =>
			{
				if (interactive)
				{
					cg.interactable = false;
				}
				
				if (!noti.Equals(string.Empty))
				{
					NotificationCenter.DefaultCenter.PostNotification(this, noti);
				}
			});
		}
		else
		{
			Debug.LogWarning("FadeOutObject needs a CanvasGroup component!");
		}
	}
	
	public void FadeOutObjectAndDisable(GameObject obj, float delay = 0, string noti = "", bool interactive = true, float increment = 0)
	{
		LeanTween.cancel(obj);
		
		var cg = obj.GetComponent<CanvasGroup>();
		
		if (cg != null)
		{
			LeanTween.alphaCanvas(obj.GetComponent<CanvasGroup>(), 0, outroSpeed + increment).setDelay(delay).setEase(outroEase).setOnComplete(() =>
			{
				obj.SetActive(false);
				
				if (interactive)
				{
					cg.interactable = false;
				}
				
				if (!noti.Equals(string.Empty))
				{
					NotificationCenter.DefaultCenter.PostNotification(this, noti);
				}
			});
		}
		else
		{
			Debug.LogWarning("FadeOutObject needs a CanvasGroup component!");
		}
	}
	
	public void InitOverlayObject(GameObject obj, bool interactive = true)
	{
		LeanTween.cancel(obj);
		
		var cg = obj.GetComponent<CanvasGroup>();
		
		// Starts fully visible but, when interactive is true, not clickable until a fade-in
		// enables it.
		cg.alpha = 1;
		
		if (interactive)
		{
			cg.interactable = false;
		}
	}
}
