/*
 * Reports device traits used to choose recording settings: the build year from the native
 * CalromexLib helper, and the SDK level and screen shape from Android and Unity. A lazily created
 * singleton holds the component, and GetRecordResolution packs its result into a DeviceResolution.
 */
using UnityEngine;

public class DeviceHelper : MonoBehaviour {
	static DeviceHelper instance = null;

	/// <summary>
	/// Singleton property that will auto create instance if it don't exist.
	/// </summary>
	public static DeviceHelper Instance
	{
		get
		{
			// Unity's overloaded bool test also treats a destroyed instance as missing, so a fresh
			// object is created after destruction.
			if (!instance)
			{
				GameObject DeviceHelperGameObject = new GameObject("DeviceHelper");
				instance = DeviceHelperGameObject.AddComponent<DeviceHelper>();

				// Keeps the helper alive across scene loads, so the singleton reference stays
				// valid.
				DontDestroyOnLoad(instance);
			}
			return instance;
		}
	}

	/// <summary>
	/// Returns true if device's year is < 2014
	/// ** CURENTLY NOT IN USE **
	/// </summary>
	/// <returns></returns>
	public bool IsLowEndDevice()
	{
		int year = GetDeviceYear();

		if (year < 2014) 
		{ 
			return true;
		}

		return false;
	}
		
	/// <summary>
	/// Returns the device build year
	/// </summary>
	/// <returns></returns>
	private int GetDeviceYear()
	{
		int year = -1;

		using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (var activity = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				using (AndroidJavaObject CalromexLib = new AndroidJavaObject("com.ixvotra.calromex.CalromexLib", activity))
				{
					year = CalromexLib.Call<int>("getDeviceYear");
				}
			}
		}

		return year;
	}

	/// <summary>
	/// Returns camera resolution and video encoding resolution.
	/// </summary>
	/// <returns></returns>
	public DeviceResolution GetRecordResolution() 
	{
		int camWidth = 1280;
		int camHeight = 720;
		int vidWidth = 1280;
		int vidHeight = 720;

		int sdkInt = -1;
		using (var version = new AndroidJavaClass ("android.os.Build$VERSION")) 
		{
			sdkInt = version.GetStatic<int> ("SDK_INT");
		}
		
		// This screen aspect ratio later scales the returned width, so the result depends on
		// orientation.
		float ratio = (float)Screen.width / (float)Screen.height;
		int maxSize = 420;

		if (sdkInt < 20) 
		{
			maxSize = 420;
		} 
		else if (sdkInt < 21) 
		{
			maxSize = 460;
		} 
		else if (sdkInt <= 22) 
		{
			maxSize = 720;
		}  
		else 
		{
			maxSize = 720;
		}

		// Screen width also caps the size. A 540-pixel-wide screen gives floor(540 / 1.5) = 360,
		// which forces the 960x540 tier even on newer SDKs.
		maxSize = Mathf.Min(maxSize, Mathf.FloorToInt(Screen.width / 1.5f));

		if (maxSize <= 460) 
		{
			camWidth = 960;
			camHeight = 540;
			vidWidth = 960;
			vidHeight = 540;
		} 
		else 
		{
			camWidth = 1280;
			camHeight = 720;
			vidWidth = 1280;
			vidHeight = 720;
		}

		// Width is derived from height and the screen ratio. A 1920x1080 landscape screen gives
		// 720 * 1.778 ≈ 1280, while a 1080x1920 portrait screen gives round(720 * 0.5625) = 405.
		int vidWidthModified = Mathf.RoundToInt(vidHeight * ratio);

		// Camera and video get the same derived size, width first and then height.
		return new DeviceResolution(vidWidthModified, vidHeight, vidWidthModified, vidHeight);
	}
		
	/// <summary>
	/// Determines if tablet.
	/// ** CURRENTLY NOT IN USE **
	/// </summary>
	/// <returns><c>true</c> if is tablet; otherwise, <c>false</c>.</returns>
	public bool IsTabletDevice()
	{
		float ratio = (float)Screen.width / (float)Screen.height;

		// A 2048x1536 screen has ratio 1.33 and counts as a tablet, while 1920x1080 at 1.78 does
		// not.
		if (ratio < 1.4f) 
		{ 
			return true;
		} 

		return false;
	}

	/// <summary>
	/// Determines if is iPhone5 family
	/// NOT IMPLEMENTED
	/// </summary>
	/// <returns><c>true</c> if is iphon5 family; otherwise, <c>false</c>.</returns>
	public bool IsIPhone5Family()
	{
		return false;
	}
}

/// <summary>
/// Device resolution class holds the vactual camera resolutiona and encoding.
/// </summary>
public class DeviceResolution {

	/// <summary>
	/// Argument order is camera width, camera height, video width, video height. The values are
	/// fixed here because the setters are private.
	/// </summary>
	public DeviceResolution(int camWidth, int camHeight, int  vidWidth, int vidHeight){
		this.camWidth = camWidth;
		this.camHeight = camHeight;
		this.vidWidth = vidWidth;
		this.vidHeight = vidHeight;
	}
	
	public int vidWidth { get; private set; }
	public int vidHeight { get; private set; }
	public int camWidth { get; private set; }
	public int camHeight { get; private set; }
}
