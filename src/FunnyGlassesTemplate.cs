/*
 * Feeds the live camera image to every Lens component under this object, inactive ones included.
 * Each lens material then samples the video with the same scale and offset as the video renderer.
 * Init enables eye and mouth filling for the tracker, Dispose turns it off after the common
 * cleanup, and the other overrides do nothing.
 */
using UnityEngine;

public class FunnyGlassesTemplate : TemplateCommon
{
   private Lens[] m_glasLenses;
   private Tracker m_tracker;

   #region Override Functions

   public override void Init(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker)
   {
      CommonInit( videoCamera, objectsCamera, videoRenderer);

      m_tracker = tracker;

      if ( m_tracker != null )
         m_tracker.fillEyesAndMouth = true;

      // adjust for scaling & cropping needed for "aspect fill" type resizing of camera
      Vector4 uvScaleOffset = new Vector4( 1, 1, 0, 0 );
      VideoController vc = videoRenderer.GetComponentInParent<VideoController>();
      if ( vc != null )
         uvScaleOffset = vc.CameraScaleOffset;

      // Each Lens must have a Renderer on its own GameObject, because its material is fetched
      // without a check.
      m_glasLenses = GetComponentsInChildren<Lens>( true );
      for ( int i = 0; i < m_glasLenses.Length; ++i )
      {
         Material trackedMeshMaterial = m_glasLenses[i].GetComponent<Renderer>().material;
         trackedMeshMaterial.SetTexture( "_CameraTex", VideoRenderer.material.GetTexture( "_MainTex" ) );    // pass the "live feed" temporarily since it is normally supposed to be the "live feed cropped to actual meshes".
         trackedMeshMaterial.SetVector( "_CameraTexScaleOffset", uvScaleOffset );
      }
   }

   public override void Prepare()
   {
   }


   public override void MusicBeat()
   {

   }

   public override void KeyEvent()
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

   public override void Dispose()
   {
      CommonDispose();

      if ( m_tracker != null )
         m_tracker.fillEyesAndMouth = false;
   }

   #endregion
}
