/*
 * Lays a camera-sampling material over every tracked face. Init optionally swaps the video
 * renderer onto a video material. It then feeds that renderer's main texture and the camera
 * scale/offset into each tracked mesh's material and hides the meshes. Update shows each mesh only
 * while the tracker keeps it near the camera, and Dispose turns off the tracker's eye and mouth
 * filling before the shared teardown.
 */
using UnityEngine;


public class DayOfTheDeadTemplate : TemplateCommon
{
    [SerializeField]
    private Material m_videoMaterial;

    private MeshFilter[]    m_trackedMeshFilters;
	private Tracker			m_tracker;
	private bool			m_initalized = false;

    override public void Init(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker)
    {
        CommonInit(videoCamera, objectsCamera, videoRenderer);

		m_tracker = tracker;
		if (m_tracker != null)
			m_tracker.fillEyesAndMouth = true;

		// Setup camera
		Vector4 cameraScaleOffset = new Vector4(1, 1, 0, 0);
		VideoController videoController = videoRenderer.GetComponentInParent<VideoController>();
		if (videoController != null)
			cameraScaleOffset = videoController.CameraScaleOffset;
	
        // Setup the video material
        if (m_videoMaterial != null)
        {
            videoRenderer.material = m_videoMaterial;
            videoRenderer.material.SetTexture("_MainTex", VideoTexture);
            videoRenderer.material.SetVector("_MainTexScaleOffset", cameraScaleOffset);
        }

		m_trackedMeshFilters = new MeshFilter[trackedMeshes.Length];
		for (int i=0; i<trackedMeshes.Length; ++i)
		{
			trackedMeshes[i].enabled = false;

			m_trackedMeshFilters[i] = trackedMeshes[i].GetComponent<MeshFilter>();

			// Reads videoRenderer.material after the possible swap above, so the mesh samples
			// whichever material the renderer ended up with.
			trackedMeshes[i].material.SetTexture("_CameraTex", videoRenderer.material.mainTexture);
			trackedMeshes[i].material.SetVector("_CameraTexScaleOffset", cameraScaleOffset);
		}

		m_initalized = true;
	}

	private void Update()
	{			
		// Stays false until Init completes, so Update does nothing before then.
		if (m_initalized==true)
		{
			for (int i = 0; i < trackedMeshes.Length; ++i) 
			{
				// For example, x = 0.2 shows the mesh, while x = 10000 hides it.
				bool bEnabled = Mathf.Abs (trackedMeshes[i].transform.position.x) < 9999.0f;

				// Set the active state of the meshes using the x-axis, as we position untracked faces 
				// very far away from the camera if they are not visible.
				trackedMeshes[i].enabled = bEnabled;
			}
		}
	}

    override public void Prepare()
    {
    }

    override public void MusicBeat()
    {
    }

    override public void KeyEvent()
    {
    }

    override public void Play()
    {
    }

    override public void Stop()
    {
    }

    override public void Pause()
    {
    }

    override public void Resume()
    {
    }

    override public void Preview()
    {
    }

    /// <summary>
    /// Leaves the meshes' enabled state as it is; it only turns off eye and mouth filling before
    /// the shared teardown.
    /// </summary>
    override public void Dispose()
    {
        if ( m_tracker != null )
            m_tracker.fillEyesAndMouth = false;

        CommonDispose();
    }
}
