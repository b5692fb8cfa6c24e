/*
 * Blurs the video view when StartVideoCameraBlur is posted, except on low-end devices.
 * StopVideoCameraBlur always removes the blur. Init from the base class runs before the observers
 * are added.
 */
using UnityEngine;

public class TemplateBlurController : CameraBlurBase
{
	private void Start()
	{
		Init();
		
		NotificationCenter.DefaultCenter.AddObserver(this, "StartVideoCameraBlur");
		NotificationCenter.DefaultCenter.AddObserver(this, "StopVideoCameraBlur");
	}
	
	private void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this, "StartVideoCameraBlur");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "StopVideoCameraBlur");
	}
	
	private void StartVideoCameraBlur()
	{
		if (!DeviceHelper.Instance.IsLowEndDevice())
		{
			ShowBlur();
		}
	}
	
	private void StopVideoCameraBlur()
	{
		HideBlur();
	}
}
