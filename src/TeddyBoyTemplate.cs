/*
 * A template that pairs each tracked face mesh with a shadow renderer sharing the same mesh. Init
 * sets the video material, asks the tracker to fill eyes and mouth, hides both sets, and caches
 * their mesh filters in parallel arrays. Update runs only after Init has finished; it copies each
 * tracked mesh to its shadow and toggles both by whether the face is in view.
 */
using UnityEngine;

public class TeddyBoyTemplate : TemplateCommon 
{
	[SerializeField]
	private Material m_videoMaterial;

	[SerializeField]
	private Renderer[] m_shadowMeshes;

    private Tracker m_tracker;

	private MeshFilter[] m_trackedMeshFilters;
	private MeshFilter[] m_shadowMeshFilters;

	private bool m_initalized = false;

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

		videoRenderer.material = m_videoMaterial;

		// Sized from trackedMeshes after CommonInit, which can cut it to two entries on low-end
		// devices.
		m_trackedMeshFilters = new MeshFilter[trackedMeshes.Length];
		m_shadowMeshFilters = new MeshFilter[trackedMeshes.Length];
		
		for(int i=0; i<trackedMeshes.Length; i++)
		{
			trackedMeshes[i].enabled = false;
			m_shadowMeshes[i].enabled = false;
	
			m_trackedMeshFilters[i] = trackedMeshes[i].GetComponent<MeshFilter>();
			m_shadowMeshFilters[i] = m_shadowMeshes[i].GetComponent<MeshFilter>();
		}

		m_initalized = true;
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
		for(int i=0; i<trackedMeshes.Length; i++)
		{
			trackedMeshes[i].enabled = false;
			m_shadowMeshes[i].enabled = false;
		}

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
		// Without this flag, Update would read filter arrays that only Init creates.
		if(m_initalized)
		{
			for(int i=0; i<trackedMeshes.Length; i++)
			{
				// Shares the tracked mesh so the shadow deforms with the face.
				m_shadowMeshFilters[i].mesh = m_trackedMeshFilters[i].mesh;

				// Out of view when |x| is 9999 or more, in which case both renderers are hidden.
				bool isTracking = Mathf.Abs(trackedMeshes[i].transform.position.x) < 9999f;

				trackedMeshes[i].enabled = isTracking;
				m_shadowMeshes[i].enabled = isTracking;
			}
		}
	}
}
