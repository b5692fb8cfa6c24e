/*
 * Combines tracked face meshes with blush overlays, hair renderers and groups of rigid bodies, all
 * indexed by tracked mesh, so each list needs at least as many entries as trackedMeshes. Update
 * shows a mesh, its blush and its hair only while the mesh is visible, and lets physics drive that
 * index's rigid bodies only during that time. Dispose hides the meshes and hair, makes every rigid
 * body kinematic and turns off the tracker's eye and mouth filling.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Wraps a list so that a list of these can be serialized, since Unity does not serialize nested
/// lists directly.
/// </summary>
[System.Serializable]
public class RigidBodyHolder
{
   public List<Rigidbody> rigidBodies;
}

public class HarajukuTemplate : TemplateCommon
{
   [SerializeField]
   List<Renderer> hairRenderers;

   [SerializeField]
   private List<Renderer> blushRenderer;

   [SerializeField]
   private List<MeshFilter> blushMeshFilters;

   [SerializeField]
   private List<RigidBodyHolder> rigidBodyHolders;
   private Tracker m_tracker;

   /// <summary>
   /// Holds each index's visibility from the previous frame. It is allocated all false in Init, so
   /// the first visible frame counts as a change to shown.
   /// </summary>
   bool[] lastEnable;
	#region Override Functions

	public override void Init(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker)
	{
      CommonInit( videoCamera, objectsCamera, videoRenderer);

      m_tracker = tracker;

      if ( m_tracker != null )
         m_tracker.fillEyesAndMouth = true;
      for ( int i = 0; i < trackedMeshes.Length; ++i )
		{
         trackedMeshes[i].enabled = false;
         blushRenderer[i].enabled = false;

         // The blush filter shares the tracked mesh's geometry; Update keeps it current while the
         // mesh is visible.
         blushMeshFilters[i].mesh = trackedMeshes[i].gameObject.GetComponent<MeshFilter>().mesh;
         blushRenderer[i].material.renderQueue = 200;
      }

      lastEnable = new bool[trackedMeshes.Length];
   }

	public override void Dispose()
	{
      for ( int i = 0; i < trackedMeshes.Length; ++i )
		{
         trackedMeshes[i].enabled = false;
         hairRenderers[i].enabled = false;
         RigidBodyHolder rbh = rigidBodyHolders[i];
         for ( int j = 0; j < rbh.rigidBodies.Count; ++j )
         {
            rbh.rigidBodies[j].isKinematic = true;
         }
		}

      if ( m_tracker != null )
         m_tracker.fillEyesAndMouth = false;
      CommonDispose();
	}

	public override void Pause()
	{
	}

	public override void Prepare()
	{
      
	}


	public override void Play()
	{
      
	}

	public override void Preview()
	{
	}

	public override void Resume()
	{
      
	}

	public override void Stop()
	{
      
	}


	#endregion


	void Update ()
  {

	  Transform camera = ObjectsCamera.transform;
	  if(trackedMeshes != null)
      {
		  for(int i = 0; i < trackedMeshes.Length; i++)
        {
            Renderer trackedMesh = trackedMeshes[i]; 

            bool visible = Mathf.Abs( trackedMesh.transform.position.x ) < 9999;    // is the mesh visible?
            trackedMesh.enabled = visible;
            blushRenderer[i].enabled = visible;
            if ( visible )
            {
               blushMeshFilters[i].mesh = trackedMeshes[i].gameObject.GetComponent<MeshFilter>().mesh;
            }
            hairRenderers[i].enabled = visible;
            RigidBodyHolder rbh = rigidBodyHolders[i];
            for ( int j = 0; j < rbh.rigidBodies.Count; ++j )
            {
               // On a change from hidden to visible, each body's local rotation is reset to
               // identity before physics resumes, so the group starts straight rather than from
               // its last pose.
               if(lastEnable[i]==false && visible==true)
                  rbh.rigidBodies[j].transform.localRotation = Quaternion.identity;
               // Bodies stay kinematic while hidden, so physics does not move them.
               rbh.rigidBodies[j].isKinematic = !visible;
            }
            lastEnable[i] = visible;
         }
      }
	  
      
	}
}
