/*
 * Plays short comic-style videos at random intervals on randomly chosen planes, while tracked face
 * meshes get a pop-art material. Init caches and hides each plane's MeshRenderer, repositions the
 * planes on tablets, and adds a PopArtZScale to every tracked mesh. Play starts VideosRoutine,
 * which waits, loads a new video onto a plane and then starts its own successor. As a result
 * vidRoutine always holds the routine that is currently waiting, and Pause, Stop and Dispose end
 * the chain through it. A plane is shown only once its player reports ready, and is hidden again
 * on an error or a stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PopArtTemplate : TemplateCommon
{
	public Transform[] tabletPos;
	public MediaPlayerCtrl[] videoPlanes;
	/// <summary>
	/// MeshRenderers of videoPlanes at the same index, filled by Init.
	/// </summary>
	private MeshRenderer[] vidRenders;

	[ Range( 5f , 8f ) ]
	public float minTimeBetweenVids;
	[ Range( 6 , 10 ) ]
	public float maxTimeBetweenVids;

	private string[] videoFilenames = new string[4]
	{
		"ComicArtVids/BOOM_chroma.mp4" ,
		"ComicArtVids/POP_chroma.mp4" ,
		"ComicArtVids/POW_chroma.mp4" ,
		"ComicArtVids/YEAH_chroma.mp4"
	};

	private int previousVidIndex;
	private int previousPlaneIndex;

	private MediaPlayerCtrl currentVidPlayer;
	private MeshRenderer currentMeshRender;
	private Coroutine vidRoutine;
	private Texture2D coverTexture;

	[ SerializeField]
	private Material m_popArtMaterial;

	public override void Init( Camera videoCamera , Camera objectsCamera , Renderer videoRenderer , Tracker tracker )
	{
		CommonInit( videoCamera , objectsCamera , videoRenderer );

		vidRenders = new MeshRenderer[videoPlanes.Length];
    
		for( int i = 0; i < videoPlanes.Length; i++ )
		{
			MediaPlayerCtrl vidPlane = videoPlanes[i];

			vidRenders[i] = vidPlane.GetComponent<MeshRenderer>();
			vidRenders[i].enabled = false;
    
			if( DeviceHelper.Instance.IsTabletDevice() )
			{
				vidRenders[i].transform.localScale = new Vector3( 0.09f , 0.09f , 0.09f );
				// On tablets, tabletPos[i] supplies each plane's position, so tabletPos needs at
				// least as many entries as videoPlanes.
				vidRenders[i].transform.localPosition = tabletPos[i].localPosition;
			}
		}

		foreach ( Renderer renderer in this.trackedMeshes )
		{
			renderer.material = m_popArtMaterial;

			// Each call to Init adds another component to every tracked mesh.
			renderer.gameObject.AddComponent<PopArtZScale>();
		}
	}

	public override void Dispose()
	{
		CommonDispose();

		if ( currentVidPlayer != null )
		{
			currentVidPlayer.Stop();
			currentVidPlayer.UnLoad();
			currentMeshRender.enabled = false;
		}

		Destroy( coverTexture );

		if ( vidRoutine != null )
		{
			StopCoroutine( vidRoutine );
			vidRoutine = null;
		}
	}

	public override void Pause()
	{
		if( currentVidPlayer != null )
		{
			currentVidPlayer.Pause();
		}

		if( vidRoutine != null )
		{
			StopCoroutine( vidRoutine );
			vidRoutine = null;
		}
	}

	public override void Prepare()
	{

	}

	public override void Play()
	{
		print( "Playing stuff!" );
		vidRoutine = StartCoroutine( VideosRoutine() );
	}

	public override void Preview()
	{

	}

	public override void Resume()
	{
		if( currentVidPlayer != null )
		{
			currentVidPlayer.Play();
		}
		// Starts a fresh routine, so after a resume the full random wait runs again before the
		// next video.
		vidRoutine = StartCoroutine( VideosRoutine() );
	}

	public override void Stop()
	{
		if( currentVidPlayer != null )
		{
			currentVidPlayer.Stop();
			currentMeshRender.enabled = false;
		}

		if( vidRoutine != null )
		{
			StopCoroutine( vidRoutine );
			vidRoutine = null;
		}
	}

	private IEnumerator VideosRoutine()
	{
		yield return new WaitForSeconds( UnityEngine.Random.Range( minTimeBetweenVids , maxTimeBetweenVids ) );

		int vidIndex = UnityEngine.Random.Range( 0 , videoFilenames.Length );
		int planeIndex = UnityEngine.Random.Range( 0 , videoPlanes.Length );
    
		// These loops keep drawing until the video and plane both differ from last time, so each
		// list needs at least two entries for them to end. Both previous indices start at 0, so
		// the first round never picks video 0 or plane 0.
		while( vidIndex == previousVidIndex )
		{
			vidIndex = UnityEngine.Random.Range( 0 , videoFilenames.Length );
		}
    
		while( planeIndex == previousPlaneIndex )
		{
			planeIndex = UnityEngine.Random.Range( 0 , videoPlanes.Length );
		}
    
		previousPlaneIndex = planeIndex;
		previousVidIndex = vidIndex;

		string randomVid = videoFilenames[vidIndex];

		if( currentVidPlayer != null )
		{
			currentVidPlayer.Stop();
			currentVidPlayer.m_strFileName = string.Empty;

			currentMeshRender.enabled = false;
		}
    
		currentVidPlayer = videoPlanes[planeIndex];
		currentMeshRender = vidRenders[planeIndex];

		print("Playing video: " + randomVid + " On obj: " + currentVidPlayer.gameObject.name );

		currentMeshRender.enabled = false;
    
		// Removing each handler before adding it keeps exactly one subscription when a plane is
		// reused.
		currentVidPlayer.OnReady -= HandleVidReady;
		currentVidPlayer.OnReady += HandleVidReady;
    
		currentVidPlayer.OnVideoError -= HandleVidError;
		currentVidPlayer.OnVideoError += HandleVidError;

		Destroy(coverTexture);
		// A new 8×8 solid green cover replaces the previous one, which is destroyed first.
		coverTexture = new Texture2D(8, 8, TextureFormat.RGBA32, false);

		Color[] cols = coverTexture.GetPixels();

		for (int i = 0; i < cols.Length; i++)
			cols[i] = Color.green;

		coverTexture.SetPixels(cols);
		// Uploads the pixels without mipmaps and makes the texture no longer readable, freeing its
		// CPU-side copy.
		coverTexture.Apply(false, true);
		currentVidPlayer.SetCoverTexture(coverTexture);

		currentVidPlayer.Load(randomVid);
    
		// Chains the next round; this routine ends right after.
		vidRoutine =  StartCoroutine(VideosRoutine());
	}

	void HandleVidReady()
	{
		print("Vid loaded!");

		currentVidPlayer.Play();

		// The plane becomes visible only after loading has finished.
		currentMeshRender.enabled = true;
	}

	void HandleVidError( MediaPlayerCtrl.MEDIAPLAYER_ERROR errorCode , MediaPlayerCtrl.MEDIAPLAYER_ERROR errorCodeExtra )
	{
		Debug.LogError( "Error: " + errorCode.ToString() + " Extra: " + errorCodeExtra.ToString());

		currentMeshRender.enabled = false;
	}

	void Update()
	{
		foreach ( Renderer renderer in this.trackedMeshes )
		{
			renderer.enabled = Mathf.Abs( renderer.transform.position.x ) < 9999f;
		}
	}
}
