/*
 * Drives a loading indicator through notifications alone. StartLoadingAnimation shows the logo and
 * both rings and spins the inner ring without end. PauseLoadingAnimation freezes the spin at its
 * current angle, and StopLoadingAnimation hides all three. DisplayLoadingMessage shows the string
 * carried in the notification's data, and HideLoadingMessage hides it. Observers are added in
 * Start and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingAnimationController : MonoBehaviour 
{
	public GameObject logo;
	public GameObject outterRing;
	public GameObject innerRing;
	public GameObject messageText;

	private float duration = 2.5f;

	void Start () 
	{
		logo.SetActive(false);
		innerRing.SetActive(false);
		outterRing.SetActive(false);
		NotificationCenter.DefaultCenter.AddObserver(this, "StartLoadingAnimation");
		NotificationCenter.DefaultCenter.AddObserver(this, "PauseLoadingAnimation");
		NotificationCenter.DefaultCenter.AddObserver(this, "StopLoadingAnimation");
		NotificationCenter.DefaultCenter.AddObserver(this, "DisplayLoadingMessage");
		NotificationCenter.DefaultCenter.AddObserver(this, "HideLoadingMessage");
	}

    void OnDestroy()
    {
		NotificationCenter.DefaultCenter.RemoveObserver(this, "StartLoadingAnimation");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "PauseLoadingAnimation");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "StopLoadingAnimation");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "DisplayLoadingMessage");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "HideLoadingMessage");
    }

	private void StartLoadingAnimation() 
	{
		// Cancelling first keeps a repeated start from stacking a second tween on the ring.
		LeanTween.cancel(innerRing);
		logo.SetActive(true);
		innerRing.SetActive(true);
		outterRing.SetActive(true);
		// One full turn per 2.5 s, repeated without end (-1). At 1.25 s the value is 180, which
		// UpdateLoadingRotation applies as a Z rotation of -180.
		LeanTween.value( innerRing, 0, 360, duration).setEase(LeanTweenType.linear).setOnUpdate(UpdateLoadingRotation).setRepeat(-1);
	}

	private void PauseLoadingAnimation() 
	{
		LeanTween.cancel(innerRing);
	}

	private void StopLoadingAnimation() 
	{
		logo.SetActive(false);
		innerRing.SetActive(false);
		outterRing.SetActive(false);		
		LeanTween.cancel(innerRing);
	}

	private void DisplayLoadingMessage(Notification noti) 
	{
		string text = (string)noti.data;
		messageText.GetComponent<Text>().text = text;
		messageText.SetActive(true);
		// Forces the font to rebuild glyphs for the new string; passing true discards the font's
		// cached character info first.
		ResetText (true);
		Debug.Log("DisplayLoadingMessage :" + text);
	}

	public void ResetText(bool deleteFontCharacterInfo = false)
	{
		Text tempText =  messageText.GetComponent<Text>();
		if(tempText)
		{
			if(deleteFontCharacterInfo)
			{
				// Dropping the cached character info makes the request below regenerate every
				// glyph the text needs.
				tempText.font.characterInfo = null;
			}
			
			tempText.font.RequestCharactersInTexture(tempText.text, tempText.fontSize, tempText.fontStyle);
			// Tells the Text component its font texture changed, so it rebuilds its mesh with the
			// regenerated glyphs.
			tempText.FontTextureChanged();
		}
	}

	private void HideLoadingMessage() 
	{
		messageText.SetActive(false);	
	}

	void UpdateLoadingRotation(float angle) 
	{
		RectTransform rectTransform = innerRing.GetComponent<RectTransform>();
		// X and Y are kept; Z is set to the negated tween value, so the ring spins clockwise on
		// screen.
		rectTransform.rotation = Quaternion.Euler(rectTransform.rotation.eulerAngles.x, rectTransform.rotation.eulerAngles.y, -angle);
	}
}
