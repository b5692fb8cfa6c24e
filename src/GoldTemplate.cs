/*
 * Shows the camera feed through an optional m_videoMaterial and keeps tracked meshes and their
 * paired objects visible only while tracked. Each frame it also passes the world position of the
 * matching reflection-center transform to the mesh material's _ReflectionCenter property. Init
 * resets the paired objects' local scale and rotation and enables eye and mouth filling for the
 * tracker.
 */
using UnityEngine;

public class GoldTemplate : TemplateCommon
{
   private Tracker m_tracker;

   [SerializeField]
   private Transform[] m_reflectionCenters;

   [SerializeField]
   private Material m_videoMaterial;

   #region Override Functions

   public override void Init(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker)
   {
      CommonInit( videoCamera, objectsCamera, videoRenderer);

      for ( int i = 0; i < trackedObjects.Length; ++i )
      {
         // Every entry in trackedObjects must be non-null, because each one is used without a
         // check.
         Transform trackedObjTransform = trackedObjects[i].transform;
         trackedObjTransform.localScale = Vector3.one;
         trackedObjTransform.localRotation = Quaternion.identity;
      }

      m_tracker = tracker;

      if ( m_tracker != null )
         m_tracker.fillEyesAndMouth = true;   

      Vector4 uvScaleOffset = new Vector4( 1, 1, 0, 0 );
      VideoController vc = videoRenderer.GetComponentInParent<VideoController>();
      if ( vc != null )
         uvScaleOffset = vc.CameraScaleOffset;

      if ( m_videoMaterial != null )
      {
         videoRenderer.material = m_videoMaterial;
         videoRenderer.material.SetTexture( "_MainTex", VideoTexture );
         videoRenderer.material.SetVector( "_MainTexScaleOffset", uvScaleOffset );
      }
   }
   public override void Dispose()
   {
     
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

   // Update is called once per frame
   void Update()
   {
      for ( int i = 0; i < trackedMeshes.Length; ++i )
      {
         
         Renderer trackedMesh = trackedMeshes[i];

         bool visible = Mathf.Abs( trackedMesh.transform.position.x ) < 9999;    // is the mesh visible?
         trackedMesh.enabled = visible;

         // The three arrays may differ in length. For any mesh, a missing entry in trackedObjects
         // or m_reflectionCenters, or a null center, is simply skipped.
         if ( i < trackedObjects.Length )
         {
            GameObject trackedObj = trackedObjects[i];
            trackedObj.SetActive( visible );
         }

         if ( i < m_reflectionCenters.Length && m_reflectionCenters[i] != null )
         {
            Vector3 reflectionCenter = m_reflectionCenters[i].position;
            // The world-space position is sent every frame, so the material follows the transform
            // as it moves.
            trackedMesh.material.SetVector( "_ReflectionCenter", reflectionCenter);
         }
      }
   }
}
