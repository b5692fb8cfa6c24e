/*
 * Switches the video renderer to m_videoMaterial showing the live video and turns on eye and mouth
 * filling for the tracker. It then logs the sizes of the video texture and of the material's
 * _BlendTex texture. Dispose turns the filling off again, and the other lifecycle overrides do
 * nothing.
 */
using UnityEngine;

public class FrozenTemplateV2 : TemplateCommon
{
    [SerializeField]
    private Material m_videoMaterial;

    Tracker m_tracker;

    private void ApplyVideoMaterial(Renderer videoRenderer)
    {
        Vector4 uvScaleOffset = new Vector4(1, 1, 0, 0);
        // The scale stays (1,1) and the offset (0,0) unless a VideoController above the renderer
        // supplies its own values.
        VideoController vc = videoRenderer.GetComponentInParent<VideoController>();
        if (vc != null)
            uvScaleOffset = vc.CameraScaleOffset;

        m_videoMaterial.SetTexture("_MainTex", VideoTexture);
        m_videoMaterial.SetVector("_MainTexScaleOffset", uvScaleOffset);
        videoRenderer.material = m_videoMaterial;
    }
    #region Override Functions

    public override void Init(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker)
    {
        CommonInit(videoCamera, objectsCamera, videoRenderer);
        ApplyVideoMaterial(videoRenderer);

        m_tracker = tracker;
        if (m_tracker != null)
            m_tracker.fillEyesAndMouth = true;


        Debug.Log("Frozen Inir VideoTexture size, Width: " + VideoTexture.width + " Height: " + VideoTexture.height);
        // Reads _BlendTex from the material just assigned. A missing texture yields null and takes
        // the else branch, while a texture that is not a Texture2D would make the cast throw.
        Texture2D frozenVFXTexture = (Texture2D)videoRenderer.material.GetTexture("_BlendTex");
        if (frozenVFXTexture != null)
        {
            Debug.Log("new frozenVFXTexture size, Width: " + frozenVFXTexture.width + " Height: " + frozenVFXTexture.height);
        }
        else
        {
            Debug.Log("Failed Grabbing frozenVFXTexture");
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
        if (m_tracker != null)
            m_tracker.fillEyesAndMouth = false;

        CommonDispose();
    }

    public override void EyesOpen(float amount)
    {
    }

    public override void MouthOpen(float amount)
    {
    }
    #endregion
}
