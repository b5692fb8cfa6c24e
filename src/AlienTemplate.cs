/*
 * Drives an alien face effect on top of tracked faces. Init points the video renderer at a video
 * material and feeds the camera image into each tracked face mesh's material. Each frame, Update
 * shows or hides those meshes and their paired detail meshes depending on whether the tracker has
 * placed them near the camera. Independently of tracking, Update also cycles a texture sequence
 * through one material by elapsed time and swings each pupil through random eye turns. The very
 * first Init across all instances is deferred by one frame through a coroutine, and the per-face
 * work in Update waits until Init has finished.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;

public class AlienTemplate : TemplateCommon
{
    public Texture2D[] TextureAnimationSequence;
    public float TextureIndex;
    public float Framerate = 30;
    public Material textureAnimationMaterial;
    public GameObject[] Pupils;
    /// <summary>
    /// Rest rotation of each pupil, captured in Start; every new turn is offset from this rather
    /// than from the last target, so the pupils do not wander further and further away.
    /// </summary>
    public Vector3[] PupilStartRotations;
    /// <summary>
    /// Per-pupil countdown in seconds before the next turn starts; seeded to 0.5–2 s in Start and
    /// reset to 0.2 s each time a turn begins.
    /// </summary>
    public float[] PupilTimeToWaitUntilNextMove;
    /// <summary>
    /// Time.time values bounding each pupil's current turn; UpdatePupils interpolates between these
    /// two times.
    /// </summary>
    public float[] PupilStartLerpTime;
    public float[] PupilEndLerpTime;
    public Vector3[] PupilStartLerp;
    public Vector3[] PupilEndLerp;

    [SerializeField]
    private Material m_videoMaterial;
    [SerializeField]
    private Renderer[] m_faceDetailMeshes;

    private Tracker m_tracker;
    private MeshFilter[] m_trackedMeshFilters;
    private MeshFilter[] m_faceDetalMeshFilters;
    private bool m_initalized = false;
    /// <summary>
    /// Static, so every instance shares it: once one Init has been deferred a frame, later Init
    /// calls on any instance run straight away.
    /// </summary>
    static bool _bInitialized = false;

    /// <summary>
    /// Waits one frame, then sets the shared flag before calling Init again, so the repeated call
    /// passes the check and does the real setup instead of deferring again.
    /// </summary>
    System.Collections.IEnumerator WaitASec(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker)
    {
        // yeah i know...
        yield return null;
        _bInitialized = true;
        Init(videoCamera, objectsCamera, videoRenderer, tracker);
    }
    public override void Init(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker)
    {

        if (_bInitialized == false)
        {
            // Until the deferred call runs, m_initalized stays false, so Update skips the
            // tracked-mesh work.
            StartCoroutine(WaitASec(videoCamera, objectsCamera, videoRenderer, tracker));
            return;
        }

        CommonInit(videoCamera, objectsCamera, videoRenderer);

        m_tracker = tracker;
        if (m_tracker != null)
            m_tracker.fillEyesAndMouth = true;

        // Get the camera data
        Vector4 cameraScaleOffset = new Vector4(1, 1, 0, 0);
        VideoController videoController = videoRenderer.GetComponentInParent<VideoController>();
        // Without a VideoController above the video renderer, the scale stays (1,1) and the offset
        // stays zero.
        if (videoController != null)
            cameraScaleOffset = videoController.CameraScaleOffset;

        // Set the video material
        m_videoMaterial.SetTexture("_MainTex", VideoTexture);
        m_videoMaterial.SetVector("_MainTexScaleOffset", cameraScaleOffset);
        videoRenderer.material = m_videoMaterial;

        m_trackedMeshFilters = new MeshFilter[trackedMeshes.Length];
        m_faceDetalMeshFilters = new MeshFilter[trackedMeshes.Length];

        // m_faceDetailMeshes is indexed with the same i, so it needs at least as many entries as
        // trackedMeshes; both meshes start hidden until Update sees the face tracked.
        for (int i = 0; i < trackedMeshes.Length; ++i)
        {
            trackedMeshes[i].enabled = false;
            m_faceDetailMeshes[i].enabled = false;

            m_trackedMeshFilters[i] = trackedMeshes[i].GetComponent<MeshFilter>();
            m_faceDetalMeshFilters[i] = m_faceDetailMeshes[i].GetComponent<MeshFilter>();

            var renderer = trackedMeshes[i];

            // Setup the reflection and subsurface scattering
            trackedMeshes[i].material.SetTexture("_CameraTex", VideoRenderer.material.GetTexture("_MainTex"));
            // Uses the same scale/offset as the video material, so the camera image sampled on the
            // face lines up with the background video.
            trackedMeshes[i].material.SetVector("_CameraTexScaleOffset", cameraScaleOffset);
        }

        // Set only after the filter arrays are filled, since Update reads them whenever this is
        // true.
        m_initalized = true;
    }

    /// <summary>
    /// The playback hooks do nothing here; the texture sequence and the pupils keep animating from
    /// Update whenever the component is active.
    /// </summary>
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

    public override void Dispose()
    {
        for (int i = 0; i < trackedMeshes.Length; ++i)
        {
            trackedMeshes[i].enabled = false;
            m_faceDetailMeshes[i].enabled = false;
        }

        if (m_tracker != null)
            m_tracker.fillEyesAndMouth = false;

        CommonDispose();
    }

    /// <summary>
    /// Records each pupil's rest rotation and gives it a random first wait of 0.5 to 2 seconds; the
    /// public pupil arrays must hold at least Pupils.Length entries.
    /// </summary>
    private void Start()
    {
        for (int i = 0; i < Pupils.Length; i++)
        {
            PupilStartRotations[i] = Pupils[i].transform.localRotation.eulerAngles;
            PupilStartLerp[i] = PupilStartRotations[i];
            PupilEndLerp[i] = PupilStartRotations[i];
            PupilTimeToWaitUntilNextMove[i] = UnityEngine.Random.Range(0.5f, 2.0f);
        }
    }

    private void Update()
    {
        if (m_initalized)
        {
            for (int i = 0; i < trackedMeshes.Length; ++i)
            {
                // Check if the main texture from the video renderer has changed. 
                // This deals with editor mode while its recording and un-recording causing things to have a null texture.
                if (trackedMeshes[i].material.GetTexture("_CameraTex") == null || trackedMeshes[i].material.mainTexture != VideoRenderer.material.GetTexture("_MainTex"))
                {
                    trackedMeshes[i].material.SetTexture("_CameraTex", VideoRenderer.material.GetTexture("_MainTex"));
                }

                // Check if tracking is happening or not.
                m_faceDetalMeshFilters[i].mesh = m_trackedMeshFilters[i].mesh;
                // The detail mesh takes the tracked mesh each frame so it follows the face shape.
                // A face counts as visible when |x| < 9999: x = 0.3 shows both meshes, and x =
                // 12000 hides them.
                bool bEnabled = Mathf.Abs(trackedMeshes[i].transform.position.x) < 9999.0f;

                // Set the active state of the meshes using the x-axis, as we position untracked faces 
                // very far away from the camera if they are not visible.
                trackedMeshes[i].enabled = bEnabled;
                m_faceDetailMeshes[i].enabled = bEnabled;
            }
        }

        UpdateSequence();
        UpdatePupils();
        
    }

    ////////////////////////
    /// UpdateSequence
    ////////////////////////
    void UpdateSequence()
    {
        // Trigger rotation Time
        TextureIndex = Time.time * Framerate;

        // Get the right Texture
        TextureIndex = TextureIndex % TextureAnimationSequence.Length;
        // The index is elapsed frames at Framerate, wrapped to the sequence length. For example,
        // 2.5 s at 30 fps gives 75, and with 20 textures 75 % 20 = 15; the cast then drops any
        // fraction. The sequence must not be empty.
        Texture2D sourceTexture = TextureAnimationSequence[(int)TextureIndex];

        // Apply changes to Material
        textureAnimationMaterial.mainTexture = sourceTexture;
        textureAnimationMaterial.SetTexture("_EmissionMap", sourceTexture);
    }

    void UpdatePupils()
    {
        // Loops over PupilStartLerpTime.Length, so Pupils and the other pupil arrays need at least
        // that many entries.
        for (int x = 0; x < PupilStartLerpTime.Length; x++)
        {
            // IF we've hit the wait, determine what we need for our next lerp
            if (Time.time >= PupilEndLerpTime[x])
            {
                // The wait counts down only after the current turn has ended, so each pause begins
                // when the eye stops.
                PupilTimeToWaitUntilNextMove[x] -= Time.deltaTime;
                if (PupilTimeToWaitUntilNextMove[x] <= 0.0f)
                {
                    PupilStartLerpTime[x] = Time.time;
                    PupilTimeToWaitUntilNextMove[x] = 0.2f;
                    PupilStartLerp[x] = PupilEndLerp[x];
                    // A new turn starts where the last one ended. It aims at the rest rotation
                    // with y and z each shifted by a whole number of degrees from -30 to 29,
                    // because integer Random.Range excludes its max, while x stays at rest. The
                    // turn lasts one second.
                    PupilEndLerp[x] = new Vector3(PupilStartRotations[x].x, PupilStartRotations[x].y + UnityEngine.Random.Range(-30, 30), PupilStartRotations[x].z + UnityEngine.Random.Range(-30, 30));
                    float difference = Vector3.Distance(PupilEndLerp[x], PupilStartLerp[x]);
                    float speed = 60f;
                    float time = 1;
                    PupilEndLerpTime[x] = Time.time + time;
                }
            }

            // Progress through the turn: start 10 s, end 11 s and time 10.25 s give 0.25. If start
            // and end are equal, the division yields infinity (clamped to 1) or NaN (reset to 0).
            float percent = (Time.time - PupilStartLerpTime[x]) / (PupilEndLerpTime[x] - PupilStartLerpTime[x]);
            if (percent >= 1.0f)
                percent = 1.0f;
            if (percent <= 0.0f)
                percent = 0.0f;

            if (float.IsNaN(percent))
                percent = 0.0f;

            // Lerps the Euler angles component by component and then converts them to a rotation;
            // after a turn ends, percent stays 1, so the pupil holds its target through the wait.
            Pupils[x].transform.localRotation = Quaternion.Euler(Vector3.Lerp(PupilStartLerp[x], PupilEndLerp[x], percent));
        }
    }
}
