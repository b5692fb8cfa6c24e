/*
 * A face-effect template that, once Init has run, drives a set of anchor transforms for each
 * tracked face from fixed vertices of that face's tracked mesh. Init swaps in the filter and face
 * materials and hides the meshes. Update then shows or hides each face's mesh and beard renderer
 * by whether it is in view, and when the mesh is large enough it moves every anchor to its vertex.
 * Every list here is indexed in step with trackedMeshes, so each needs at least
 * trackedMeshes.Length entries in the same face order. Dispose hides the renderers and restores
 * shared state through CommonDispose.
 */
using UnityEngine;
using System.Collections.Generic;

public class SeventiesTemplate : TemplateCommon
{
	[SerializeField]
	private bool hasFilter;
	[SerializeField]
 	private Material m_faceMeshMaterial;
	[SerializeField]
	private Material m_videoMaterial;

	/// <summary>
	/// Mesh filters read by Update; entry i must belong to the same face as trackedMeshes[i].
	/// </summary>
	[SerializeField]
	private List<MeshFilter> trackedMeshFilters;

	[SerializeField]
	private List<Transform> beards;
    [SerializeField]
    private List<Transform> mouthCornerLefts;
    [SerializeField]
    private List<Transform> mouthCornerRights;
    [SerializeField]
    private List<Transform> jawLineLefts;
    [SerializeField]
    private List<Transform> jawLineRights;
    [SerializeField]
    private List<Transform> cheekLefts;
    [SerializeField]
    private List<Transform> cheekRights;
    [SerializeField]
    private List<Transform> upperLips;
    [SerializeField]
    private List<Transform> lowerLips;
    [SerializeField]
    private List<Transform> upperLipsLefts;
    [SerializeField]
    private List<Transform> upperLipsRights;
    [SerializeField]
    private List<Transform> lowerLipsLefts;
    [SerializeField]
    private List<Transform> lowerLipsRights;
    
    [SerializeField]
    private List<Renderer> beardSkinnedRenderer;

	public override void Init(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker)
	{
		CommonInit(videoCamera, objectsCamera, videoRenderer);
		
		// Identity scale with zero offset, used when no VideoController sits above the video
		// renderer.
		Vector4 orgScaleOffset = new Vector4(1, 1, 0, 0);
		
		VideoController vidController = videoRenderer.GetComponentInParent<VideoController>();
		if(vidController != null)
		{
			orgScaleOffset = vidController.CameraScaleOffset;
		}

		// The video renderer's material is replaced only with the filter enabled; CommonInit has
		// already saved the previous one for CommonDispose to put back.
		if(hasFilter)
		{
			m_videoMaterial.SetTexture("_MainTex", VideoTexture);
			m_videoMaterial.SetVector("_MainTexScaleOffset", orgScaleOffset);
			videoRenderer.material = m_videoMaterial;
		}
	
		for(int i=0; i<trackedMeshes.Length; i++)
		{
			trackedMeshes[i].material = m_faceMeshMaterial;
		
			// Meshes and beards start hidden; Update turns them on once a face is in view.
			trackedMeshes[i].enabled = false;
            beardSkinnedRenderer[i].enabled = false;
			// A render queue of 100 sits below the Geometry queue (2000), so the beard renderers
			// draw before opaque scene objects.
			beardSkinnedRenderer[i].material.renderQueue = 100;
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
		// Hides every mesh and beard renderer before CommonDispose restores the saved materials
		// and layers.
		for(int i=0; i<trackedMeshes.Length; i++)
		{
			trackedMeshes[i].enabled = false;
            beardSkinnedRenderer[i].enabled = false;

        }

        CommonDispose();
	}

	public override void EyesOpen(float amount) { }

	public override void MouthOpen(float amount) { }

	void Update ()
	{
		if(trackedMeshes!= null )
		{
			for(int i = 0; i<trackedMeshes.Length;++i)
			{
				Renderer meshRenderer = trackedMeshes[i];
			
				// A mesh whose x position has magnitude 9999 or more counts as out of view; for
				// example, x = 10000 hides both the mesh and its beard renderer.
				bool isInView = Mathf.Abs(meshRenderer.transform.position.x) < 9999f;

                meshRenderer.enabled = isInView;
                beardSkinnedRenderer[i].enabled = isInView;

				if(isInView)
				{
					// Vertex 334 is the highest index read below, so the mesh needs at least 335
					// vertices; a smaller or missing mesh leaves the anchors where they were.
					if(trackedMeshFilters[i].mesh != null && trackedMeshFilters[i].mesh.vertexCount > 334 )
					{
						// Vertices are in mesh-local coordinates and are assigned as
						// localPosition, so each anchor is placed relative to its own parent
						// transform.
						beards[i].localPosition = trackedMeshFilters[i].mesh.vertices[266];
						                          
						upperLips[i].localPosition = trackedMeshFilters[i].mesh.vertices[139];
						lowerLips[i].localPosition = trackedMeshFilters[i].mesh.vertices[128];

                        mouthCornerLefts[i].localPosition = trackedMeshFilters[i].mesh.vertices[87];
                        mouthCornerRights[i].localPosition = trackedMeshFilters[i].mesh.vertices[135];

                        jawLineLefts[i].localPosition = trackedMeshFilters[i].mesh.vertices[68];
                        jawLineRights[i].localPosition = trackedMeshFilters[i].mesh.vertices[196];

                        cheekLefts[i].localPosition = trackedMeshFilters[i].mesh.vertices[254];
                        cheekRights[i].localPosition = trackedMeshFilters[i].mesh.vertices[240];

                        upperLipsLefts[i].localPosition = trackedMeshFilters[i].mesh.vertices[307];
                        upperLipsRights[i].localPosition = trackedMeshFilters[i].mesh.vertices[334];

                        lowerLipsLefts[i].localPosition = trackedMeshFilters[i].mesh.vertices[317];
                        lowerLipsRights[i].localPosition = trackedMeshFilters[i].mesh.vertices[323];
                    }
				}
			}
		}
	}
}
