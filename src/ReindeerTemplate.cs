using UnityEngine;
using System.Collections.Generic;
public class ReindeerTemplate : TemplateCommon {
	
	
	// Details of the tracker we are associated with
	private Tracker m_tracker;

    [SerializeField] 
    private GameObject m_redNoseVFX;
    [SerializeField]
    private GameObject[] m_leftForeheadAnchor;
    [SerializeField]
    private GameObject[] m_rightForeheadAnchor;
    private List<MeshFilter> trackedMeshFilters = new List<MeshFilter>();

    public override void Init(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker)
	{
        CommonInit(videoCamera, objectsCamera, videoRenderer);

        // Cached reference to the tracker for the scanning 
        m_tracker = tracker;

        if (m_tracker != null)
        {
            m_tracker.fillEyesAndMouth = false;
        }

        // Apply the live feed ready for it to get the camera aspect ratio options
        Vector4 _videoTextureScaleOffset = new Vector4(1.0f, 1.0f, 0, 0);
        VideoController _videocontroller = videoRenderer.GetComponentInParent<VideoController>();
        if (_videocontroller != null)
        {
            _videoTextureScaleOffset = _videocontroller.CameraScaleOffset;
        }
    
		trackedMeshFilters.Clear();
        // Add the meshes on each of the tracked meshes
        for (int i = 0; i < trackedMeshes.Length; i++)
		{
			trackedMeshFilters.Add(trackedMeshes[i].GetComponent<MeshFilter>());
            Material _trackedMeshMaterial = trackedMeshes[i].GetComponent<Renderer>().material;
            _trackedMeshMaterial.SetTexture("_CameraTex", VideoTexture);
            _trackedMeshMaterial.SetVector("_CameraTexScaleOffset", _videoTextureScaleOffset);
        }
    }
	
	// Update the overlay meshes
	void Update()
	{
		// Only update meshes if we are initialized
		if(trackedMeshes != null && trackedMeshes.Length > 0)
		{
			for(int i = 0; i < trackedMeshes.Length; i++)
			{
				// Scan the trackables
				bool visible = Mathf.Abs (trackedMeshes[i].transform.position.x) < 9999;
				
				// If visible hide the clip else show it
				trackedMeshes[i].enabled = visible;
				
				//update the texture in case it is visible again. (r facemask not detected initially)
				if (visible && trackedMeshFilters[i].mesh != null && trackedMeshFilters[i].mesh.vertexCount > 255) {
					
					
					
					Mesh _actualMesh = trackedMeshFilters[i].mesh;
					
					if (i==0)
                    {
                        m_redNoseVFX.transform.localPosition = _actualMesh.vertices[234];
                    }
                    m_leftForeheadAnchor[i].transform.localPosition = _actualMesh.vertices[255];
                    m_rightForeheadAnchor[i].transform.localPosition = _actualMesh.vertices[187];

                }
			}
		}

	}

	#region Unused Interface Methods

	// Required to extend the base abstract class
	public override void Prepare()
	{
		// Nothing to do
	}

	// Required to extend the base abstract class
	public override void MusicBeat()
	{
		// Nothing to do
	}
	
	// Required to extend the base abstract class
	public override void KeyEvent()
	{
		// Nothing to do
	}
	
	// Required to extend the base abstract class
	public override void Play()
	{
		// Nothing to do
	}
	
	// Required to extend the base abstract class
	public override void Stop()
	{
		// Nothing to do
	}
	
	// Required to extend the base abstract class
	public override void Pause()
	{
		// Nothing to do
	}
	
	// Required to extend the base abstract class
	public override void Resume()
	{
		// Nothing to do
	}
	
	
	
	// Required to extend the base abstract class
	public override void Preview()
	{
		// Nothing to do
	}
	
	// Required to extend the base abstract class
	public override void Dispose()
	{
		// Common dispose
		CommonDispose();
	}
	#endregion
}
