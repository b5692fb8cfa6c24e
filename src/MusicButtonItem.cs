/*
 * Shows one music choice as a button with cover, title and an optional new badge, and announces
 * the song when it is selected. InitWithMusicData must run first, since the thumbnail, the label
 * and Selected all read musicData.
 */
using UnityEngine;
using UnityEngine.UI;

public class MusicButtonItem : MonoBehaviour
{
	private MusicData musicData;
	
	public GameObject coverImage;
	public GameObject animatedMask;
	public GameObject newBadge;
	public GameObject label;
	
	public RectTransform rectTransform;

	private bool itemCreated;
	
	private int position;
	
	public MusicButtonItem()
	{
	}
	
	public virtual void InitWithMusicData(MusicData data, int position)
	{
		HideNewBadge();
		musicData = data;
		this.position = position;
		rectTransform = gameObject.GetComponent<RectTransform>();
		SetThumbTexture();
		SetTestLabel();
	}
	
	public void ShowNewBadge()
	{
		newBadge.SetActive(true);
	}
	
	public void HideNewBadge()
	{
		newBadge.SetActive(false);
	}
	
	private void SetThumbTexture()
	{
		Texture2D tex = musicData.thumbTexture;
		
		if(tex == null){
			Debug.LogWarning("Texture2D is null!");
			return;
		}
		
		Sprite spr = new Sprite();
		
		// Uses the whole texture with a bottom-left pivot; a null texture leaves the previous
		// cover in place.
		spr = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), Vector2.zero);
		
		coverImage.GetComponent<Image>().sprite = spr;
	}
	
	private void SetTestLabel()
	{
		Text label = this.label.GetComponent<Text>();
		label.text = musicData.data.title;
	}
	
	public void Selected()
	{	
		// InitSong carries the music data and is posted before PreviewSong, which carries none.
		NotificationCenter.DefaultCenter.PostNotification(this, "InitSong", musicData);
		PlayAnimation();
		NotificationCenter.DefaultCenter.PostNotification(this, "PreviewSong");
	}

    public void PlayAnimation()
	{
		animatedMask.GetComponent<AnimatedMask>().Play(coverImage, 0.1f);
	}
	
	public void StopAnimation()
	{
		animatedMask.GetComponent<AnimatedMask>().Stop(coverImage);
	}
}
