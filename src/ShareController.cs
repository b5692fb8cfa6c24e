/*
 * Shows and hides the share modal. "ShowShareModal" blurs the UI camera, enables input, shows the
 * view and close button, and hands the ShareData from the notification to SharePanel.
 * "HideShareModal" reverses all of this at once. Close instead animates out first and hides only
 * when "OnShareControllerClose" is posted.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShareController : MonoBehaviour
{
    public GraphicRaycaster uiRaycaster;
    public GameObject sharePanel;
    public GameObject closeButton;
    public GameObject shareView;

    void Awake()
    {
        uiRaycaster.enabled = false;
        shareView.SetActive(false);
        sharePanel.SetActive(false);

        TransitionsManager.Instance.InitTopObject(closeButton);
        // Prepares both objects for TransitionsManager's slide and fade before their first use.
        TransitionsManager.Instance.InitFadeObject(shareView, false);

        NotificationCenter.DefaultCenter.AddObserver(this, "ShowShareModal");
        NotificationCenter.DefaultCenter.AddObserver(this, "HideShareModal");
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "ShowShareModal");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "HideShareModal");
    }

    void ShowShareModal(Notification noti)
    {
        NotificationCenter.DefaultCenter.PostNotification(this, "StartUICameraBlur");

        // The notification data must be ShareData, or this cast throws.
        ShareData data = (ShareData) noti.data;

        uiRaycaster.enabled = true;
        shareView.SetActive(true);
        sharePanel.SetActive(true);

        TransitionsManager.Instance.ShowTopObjectInstantly(closeButton);
        TransitionsManager.Instance.FadeInObject(shareView);

        sharePanel.GetComponent<SharePanel>().Init(data);
    }

    void HideShareModal()
    {
        NotificationCenter.DefaultCenter.PostNotification(this, "StopUICameraBlur");

        uiRaycaster.enabled = false;
        shareView.SetActive(false);
        closeButton.SetActive(false);
        sharePanel.SetActive(false);
        sharePanel.GetComponent<SharePanel>().Hide();
    }

    public void Close()
    {
        // Subscribing before the hide starts ensures the completion name passed to HideTopObject
        // is caught even if it is posted at once.
        NotificationCenter.DefaultCenter.AddObserver(this, "OnShareControllerClose");

        TransitionsManager.Instance.FadeOutObject(shareView);
        TransitionsManager.Instance.HideTopObject(closeButton, "OnShareControllerClose");
        // Input is cut immediately, so taps during the fade-out do nothing.
        uiRaycaster.enabled = false;
    }

    void OnShareControllerClose()
    {
        // Unsubscribing here makes this handler run only once per Close.
        NotificationCenter.DefaultCenter.RemoveObserver(this, "OnShareControllerClose");

        HideShareModal();
        uiRaycaster.enabled = false;
    }
}
