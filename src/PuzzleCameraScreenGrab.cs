/*
 * Captures one frame of the screen: Start allocates a screen-sized RGB24 texture with mipmaps. The
 * first OnPostRender after that reads the frame into the texture and sets GrabedScreen, so later
 * frames are skipped. OnDestroy destroys the texture.
 */
using UnityEngine;

public class PuzzleCameraScreenGrab : MonoBehaviour 
{
	public Texture2D ScreenGrabTexture;
	private bool GrabedScreen = false;

	// Use this for initialization
	void Start () 
	{
		ScreenGrabTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, true);
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	void OnDestroy()
	{
		Destroy(ScreenGrabTexture);
	}

	void OnPostRender()
	{
		if(!GrabedScreen)
		{
			Debug.Log("GRAB SCREEN");
			if(ScreenGrabTexture == null)
			{
				Debug.Log("SCREEN GRAB TEXTURE IS NULL");
			}
			else
			{
				ScreenGrabTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
				ScreenGrabTexture.Apply();
				GrabedScreen = true;
			}

		}
	}
}
