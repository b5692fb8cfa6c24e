/*
 * Drives a face effect built from tracked face meshes, paired subsurface light and occluder
 * meshes, and mouth streaks. Init optionally sets the video material and caches the mesh filters
 * for each face and its pairs. Each frame, Update shows every face by its tracker position and
 * copies the tracked mesh into the light and occluder meshes. It also toggles the matching tracked
 * object and passes a projection centre to the face material. Finally it measures the mouth gap
 * from two mesh vertices, then shows, scales, places and spins a streak once the mouth has stayed
 * open long enough. All per-face state lives in arrays indexed like trackedMeshes.
 */
using UnityEngine;

[System.Serializable]
public class DiscoHeadTemplate : TemplateCommon
{
    [SerializeField]
    private Transform[]     m_projectionCenters;
    [SerializeField]
    private Transform[]     m_mouthStreaks;
    [SerializeField]
    private Renderer[]      m_subsurfaceLight;
    [SerializeField]
    private Renderer[]      m_subsurfaceOccluders;
    [SerializeField]
    private Material        m_videoMaterial;    

    private Tracker         m_tracker;
    private MeshFilter[]    m_subSurfaceLightMeshFilters;
    private MeshFilter[]    m_subSurfaceOccluderMeshFilters;
    private MeshFilter[]    m_trackedMeshFilters;
    /// <summary>
    /// Last frame's smoothed mouth gap for each face, used to ease openings in.
    /// </summary>
    private float[]         m_previousMouthOpenAmount;
    /// <summary>
    /// Smoothed streak scale for each face; set back to 0 whenever the streak is hidden.
    /// </summary>
    private float[]         m_currentStreakScale;
    /// <summary>
    /// Seconds the mouth has stayed open; any closed frame resets it to 0.
    /// </summary>
    private float[]         m_mouthOpenTime;


    [Range(0.0f, 1.0f)]
    [SerializeField]
    private float           m_mouthOpenThreshold             = 0.01f;
    [SerializeField]
    private float           m_mouthOpenTimeThreshold         = 0.5f;
    [SerializeField]
    private float           m_mouthStreakTurnSpeed           = 3.0f;

    public override void Init(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker)
    {
        CommonInit(videoCamera, objectsCamera, videoRenderer);

        m_tracker = tracker; 
        if (m_tracker != null)
            m_tracker.fillEyesAndMouth = true;
       
		// Setup camera
		Vector4 cameraScaleOffset = new Vector4(1, 1, 0, 0);
		VideoController videoController = videoRenderer.GetComponentInParent<VideoController>();
		if (videoController != null)
			cameraScaleOffset = videoController.CameraScaleOffset;

		// Setup video
        if (m_videoMaterial != null)
        {
            videoRenderer.material = m_videoMaterial;
            videoRenderer.material.SetTexture("_MainTex", VideoTexture);
            videoRenderer.material.SetVector("_MainTexScaleOffset", cameraScaleOffset);
        }

        m_trackedMeshFilters = new MeshFilter[trackedMeshes.Length];
        m_subSurfaceLightMeshFilters = new MeshFilter[trackedMeshes.Length];
        m_subSurfaceOccluderMeshFilters = new MeshFilter[trackedMeshes.Length];
        m_previousMouthOpenAmount = new float[trackedMeshes.Length];
        m_mouthOpenTime = new float[trackedMeshes.Length];
        m_currentStreakScale = new float[trackedMeshes.Length];

        // m_subsurfaceLight and m_subsurfaceOccluders are indexed with the same i, so each needs
        // at least trackedMeshes.Length entries.
        for (int i = 0; i < trackedMeshes.Length; ++i)
        {
            trackedMeshes[i].enabled = false;

            m_trackedMeshFilters[i] = trackedMeshes[i].GetComponent<MeshFilter>();
            m_subSurfaceLightMeshFilters[i] = m_subsurfaceLight[i].GetComponent<MeshFilter>();
            m_subSurfaceOccluderMeshFilters[i] = m_subsurfaceOccluders[i].GetComponent<MeshFilter>();
        }
    }


    public override void Dispose()
    {
        for ( int i = 0 ; i < trackedMeshes.Length; ++i )
        {
            trackedMeshes[i].enabled = false;
            m_subsurfaceLight[i].enabled = false;
            m_subsurfaceOccluders[i].enabled = false;
        }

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

    /// <summary>
    /// Reads the filter and mouth arrays that Init creates, so Init must have run first.
    /// </summary>
    void Update()
    {
        for ( int i = 0; i < trackedMeshes.Length; ++i )
        {
            var renderer = trackedMeshes[i];
            bool bEnabled = Mathf.Abs(renderer.transform.position.x) < 9999.0f;
            renderer.enabled = bEnabled;

            // The light and occluder meshes share the tracked mesh, so they follow the face shape.
            if ( m_trackedMeshFilters[i].mesh != null )
            {
                m_subSurfaceLightMeshFilters[i].mesh = m_trackedMeshFilters[i].mesh;
                m_subsurfaceLight[i].enabled = bEnabled;
                m_subSurfaceOccluderMeshFilters[i].mesh = m_trackedMeshFilters[i].mesh;
                m_subsurfaceOccluders[i].enabled = bEnabled;
            }

            // trackedObjects, m_projectionCenters and m_mouthStreaks may each be shorter than
            // trackedMeshes; faces beyond their length simply skip that step.
            if ( i < trackedObjects.Length )
            {
                var trackedObject = trackedObjects[i];
                trackedObject.SetActive(bEnabled);
            }

            if ( i < m_projectionCenters.Length )
            {
                Vector3 projCenter = m_projectionCenters[i].position;
                renderer.material.SetVector("_ProjectionCenter", projCenter);
            }

            if ( i < m_mouthStreaks.Length )
            {
                MeshFilter trackedFilter = renderer.GetComponent<MeshFilter>();
                if ( trackedFilter == null )
                    continue;

                Mesh mesh = trackedFilter.mesh;
                // Needs vertex 191, so a mesh with 191 or fewer vertices skips the streak this
                // frame and leaves the smoothing state untouched.
                if ( mesh == null || mesh.vertexCount <= 191 )
                    continue;

                Vector3 mouthTop = mesh.vertices[191];
                Vector3 mouthBottom = mesh.vertices[189];
                // The gap is the distance between vertices 191 and 189. A growing gap is eased 25%
                // of the way from last frame's value, so a previous 0.01 and a raw 0.03 give
                // 0.015. A shrinking gap is taken raw, so closing is immediate.
                float mouthAmount = (mouthTop - mouthBottom).magnitude;
                
                // Lerp mouth open amount to avoid noise
                if ( mouthAmount > m_previousMouthOpenAmount[i] )
                    mouthAmount = Mathf.Lerp(m_previousMouthOpenAmount[i], (mouthTop - mouthBottom).magnitude, 0.25f);

                bool bMouthOpen = mouthAmount > m_mouthOpenThreshold;
                if ( bMouthOpen )
                    m_mouthOpenTime[i] += Time.deltaTime;
                else
                    m_mouthOpenTime[i] = 0;

                // The time must exceed the threshold: at 60 fps with the default 0.5 s, the streak
                // appears after about 31 consecutive open frames.
                bool bRenderStreak = m_mouthOpenTime[i] > m_mouthOpenTimeThreshold;

                var streak = m_mouthStreaks[i];
                streak.gameObject.SetActive(bRenderStreak);

                if ( bRenderStreak )
                {
                    float range = (0.04f - m_mouthOpenThreshold);
                    const float min = 0.1f;
                    const float max = 3.0f;

                    // Maps the gap linearly so the threshold gives 0 and 0.04 gives 1; threshold
                    // 0.01 and gap 0.025 give 0.5. The stored scale moves 10% toward this target
                    // each frame, and three times it, clamped to 0.1–3, becomes the uniform scale.
                    float targetScale = (mouthAmount - m_mouthOpenThreshold) / range;
                    m_currentStreakScale[i] = Mathf.Lerp(m_currentStreakScale[i], targetScale, 0.1f);
                    streak.localScale = Mathf.Clamp(3 * m_currentStreakScale[i], min, max) * Vector3.one;
                    // Places the streak at the mouth midpoint by adding the vertex positions to
                    // the renderer's world position, without applying its rotation or scale.
                    streak.position = renderer.transform.position + mouthBottom + 0.5f * (mouthTop - mouthBottom);
                }
                else
                {
                    m_currentStreakScale[i] = 0;
                }
                
                // The spin is applied on every frame with a usable mesh, even while the streak is
                // hidden, so it reappears at whatever angle it has reached.
                float rot = Time.deltaTime * m_mouthStreakTurnSpeed;
                streak.localRotation *= Quaternion.AngleAxis(rot, Vector3.forward);

                // Stores the smoothed gap, so the easing carries over from frame to frame.
                m_previousMouthOpenAmount[i] = mouthAmount;
            }
        }
    }
}
