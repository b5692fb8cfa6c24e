/*
 * Gives each tracked face mesh the m_faceMeshMaterial and pairs it with a blush renderer whose
 * mesh filter shares the tracked mesh's geometry. Init hides every mesh and blush; Update then
 * shows each pair only while its mesh lies inside the visibility range. blushRenderer and
 * blushMeshFilters are indexed by tracked mesh, so both lists need at least as many entries as
 * trackedMeshes. Dispose hides everything and turns off the tracker's eye and mouth filling.
 */
using UnityEngine;
using System.Collections.Generic;

public class GlamRockTemplate : TemplateCommon
{
   [SerializeField] private Material m_faceMeshMaterial;

   [SerializeField] private Material m_videoMaterial;

   [SerializeField] private List<Renderer> blushRenderer;

   [SerializeField] private List<MeshFilter> blushMeshFilters;
   private Tracker m_tracker;
   #region Override Functions

   public override void Init( Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker )
   {
      CommonInit( videoCamera, objectsCamera, videoRenderer );

      // Set material properties for all the meshes we track
      Vector4 uvScaleOffset = new Vector4( 1, 1, 0, 0 );
      VideoController vc = videoRenderer.GetComponentInParent<VideoController>();
      if ( vc != null )
         uvScaleOffset = vc.CameraScaleOffset;
      m_tracker = tracker;
      if ( m_tracker != null )
      {
         m_tracker.fillEyesAndMouth = true;
      }

      for ( int i = 0; i < trackedMeshes.Length; ++i )
      {
         trackedMeshes[i].material = m_faceMeshMaterial;

         //hide the body and the face mesh
         trackedMeshes[i].enabled = false;
         blushRenderer[i].enabled = false;

         // The blush filter reuses the tracked mesh's Mesh object, so the blush is drawn with the
         // same geometry as the face.
         blushMeshFilters[i].mesh = trackedMeshes[i].gameObject.GetComponent<MeshFilter>().mesh;
         // Queue 200 lies below Unity's Background queue of 1000, so the blush draws before
         // ordinary geometry.
         blushRenderer[i].material.renderQueue = 200;
      }
   }
   #region UNUSED
   public override void MusicBeat()
   {

   }
   
   public override void KeyEvent()
   {

   }
   

   public override void Prepare()
   {
   }
   

   public override void Play()
   {

   }

   public override void Stop()
   {

   }

   public override void Pause()
   {

   }

   public override void Resume()
   {

   }

   public override void Preview()
   {
   }
   #endregion
   public override void Dispose()
   {
      for(int i =0; i<trackedMeshes.Length; i++)
      {
         trackedMeshes[i].enabled = false;
         blushRenderer[i].enabled = false;
      }

      if ( m_tracker != null )
         m_tracker.fillEyesAndMouth = false;

     

      CommonDispose();
   }

   public override void EyesOpen (float amount)
   {
   }
   
   public override void MouthOpen (float amount)
   {
   }
   #endregion


   void Update()
   {
      for ( int i = 0; i < trackedMeshes.Length; ++i )
      {
         Renderer trackedMesh = trackedMeshes[i]; 

         bool visible = Mathf.Abs( trackedMesh.transform.position.x ) < 9999;    // is the mesh visible?
            trackedMesh.enabled = visible;
            blushRenderer[i].enabled = visible;
            if ( visible )
            {
               // The mesh is reassigned on every visible frame, so the blush picks up whatever
               // mesh the tracked filter holds at that moment.
               blushMeshFilters[i].mesh = trackedMeshes[i].gameObject.GetComponent<MeshFilter>().mesh;
            }
      }

   }
}
