/*
 * A template that hides the tracked face meshes and keeps a back occluder behind the tracked head,
 * giving it the tracked face mesh each frame. Init caches the occluder and face mesh filters, asks
 * the tracker to fill eyes and mouth, and sets the sunlight materials' render queue. Dispose
 * re-enables the face meshes and clears the tracker flag before CommonDispose.
 */
using UnityEngine;
using System.Collections.Generic;

public class SolarSystemTemplate : TemplateCommon
{
	
	GameObject planets;

	public Transform backOccludorTrans;
	private MeshFilter backOccludorMeshFilter;
	private MeshFilter trackedMeshFilter;
	
    [SerializeField]
    private List<Material> sunlightMat;

	[SerializeField]
	private List<GameObject> planetObjects;

	[SerializeField]
	private Transform objectsCamTrans;

	[SerializeField]
	private Transform solarSystemMiddle;

    private Tracker m_tracker;

	void Start ()
	{
		// Fetches the same filters as Init, so Update has them whichever of Start or Init runs
		// first.
		backOccludorMeshFilter = backOccludorTrans.GetComponent<MeshFilter>();
		trackedMeshFilter = trackedMeshes[0].GetComponent<MeshFilter>();
	}

	public override void Init(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker)
	{
		CommonInit(videoCamera, objectsCamera, videoRenderer);
		backOccludorMeshFilter = backOccludorTrans.GetComponent<MeshFilter>();
		trackedMeshFilter = trackedMeshes[0].GetComponent<MeshFilter>();


		
		foreach(Renderer ren in trackedMeshes)
			ren.enabled = false;

        m_tracker = tracker;
        if (m_tracker != null)
        {
            m_tracker.fillEyesAndMouth = true;
        }

        // Replaces the serialized value with the transform of the camera tagged MainCamera, so
        // such a camera must exist when Init runs.
        objectsCamTrans = Camera.main.gameObject.transform;

        foreach (Material mat in sunlightMat)
        {
            // 1959 is just below the Geometry queue (2000), so these materials draw before opaque
            // geometry.
            mat.renderQueue = 1959;
        }
    }

  	public override void MusicBeat() { }

  	public override void KeyEvent() { }

 	public override void Prepare() { }

  	public override void Play() { }

  	public override void Stop() { }

  	public override void Pause() { }

  	public override void Resume() { }

	public override void Preview() { }

	public override void Dispose ()
	{
		foreach(Renderer ren in trackedMeshes)
			ren.enabled = true;

        if (m_tracker != null)
        {
            m_tracker.fillEyesAndMouth = false;
        }

        CommonDispose();
	}

  public override void EyesOpen(float amount) { }

  public override void MouthOpen(float amount) { }

	void Update ()
	{
		
				foreach(Renderer ren in trackedMeshes)
		{
			// Places the occluder 0.347 units behind the mesh, facing away: a mesh at (0,0,5)
			// facing +z puts it at (0,0,4.653) facing -z. With several tracked meshes each pass
			// overwrites the last, while the mesh copied is always the first one's.
			backOccludorTrans.position	=  ren.transform.position + (-ren.transform.forward * 0.347f);
	        backOccludorTrans.forward =  -ren.transform.forward;
			backOccludorMeshFilter.mesh = trackedMeshFilter.mesh;
		
		}
	}
}
