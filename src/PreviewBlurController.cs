/*
 * Adds or removes the camera blur behind the clip preview on "StartPreviewCameraBlur" and
 * "StopPreviewCameraBlur", reusing the base class's blur. Init runs before subscribing, so the
 * blur is ready first.
 */
using UnityEngine;

public class PreviewBlurController : CameraBlurBase
{
	void Start()
    {
        Init();

        NotificationCenter.DefaultCenter.AddObserver(this, "StartPreviewCameraBlur");
        NotificationCenter.DefaultCenter.AddObserver(this, "StopPreviewCameraBlur");
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "StartPreviewCameraBlur");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "StopPreviewCameraBlur");
    }

    void StartPreviewCameraBlur()
    {
        ShowBlur();
    }

    void StopPreviewCameraBlur()
    {
        HideBlur();
    }
}
