/*
 * Spins an inner ring like the medium loader, but is called directly and also shows and hides its
 * own GameObject. Starting cancels any running spin and begins an endless 2.5 s turn. Stopping
 * cancels the spin and hides everything. Pausing cancels the spin and leaves the ring at its
 * current angle.
 */
using UnityEngine;

public class SmallLoadingAnimationController : MonoBehaviour
{
    public GameObject outterRing;
    public GameObject innerRing;
    
    float duration = 2.5f;

    public void StartLoadingAnimation()
    {
        LeanTween.cancel(innerRing);

        this.gameObject.SetActive(true);

        innerRing.SetActive(true);
        outterRing.SetActive(true);

        LeanTween.value(innerRing, 0f, 360f, duration)
                         .setEase(LeanTweenType.linear)
                         .setOnUpdate((float angle) => UpdateLoadingRotation(angle))
                         .setRepeat(-1);
    }

    void PauseLoadingAnimation()
    {
        LeanTween.cancel(innerRing);
    }

    public void StopLoadingAnimation()
    {
        LeanTween.cancel(innerRing);

        innerRing.SetActive(false);
        outterRing.SetActive(false);

        this.gameObject.SetActive(false);
    }

    void UpdateLoadingRotation(float angle)
    {
        RectTransform ringThingy = innerRing.GetComponent<RectTransform>();
        ringThingy.rotation = Quaternion.Euler(ringThingy.rotation.eulerAngles.x, ringThingy.rotation.eulerAngles.y, -angle);
    }
}
