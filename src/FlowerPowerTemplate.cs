/*
 * Shows the camera feed through an optional video material and reveals decorative objects in timed
 * steps. Vines and flowers appear 0.5 s after a start, and during Play a butterfly appears 0.5 s
 * after that. Play, Preview and Stop hide both objects first, and Prepare, Stop and Dispose cancel
 * any pending coroutines. Enabling the component calls Preview, so the preview sequence runs
 * whenever the object becomes active, and Stop also ends by restarting Preview. Init turns eye and
 * mouth filling on for the tracker, and Dispose turns it off again.
 */
using UnityEngine;
using System.Collections;

public class FlowerPowerTemplate : TemplateCommon
{
   [SerializeField]
   private Material m_videoMaterial;

   [SerializeField]
   private GameObject m_butterfly;
   [SerializeField]
   GameObject m_winesAndFlowers;


   Tracker m_Tracker;

   #region Override Functions

   public override void Init(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker)
   {
      CommonInit( videoCamera, objectsCamera, videoRenderer);
      m_Tracker = tracker;

      if ( tracker != null )
         tracker.fillEyesAndMouth = true;

      Vector4 uvScaleOffset = new Vector4( 1, 1, 0, 0 );
      VideoController vc = videoRenderer.GetComponentInParent<VideoController>();
      if ( vc != null )
         uvScaleOffset = vc.CameraScaleOffset;

      // Without an assigned video material, the renderer keeps whatever material it already has.
      if ( m_videoMaterial != null )
      {
         videoRenderer.material = m_videoMaterial;
         videoRenderer.material.SetTexture( "_MainTex", VideoTexture );
         videoRenderer.material.SetVector( "_MainTexScaleOffset", uvScaleOffset );
      }

      for ( int i = 0; i < trackedObjects.Length; ++i )
      {
         GameObject trackedObj = trackedObjects[i];
         if ( trackedObj != null )
         {
            Transform trackedObjTransform = trackedObj.transform;
            trackedObjTransform.localScale = Vector3.one;
            trackedObjTransform.localRotation = Quaternion.identity;
         }
      }

      // this will be called again if enabled
      HideAllAnimatedObjects();


   }

   void OnEnable()
   {
      // this template is different because the animations are activated by enabling the object - so calling Preview() will automatically start the animations if visible
      Preview();
   }

   public override void Dispose()
   {
      Debug.Log( "Template Dispose()" + name );

      CommonDispose();

      if(m_Tracker!=null)
         m_Tracker.fillEyesAndMouth = false;

      HideAllAnimatedObjects();

      StopAllCoroutines();
   }

   public override void Pause()
   {
      Debug.Log( "Template Pause()" + name );
   }

   public override void Prepare()
   {
      HideAllAnimatedObjects();

      StopAllCoroutines();
   }


   public override void Play()
   {
      Debug.Log( "Template Play()" + name );

      HideAllAnimatedObjects();

      StartCoroutine( _Play() );
   }

   public override void Preview()
   {
      Debug.Log( "Template Preview() " + name );
      HideAllAnimatedObjects();

      StartCoroutine( _Preview() );
   }

   public override void Resume()
   {
      Debug.Log( "Template Resume()" + name );
   }

   public override void Stop()
   {
      Debug.Log( "Template Stop()" + name );
      HideAllAnimatedObjects();

      StopAllCoroutines();

      // Restarting Preview after the cancel brings the vines back 0.5 s later, returning a stopped
      // template to its preview state.
      Preview();
   }

   #endregion

   // Update is called once per frame
   void Update()
   {
      for ( int i = 0; i < trackedMeshes.Length; ++i )
      {

         Renderer trackedMesh = trackedMeshes[i];

         // Only the mesh renderers follow tracking here; the animated objects are driven by the
         // coroutines.
         bool visible = Mathf.Abs( trackedMesh.transform.position.x ) < 9999;    // is the mesh visible?
         trackedMesh.enabled = visible;


      }
   }

   void HideAllAnimatedObjects()
   {
      // m_butterfly must be assigned because it is used without a null check, while the vines
      // object is optional.
      m_butterfly.SetActive( false );
      if ( m_winesAndFlowers != null )
         m_winesAndFlowers.SetActive( false );
   }

   IEnumerator _Play()
   {
      yield return new WaitForSeconds(0.5f);

      if ( m_winesAndFlowers != null )
         m_winesAndFlowers.SetActive( true );

      yield return new WaitForSeconds(0.5f);

      // The butterfly appears 1 s after Play: 0.5 s for the vines plus another 0.5 s.
      m_butterfly.SetActive( true );
   }

   IEnumerator _Preview()
   {
      // The preview sequence ends after the vines, so the butterfly stays hidden.
      yield return new WaitForSeconds(0.5f);

      if ( m_winesAndFlowers != null )
         m_winesAndFlowers.SetActive( true );
   }
}
