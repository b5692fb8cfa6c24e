/*
 * Shows a spinning two-ring loader and an optional message text, driven only by named
 * notifications rather than direct calls. Start hides everything and subscribes. The start and
 * stop handlers show or hide the rings and run or cancel an endless rotation tween keyed to
 * innerRing. The message has its own show and hide pair, so stopping the spinner leaves any
 * message visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class MediumLoadingAnimationController : MonoBehaviour
{
    public GameObject outterRing;
    public GameObject innerRing;
    public GameObject messageText;

    /// <summary>
    /// Seconds per full turn of the inner ring.
    /// </summary>
    float duration = 2.5f;

    void Start()
    {
        innerRing.SetActive(false);
        outterRing.SetActive(false);
        messageText.SetActive(false);

        NotificationCenter.DefaultCenter.AddObserver(this, "StartMediumLoadingAnimation");
        NotificationCenter.DefaultCenter.AddObserver(this, "StopMediumLoadingAnimation");
        NotificationCenter.DefaultCenter.AddObserver(this, "DisplayMediumLoadingMessage");
        NotificationCenter.DefaultCenter.AddObserver(this, "HideMediumLoadingMessage");
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "StartMediumLoadingAnimation");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "StopMediumLoadingAnimation");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "DisplayMediumLoadingMessage");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "HideMediumLoadingMessage");
    }

    void StartMediumLoadingAnimation()
    {
        // Cancelling first keeps a repeated start from stacking a second rotation tween on the
        // same ring.
        LeanTween.cancel(innerRing);

        innerRing.SetActive(true);
        outterRing.SetActive(true);

        // Tweens linearly from 0 to 360 and repeats forever (-1), so the ring turns at a steady
        // 360 / 2.5 = 144 degrees per second until cancelled.
        LeanTween.value(innerRing, 0f, 360f, duration)
                         .setEase(LeanTweenType.linear)
                         .setOnUpdate((float angle) => UpdateLoadingRotation(angle))
                         .setRepeat(-1);
    }

    void StopMediumLoadingAnimation()
    {
        innerRing.SetActive(false);
        outterRing.SetActive(false);

        LeanTween.cancel(innerRing);
    }

    void DisplayMediumLoadingMessage(Notification noti)
    {
        // The notification data must be a string; any other type makes this cast throw.
        string message = (string) noti.data;
        messageText.SetActive(true);
        messageText.GetComponent<Text>().text = message;
    }

    void HideMediumLoadingMessage()
    {
        messageText.SetActive(false);
    }

    void UpdateLoadingRotation(float angle)
    {
        RectTransform ringThingy = innerRing.GetComponent<RectTransform>();
        // Only the z angle drives the spin, and it is negated so the ring turns opposite to the
        // rising tween value.
        ringThingy.rotation = Quaternion.Euler(ringThingy.rotation.eulerAngles.x, ringThingy.rotation.eulerAngles.y, -angle);
    }
}
