/*
 * Base of the four camera blur controllers: Init puts a StackBlur effect, switched off, on the
 * camera this component sits on; ShowBlur and HideBlur switch it on and off.
 */
using StackBlur;
using UnityEngine;

public class CameraBlurBase : MonoBehaviour
{
	private BlurEffect blur;

	protected void Init() {
		blur = gameObject.AddComponent<BlurEffect>();
		blur.enabled = false;
	}

	protected void ShowBlur() {
		blur.enabled = true;
	}

	protected void HideBlur() {
		blur.enabled = false;
	}
}
