/*
 * A face template that repaints the first tracked face with a material sampling the live camera
 * texture, and pins a nose and two overlay meshes to that face. Init asks the tracker to fill eyes
 * and mouth and points the video renderer and face material at the video texture using the
 * camera's scale and offset. It also caches a mesh filter for each tracked renderer. Update keeps
 * the face material's camera texture current and copies the tracked mesh onto the overlays each
 * frame. Dispose clears the tracker flag and hands back to CommonDispose.
 */
using UnityEngine;
using System.Collections.Generic;

public class SnowmanTemplate : TemplateCommon 
{
	[SerializeField]
	private Material m_videoMaterial;

	[SerializeField]
	private Material m_trackedFaceMaterial;

	[SerializeField]
	private GameObject m_nose;

	[SerializeField]
	private MeshFilter m_faceOverlay;
	[SerializeField]
	private MeshFilter m_blushOverlay;

	/// <summary>
	/// Passed to both the face and overlay shaders as _ZOffset.
	/// </summary>
	[SerializeField]
	private float m_faceOffsetDistance = 0.05f;

    private bool m_initialised = false;

	private Tracker m_tracker;

	/// <summary>
	/// Rebuilt in Init in step with trackedMeshes, which CommonInit may have shortened.
	/// </summary>
	private List<MeshFilter> trackedMeshFilters = new List<MeshFilter>();

	public override void Init(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker)
	{
		CommonInit(videoCamera, objectsCamera, videoRenderer);

        m_tracker = tracker;
        if (m_tracker != null)
        {
            m_tracker.fillEyesAndMouth = true;
        }

		Vector4 orgScaleOffset = new Vector4(1, 1, 0, 0);
		VideoController vidController = videoRenderer.GetComponentInParent<VideoController>();
		if(vidController != null)
		{
			orgScaleOffset = vidController.CameraScaleOffset;
		}

		m_videoMaterial.SetTexture("_MainTex", VideoTexture);
		m_videoMaterial.SetVector("_MainTexScaleOffset", orgScaleOffset);

		trackedMeshFilters.Clear();
        for(int i=0; i<trackedMeshes.Length; ++i)
        {
    		trackedMeshFilters.Add(trackedMeshes[i].GetComponent<MeshFilter>());
       }

		// Must come before the face setup below, which reads _MainTex back from
		// VideoRenderer.material and so gets the video texture just set on m_videoMaterial.
		videoRenderer.material = m_videoMaterial;
		
		// Set main tracked meshes material
		Renderer faceMesh = trackedMeshes[0];
		// Only the first tracked mesh, read just above, gets the face material; the overlay
		// receives the same camera texture, scale-offset and depth offset.
		if(faceMesh != null)
		{
			faceMesh.material = m_trackedFaceMaterial;
			faceMesh.material.SetTexture("_CameraTex", VideoRenderer.material.GetTexture("_MainTex"));
			faceMesh.material.SetVector("_CameraTexScaleOffset", orgScaleOffset);
			faceMesh.material.SetFloat("_ZOffset", m_faceOffsetDistance);
		
			Renderer overLayRendered = m_faceOverlay.GetComponent<Renderer>();

			overLayRendered.material.SetTexture("_CameraTex", VideoRenderer.material.GetTexture("_MainTex"));
			overLayRendered.material.SetVector("_CameraTexScaleOffset", orgScaleOffset);

			overLayRendered.material.SetFloat("_ZOffset",  m_faceOffsetDistance);
		}

        m_initialised = true;
    }

	public override void MusicBeat() { }

	public override void KeyEvent() { }

	public override void Prepare() { }

	public override void Play() { }

	public override void Stop() { }

	public override void Pause() { }

	public override void Resume() { }

	public override void Preview() { }

  public override void Dispose()
	{
        m_initialised = true;
        // Turns off the eye and mouth fill that Init turned on, before CommonDispose restores
        // cameras and materials.
        if (m_tracker != null)
        {
            m_tracker.fillEyesAndMouth = false;
        }
        CommonDispose();
				
	}

  public override void EyesOpen(float amount) { }

  public override void MouthOpen(float amount) { }

  void Update()
  {
		if(trackedMeshes != null && trackedMeshes.Length > 0)
		{
			if(trackedMeshFilters[0] != null )
			{
				// Re-points _CameraTex when it is unset or when the material's main texture no
				// longer matches the video renderer's _MainTex.
				if(trackedMeshes[0].material.GetTexture("_CameraTex") == null || (trackedMeshes[0].material.mainTexture != VideoRenderer.material.GetTexture("_MainTex")))
				{
					trackedMeshes[0].material.SetTexture("_CameraTex", VideoRenderer.material.GetTexture("_MainTex"));
				}
			
				Mesh mesh = trackedMeshFilters[0].mesh;

				// Vertex 234 is read below, so the mesh needs at least 235 vertices.
				if(mesh != null && mesh.vertexCount > 234)
				{
					mesh = trackedMeshFilters[0].mesh;
			
					m_nose.transform.localPosition = mesh.vertices[234];

					// Both overlays take the tracked mesh itself, so they deform with the face
					// each frame.
					m_faceOverlay.mesh = mesh;
					m_blushOverlay.mesh = mesh;
				
					Renderer overLayRendered = m_faceOverlay.GetComponent<Renderer>();
					overLayRendered.material.SetTexture("_CameraTex", VideoRenderer.material.GetTexture("_MainTex"));
				}

			}
			else
			{
				Debug.Log("NO tracked Meshfilters");
			}
		}
    }
}
