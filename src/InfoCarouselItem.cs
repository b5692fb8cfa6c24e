/*
 * Fills one information card from InfoData: title, body, icon, two coloured panels with edge or
 * plain backgrounds, and a link opened on demand. Awake prepares the card for fading.
 * InitWithPageData then fades it in, with a delay that grows with position.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Calromex;

public class InfoCarouselItem : CarouselItemBase
{
	public GameObject leftPanel;
	public GameObject rightPanel;
	
	public GameObject title;
	public GameObject body;
	public GameObject icon;
	
	private InfoData infoData;

	private void Awake(){
		TransitionsManager.Instance.InitFadeObject(gameObject, false);
	}

	public virtual void InitWithPageData(InfoData infoData, int position, CarouselBase carousel)
	{
		this.carousel = carousel;
		this.position = position;
		this.infoData = infoData;
		
		SetLabelText(title, infoData.title);
		SetLabelText(body, infoData.body);
		SetIcon(infoData.image);

		SetPanelColour(leftPanel, infoData.leftPanelColour);
        SetPanelColour(rightPanel, infoData.rightPanelColour);
      
        leftPanel.SetActive(infoData.showLeft);
      
        // The left panel gets the edge background whenever showEdge is set, even if it was hidden
        // just above.
        if (infoData.showEdge)
        {
           SetBackground(leftPanel, "info_panels_left_edge_background");
        }
        else
        {
           SetBackground(leftPanel, "info_panels_background");
        }

		// showRightEdge wins; otherwise, with showEdge set and the left panel hidden, the right
		// panel takes the left-edge background.
		if (infoData.showRightEdge)
		{
		    SetBackground(rightPanel, "info_panels_right_edge_background");
		}
		else if (infoData.showEdge && !infoData.showLeft)
		{
		    SetBackground(rightPanel, "info_panels_left_edge_background");
        }
        else
        {
		    SetBackground(rightPanel, "info_panels_background");           		
        }

        // Position 3 starts its fade after 0.15 s.
        TransitionsManager.Instance.FadeInObject(gameObject, position * 0.05f, string.Empty, false, 0.1f);
	}
	
	public override void OnItemClick ()
	{
		carousel.ScrollToItem(position);
	}
	
	private void SetIcon(string s){
		Image img = icon.GetComponent<Image>();
		Sprite spr = SpriteHelper.Instance.GetSprite(s);
        
		// A sprite name that SpriteHelper cannot resolve hides the icon instead of showing an
		// empty image.
		if(spr != null){
			img.enabled = true;
			img.sprite = spr;
			img.SetNativeSize();
		} else {
			img.enabled = false;
		}
	}
	
	private void SetBackground(GameObject obj, string s){
		Image img = obj.GetComponent<Image>();
		Sprite spr = SpriteHelper.Instance.GetSprite(s);
        
		if(spr != null){
			img.enabled = true;
			img.sprite = spr;
		} else {
			img.enabled = false;
		}
	}
	
	private void SetLabelText(GameObject obj, string s){
		Text label = obj.GetComponent<Text>();
		label.text = s;
	}
	
	private void SetPanelColour(GameObject obj, string c){
	
	    Color newCol = new Color();
	    // A colour string that cannot be parsed leaves the panel's current colour.
	    bool success = ColorUtility.TryParseHtmlString(c, out newCol);
	    if(success){
	        Image img = obj.GetComponent<Image>();
		    img.color = newCol;
	    }
	
	}
	
	public void OpenMoreLink(){
		// Opens the link, then logs it under the card's own analytics category.
		Application.OpenURL(infoData.URL);
		Analytics.LogEvent(infoData.analyticsCategory, Analytics.Action.ExternalLink, infoData.URL);
	}
}
