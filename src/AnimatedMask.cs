/*
 * The selection highlight of a carousel item: while playing, the target (the item's cover) pulses,
 * growing by the given fraction of its size and back twice a second. Stop gives it back its scale.
 */
using UnityEngine;

public class AnimatedMask : MonoBehaviour
{
	private GameObject target;
	private Vector3 targetScale;
	private float amount;
	private float startTime;

	public void Play(GameObject target, float amount) {
		Stop(this.target);
		this.target = target;
		this.amount = amount;
		targetScale = target.transform.localScale;
		startTime = Time.time;
	}

	public void Stop(GameObject target) {
		if (target && target == this.target) {
			target.transform.localScale = targetScale;
			this.target = null;
		}
	}

	private void Update() {
		if (target) {
			target.transform.localScale = targetScale * (1f + amount * Mathf.PingPong((Time.time - startTime) * 4f, 1f));
		}
	}
}
