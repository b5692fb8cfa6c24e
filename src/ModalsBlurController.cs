/*
 * Blurs the camera behind modal dialogs when "StartModalsCameraBlur" is posted and removes the
 * blur on "StopModalsCameraBlur", using the base class's shared blur routines.
 */
using UnityEngine;

public class ModalsBlurController : CameraBlurBase
{
	void Start()
    {
        // Init runs before subscribing, so the blur is set up before either notification can
        // arrive.
        Init();

        NotificationCenter.DefaultCenter.AddObserver(this, "StartModalsCameraBlur");
        NotificationCenter.DefaultCenter.AddObserver(this, "StopModalsCameraBlur");
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "StartModalsCameraBlur");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "StopModalsCameraBlur");
    }

    void StartModalsCameraBlur()
    {
        ShowBlur();
    }

    void StopModalsCameraBlur()
    {
        HideBlur();
    }
}
