/*
 * Drives an underwater effect on top of the camera feed. Each tracked face mesh samples the live
 * video, and each mesh and its paired object are shown only while tracked. After Play, a water
 * tank object slides down from m_startYPos to m_endYPos over m_totalDrainageTime seconds. Init
 * must run first, because it fixes the tank's start and end positions and parks the tank at the
 * end position. Play, Preview and Stop communicate with Update only through m_drainageTimer, and
 * Pause and Resume only toggle m_paused.
 */
using UnityEngine;

public class DiverTemplate : TemplateCommon
{
   [SerializeField]
   private GameObject m_waterTank;
   /// <summary>
   /// Set by Pause and cleared by Resume. While it is true, Update skips draining without touching
   /// the timer, so Resume continues from the same point.
   /// </summary>
   private bool m_paused;
   /// <summary>
   /// Both endpoints keep the tank's scene x and z; only y is replaced by m_startYPos or m_endYPos.
   /// </summary>
   private Vector3 m_startPos;
   private Vector3 m_endPos;
   [SerializeField]
   private float m_startYPos = -0.3f;
   [SerializeField]
   private float m_endYPos = -0.6f;

   [SerializeField]
   private float m_totalDrainageTime = 7.5f;
   /// <summary>
   /// Seconds left in the drain. Only a value above zero makes Update move the tank, so -1 means
   /// idle.
   /// </summary>
   float m_drainageTimer = -1;


   #region Override Functions

   public override void Init(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker)
   {
      Debug.Log("DiverTemplate: Init() begin...");
      CommonInit( videoCamera, objectsCamera, videoRenderer);

      if ( tracker != null )
      {
         tracker.fillEyesAndMouth = true;
      }

      // Set material properties for all the meshes we track
      Vector4 uvScaleOffset = new Vector4( 1, 1, 0, 0 );
      // The scale stays (1,1) and the offset (0,0) unless a VideoController above the video
      // renderer supplies its own values.
      VideoController vc = videoRenderer.GetComponentInParent<VideoController>();
      if ( vc != null )
         uvScaleOffset = vc.CameraScaleOffset;
      for ( int i = 0; i < trackedMeshes.Length; ++i )
      {
         Renderer trackedMesh = trackedMeshes[i];
         if ( trackedMesh != null )
         {
            // Each tracked mesh samples the same texture as the video renderer, using the
            // controller's scale and offset.
            trackedMesh.material.SetTexture( "_MainTex", VideoRenderer.material.GetTexture( "_MainTex" ) );
            trackedMesh.material.SetVector( "_MainTexScaleOffset", uvScaleOffset );
         }
      }
      
      for ( int i = 0; i < trackedObjects.Length; ++i )
      {
         GameObject trackedObj = trackedObjects[i];
         if ( trackedObj != null )
         {
            Transform trackedObjTransform = trackedObj.transform;
            // Resets each tracked object to unit scale and identity rotation relative to its
            // parent.
            trackedObjTransform.localScale = Vector3.one;
            trackedObjTransform.localRotation = Quaternion.identity;
         }
      }

      if ( m_waterTank != null )
      {
         // With the defaults, start y is -0.3 and end y is -0.6, while x and z stay where the tank
         // was placed.
         m_startPos = m_endPos = m_waterTank.transform.position;
         m_startPos.y = m_startYPos;
         m_endPos.y = m_endYPos;
         m_waterTank.transform.position = m_endPos;
         m_waterTank.transform.position = m_endPos;
      }
      Debug.Log("DiverTemplate: Init done.");
   }

   public override void Dispose()
   {
      Debug.Log("DiverTemplate: Dispose()");

      CommonDispose();
   }

   public override void Pause()
   {
      Debug.Log("DiverTemplate: Pause()");

      m_paused = true;
   }

   public override void Prepare()
   {
   }


   public override void Play()
   {
      Debug.Log("DiverTemplate: Play()");

      // Restarts the countdown from the full time and raises the tank to the start, so each Play
      // drains from the beginning even after a partial run.
      m_drainageTimer = m_totalDrainageTime;
      if ( m_waterTank != null )
      {
         m_waterTank.transform.position = m_startPos;
      }
   }

   public override void Preview()
   {
      Debug.Log("DiverTemplate: Preview()");

      // Shows the full tank with no draining, because -1 keeps Update from moving it.
      m_drainageTimer = -1;

      if ( m_waterTank != null )
      {
         m_waterTank.transform.position = m_startPos;
      }

   }

   public override void Resume()
   {
      Debug.Log("DiverTemplate: Resume()");

      m_paused = false;
   }

   public override void Stop()
   {
      Debug.Log("DiverTemplate: Stop()");

      // Ends any draining and leaves the tank at the drained position, the same place Init parks
      // it.
      m_drainageTimer = -1;
      if ( m_waterTank != null )
      {
         m_waterTank.transform.position = m_endPos;
      }
   }

   #endregion


   void Update()
   {
      // The 3D meshes have to have a "CameraTex" material property with the texture coords rendered from VideoRenderer.material.GetTexture( "_MainTex" )
      for ( int i = 0; i < trackedMeshes.Length; ++i )
      {
         // Copies the video texture into _CameraTex when that property is missing or when the
         // mesh's main texture no longer matches the video's _MainTex.
         if ( trackedMeshes[i].material.GetTexture( "_CameraTex" ) == null
              || trackedMeshes[i].material.mainTexture != VideoRenderer.material.GetTexture( "_MainTex" ) )
         {
            trackedMeshes[i].material.SetTexture( "_CameraTex", VideoRenderer.material.GetTexture( "_MainTex" ) );    // pass the "live feed" temporarily since it is normally supposed to be the "live feed cropped to actual meshes".
         }

         Renderer trackedMesh = trackedMeshes[i];

         // A mesh counts as hidden when its x is 9999 or beyond in either direction. The tracked
         // object at the same index is toggled with it, and meshes past the end of trackedObjects
         // have no paired object.
         bool visible = Mathf.Abs( trackedMesh.transform.position.x ) < 9999;    // is the mesh visible?
         trackedMesh.enabled = visible;

         if ( i < trackedObjects.Length )
         {
            GameObject trackedObj = trackedObjects[i];
            trackedObj.SetActive( visible );
         }
      }

      // move the water tank down over time
      if ( m_waterTank != null && m_drainageTimer > 0.0f && !m_paused )
      {
         // Worked case with 7.5 s: after 3 s the timer is 4.5, so t = 1 - 4.5/7.5 = 0.4 and y
         // moves 40% from -0.3 toward -0.6, giving -0.42. On the frame the timer drops to zero or
         // below, t clamps to 1 and the tank lands exactly at the end; draining then stops. A
         // total of zero never starts, since Play sets the timer to zero.
         m_drainageTimer -= Time.deltaTime;
         float t = Mathf.Clamp01( 1.0f - m_drainageTimer / m_totalDrainageTime );
         Debug.Log( "DiverTemplate: Update() -- draining timer = " + m_drainageTimer + " t = " + t );
         m_waterTank.transform.position = Vector3.Lerp( m_startPos, m_endPos, t );
      }
   }

}
