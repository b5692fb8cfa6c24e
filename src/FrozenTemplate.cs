/*
 * Layers an animated frost effect over the camera feed. Init switches the video renderer to
 * m_videoMaterial showing the live video. It then finds the object named Video Camera and adds two
 * components to it. A FrozenScreenTexture draws ScreenDrawMaterial's main texture through that
 * material after the camera renders, and a FrostEffect is seeded from this component's inspector
 * values. Update swings a timer between random bounds inside 0 to 1 and maps it onto the effect's
 * maxFrost every frame. Dispose destroys both added components and turns off the tracker's eye and
 * mouth filling.
 */
using UnityEngine;

public class FrozenTemplate : TemplateCommon
{
    [SerializeField]
    private Material m_videoMaterial;

    public Material ScreenDrawMaterial;


    /// <summary>
    /// Both references stay null when the camera is not found; otherwise they let Dispose destroy
    /// exactly the components Init added.
    /// </summary>
    private FrozenScreenTexture ScreenTextureRef;
    private FrostEffect FrostEffectRef;


    public float    FrostAmount;
    public float    EdgeSharpness;
    public float    minFrost;
    public float    maxFrost;
    public float    seethroughness;
    public float    distortion;

    public Texture2D  Frost;
    public Texture2D  FrostNormals;

    public Shader   Shader;

    /// <summary>
    /// Timer units per second. At 0.5, a climb from 0 to a peak of 0.8 takes 1.6 s.
    /// </summary>
    public float LerpFrostSpeed;
    public float    MinLerpFrost;
    public float    MaxLerpFrost;
    /// <summary>
    /// The timer starts at 0 heading down, so the first Update clamps it to NextMinFrost 0, turns
    /// upward and draws the first NextMaxFrost.
    /// </summary>
    private float   LerpFrostTimer = 0.0f;
    private bool    LerpFrostTimerForward;
    private float   NextMaxFrost;
    private float   NextMinFrost = 0.0f;

    Tracker m_tracker;


    private void  ApplyVideoMaterial (Renderer videoRenderer)
    {
      Vector4 uvScaleOffset = new Vector4( 1, 1, 0, 0 );
      VideoController vc = videoRenderer.GetComponentInParent<VideoController>();
      if ( vc != null )
         uvScaleOffset = vc.CameraScaleOffset;

        // m_videoMaterial must be assigned, since it is used without a check.
        m_videoMaterial.SetTexture( "_MainTex", VideoTexture );
        m_videoMaterial.SetVector( "_MainTexScaleOffset", uvScaleOffset );
        videoRenderer.material = m_videoMaterial;
    }
    #region Override Functions

    public override void Init(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker)
    {
        CommonInit( videoCamera, objectsCamera, videoRenderer);
        ApplyVideoMaterial(videoRenderer);

        m_tracker = tracker;
      if ( m_tracker != null )
         m_tracker.fillEyesAndMouth = true;

        GameObject mainCamera = GameObject.Find("Video Camera"); //The camera has to be named Video Camera
        // If there is no such object or it has no Camera, neither component is added and Update
        // leaves the frost alone.
        if (mainCamera != null)
        {
            var mainCameraRef = mainCamera.GetComponent<Camera>();

            if (mainCameraRef != null)
            {
                ScreenTextureRef = mainCameraRef.gameObject.AddComponent<FrozenScreenTexture>();
                ScreenTextureRef.DrawMaterial = ScreenDrawMaterial;

                FrostEffectRef = mainCameraRef.gameObject.AddComponent<FrostEffect>();
                // The float settings are copied once. Later edits to them on this component are
                // not passed on, except for maxFrost, which Update drives.
                FrostEffectRef.FrostAmount      = FrostAmount;
                FrostEffectRef.EdgeSharpness    = EdgeSharpness;
                FrostEffectRef.minFrost         = minFrost;
                FrostEffectRef.maxFrost         = maxFrost;
                FrostEffectRef.seethroughness   = seethroughness;
                FrostEffectRef.distortion       = distortion;
                FrostEffectRef.FrostNormals     = FrostNormals;
                FrostEffectRef.Shader           = Shader;
                FrostEffectRef.Frost            = Frost;
                FrostEffectRef.Initialize();
            }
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
        if (ScreenTextureRef != null)
        {
            // Removes only the added components and leaves the camera object in place.
            Destroy(ScreenTextureRef);
        }
        if (FrostEffectRef != null)
        {
            Destroy(FrostEffectRef);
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


    // Update is called once per frame
    void Update()
    {
        if (LerpFrostTimerForward)
        {
            // Rising phase: a timer at 0 with speed 0.5 and peak 0.8 reaches the peak after 1.6 s.
            // It is then clamped to 0.8, the direction flips, and a new floor is drawn from 0 to
            // 0.3.
            LerpFrostTimer += Time.deltaTime * LerpFrostSpeed;

            if (LerpFrostTimer >= NextMaxFrost)
            {
                LerpFrostTimer = NextMaxFrost;

                LerpFrostTimerForward = false;

                NextMinFrost = Random.Range(0.0f, 0.3f);
            }
        }
        else
        {
            // The falling phase mirrors the rise. It clamps at NextMinFrost and draws a new peak
            // from 0.7 to 1.0, so each swing has a different height.
            LerpFrostTimer -= Time.deltaTime * LerpFrostSpeed;

            if (LerpFrostTimer <= NextMinFrost)
            {
                LerpFrostTimer = NextMinFrost;

                LerpFrostTimerForward = true;

                NextMaxFrost = Random.Range(0.7f, 1.0f);
            }
        }

        if (FrostEffectRef != null)
            FrostEffectRef.maxFrost = Mathf.Lerp(MinLerpFrost, MaxLerpFrost, LerpFrostTimer);
    }
}
