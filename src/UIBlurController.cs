/*
 * Shows the UI camera blur on StartUICameraBlur and hides it on StopUICameraBlur, with no device
 * check. Init from the base class runs before the observers are added.
 */
using UnityEngine;
using UnityEngine.UI;
using StackBlur;

public class UIBlurController : CameraBlurBase
{
	private void Start()
	{
		Init();
		
		NotificationCenter.DefaultCenter.AddObserver(this, "StartUICameraBlur");
		NotificationCenter.DefaultCenter.AddObserver(this, "StopUICameraBlur");
	}
	
	private void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this, "StartUICameraBlur");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "StopUICameraBlur");
	}
	
	private void StartUICameraBlur()
	{
		ShowBlur();
	}
	
	private void StopUICameraBlur()
	{
		HideBlur();
	}
}
