/*
 * Shows the target only while the animator's time is between showTime and hideTime, checked every
 * frame. Awake hides it first, so the object starts in the Hidden state.
 */
using UnityEngine;

public class ExternalAnimatorPlaybackTimeGameobjectEnabler : MonoBehaviour
{
    public enum State
    {
        Visible,
        Hidden
    };

    public GameObject target;
    public float showTime;
    public float hideTime;
    public Animator animator;
    public State state;

    /// <summary>
    /// Last time read from the animator, compared directly with showTime and hideTime; with
    /// showTime 2 and hideTime 5, a time of 3 shows the target.
    /// </summary>
    double m_currentTime;

    void Awake()
    {
        Hide();
    }

    void Show()
    {
        target.SetActive(true);
        state = State.Visible;
    }

    void Hide()
    {
        target.SetActive(false);
        state = State.Hidden;
    }

    void Update()
    {
        m_currentTime = animator.GetTime();

        //only change visibility when transitioning from visible to invisible or vice-versa
        if (m_currentTime > showTime && m_currentTime < hideTime && state == State.Hidden)
        {
            Show();
        }
        else if (m_currentTime < showTime || (m_currentTime > hideTime && state == State.Visible))
        {
            Hide();
        }
    }
}
