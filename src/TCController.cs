/*
 * Shows a scrolling terms-and-conditions modal and, when it closes, sends the app to whichever
 * place the opener asked for. Each Show notification sets one of the
 * goHome/goMenu/goPreview/goGallery flags, scrolls the text back to the top, turns the view and
 * its input on, and pops the close button straight into place. Close chains two animations: the
 * close button slides up, its completion notification fades the view out, and that fade's
 * completion posts HideTCModal. HideTCModal deactivates everything and acts on the flag that is
 * set. Preview and gallery openers pause their blur when the modal shows and restart it when it
 * hides.
 */
using UnityEngine;
using UnityEngine.UI;

public class TCController : MonoBehaviour
{
	public GraphicRaycaster uiRaycaster;
	
	public GameObject closeButton;
	
	public GameObject tcView;
	
	public GameObject tcScrollPanel;
	
	private ScrollRect tcScroll;
	
	private bool goHome;
	
	private bool goMenu;
	
	private bool goPreview;
	
	private bool goGallery;
	
	private void Awake()
	{
		// Input and the view stay off until a Show notification arrives.
		uiRaycaster.enabled = false;
		
		tcScroll = tcScrollPanel.GetComponent<ScrollRect>();
		
		tcView.SetActive(false);
		tcScrollPanel.SetActive(false);
		
		// Parks the close button above its resting place. The view is faded to zero alpha, and
		// because false is passed its interactable flag is left unchanged.
		TransitionsManager.Instance.InitTopObject(closeButton);
		TransitionsManager.Instance.InitFadeObject(tcView, false);
		
		NotificationCenter.DefaultCenter.AddObserver(this, "ShowTCModalAndGoHome");
		NotificationCenter.DefaultCenter.AddObserver(this, "ShowTCModalAndGoMenu");
		NotificationCenter.DefaultCenter.AddObserver(this, "ShowTCModal");
		NotificationCenter.DefaultCenter.AddObserver(this, "HideTCModal");
		NotificationCenter.DefaultCenter.AddObserver(this, "ShowTCModalGallery");
		NotificationCenter.DefaultCenter.AddObserver(this, "ShowTCModalPreview");
	}
	
	private void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this, "ShowTCModalAndGoHome");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "ShowTCModalAndGoMenu");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "ShowTCModal");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "HideTCModal");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "ShowTCModalGallery");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "ShowTCModalPreview");
	}
	
	private void ShowTCModalAndGoHome()
	{
		goHome = true;
		goMenu = false;
		goPreview = false;
		goGallery = false;
		
		Init();
		
		TransitionsManager.Instance.ShowTopObjectInstantly(closeButton);
		TransitionsManager.Instance.FadeInObject(tcView, 0, string.Empty, false);
	}
	
	private void ShowTCModalAndGoMenu()
	{
		goHome = false;
		goMenu = true;
		goPreview = false;
		goGallery = false;
		
		Init();
		
		TransitionsManager.Instance.ShowTopObjectInstantly(closeButton);
		TransitionsManager.Instance.FadeInObject(tcView, 0, string.Empty, false);
	}
	
	/// <summary>
	/// Clears only the home and menu flags, so goPreview and goGallery keep whatever values they
	/// had before.
	/// </summary>
	private void ShowTCModal()
	{
		goHome = false;
		goMenu = false;
		
		Init();
		
		TransitionsManager.Instance.ShowTopObjectInstantly(closeButton);
		TransitionsManager.Instance.FadeInObject(tcView, 0, string.Empty, false);
	}
	
	private void ShowTCModalGallery()
	{
		NotificationCenter.DefaultCenter.PostNotification(this, "StopUICameraBlur");
		
		goHome = false;
		goMenu = false;
		goPreview = false;
		goGallery = true;
		
		Init();
		
		TransitionsManager.Instance.ShowTopObjectInstantly(closeButton);
		TransitionsManager.Instance.FadeInObject(tcView, 0, string.Empty, false);
	}
	
	private void ShowTCModalPreview()
	{
		Debug.Log("ShowTCModalPreview");
		
		NotificationCenter.DefaultCenter.PostNotification(this, "StopPreviewCameraBlur");
		
		goHome = false;
		goMenu = false;
		goPreview = true;
		goGallery = false;
		
		Init();
		
		TransitionsManager.Instance.ShowTopObjectInstantly(closeButton);
		TransitionsManager.Instance.FadeInObject(tcView, 0, string.Empty, false);
	}
	
	private void Init()
	{
		// (0,1) is the top-left corner, so the terms always open scrolled to the start.
		tcScroll.normalizedPosition = new Vector2(0, 1);
		
		tcView.SetActive(true);
		tcScrollPanel.SetActive(true);
		uiRaycaster.enabled = true;
	}
	
	private void HideTCModal()
	{
		tcView.SetActive(false);
		tcScrollPanel.SetActive(false);
		uiRaycaster.enabled = false;
		
		if (goHome)
		{
			goHome = false;
			
			// Without camera permission the app goes to the NoCamera state instead of Home.
			bool hasCameraPermissions = AllowCameraPlugin.Instance.HasCameraPermissions();
			
			if (hasCameraPermissions)
			{
				StateMachine.Instance.ChangeState(StateMachine.Instance.Home);
			}
			else
			{
				StateMachine.Instance.ChangeState(StateMachine.Instance.NoCamera);
			}
		}
		else if (goMenu)
		{
			goMenu = false;
			
			StateMachine.Instance.ChangeState(StateMachine.Instance.Menu);
		}
		else if (goPreview)
		{
			Debug.Log("HideTCModal goPreview");
			
			goPreview = false;
			
			NotificationCenter.DefaultCenter.PostNotification(this, "StartPreviewCameraBlur");
		}
		else if (goGallery)
		{
			Debug.Log("HideTCModal goGallery");
			
			// Unlike the other branches, this one leaves this canvas's raycaster enabled after the
			// modal has closed.
			uiRaycaster.enabled = true;
			
			goGallery = false;
			
			NotificationCenter.DefaultCenter.PostNotification(this, "StartUICameraBlur");
		}
	}
	
	public void Close()
	{
		// Subscribing before the slide starts makes sure its completion notification is caught.
		// OnTCControllerClose then unsubscribes, so each Close leads to exactly one fade.
		NotificationCenter.DefaultCenter.AddObserver(this, "OnTCControllerClose");
		TransitionsManager.Instance.HideTopObject(closeButton, "OnTCControllerClose");
		uiRaycaster.enabled = false;
	}
	
	private void OnTCControllerClose()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this, "OnTCControllerClose");
		
		// The fade's completion posts HideTCModal, which deactivates the view and does the
		// routing.
		TransitionsManager.Instance.FadeOutObject(tcView, 0, "HideTCModal", false);
		uiRaycaster.enabled = false;
	}
	
	public void OpenPrivacyPolicy()
	{
		// Opens the privacy policy page in the system browser, outside the app.
		Application.OpenURL("http://www.telecom-provider.example/legal/privacy-policy/");
	}
}
