/*
 * Sets up an apple-head face effect. Init gives the first tracked face mesh a material that
 * samples the camera image, activates the effect object, and rebinds its child Animator while
 * leaving it disabled. Play enables the animator. Stop poses it at time zero, rebinds it and
 * disables it again. Dispose hides the effect and turns off the tracker's eye and mouth filling.
 */
using UnityEngine;

public class AppleHeadTemplate : TemplateCommon
{
    [SerializeField]
    private GameObject m_effect;
    [SerializeField]
	private Material m_trackedFaceMaterial;

    private Animator m_animator;
    private bool m_initialised;
    private Tracker m_tracker;

    public override void Init(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker)
    {
        CommonInit(videoCamera, objectsCamera, videoRenderer);

		m_tracker = tracker;
		if (m_tracker != null)
			m_tracker.fillEyesAndMouth = true;

		// Setup camera data
		Vector4 cameraScaleOffset = new Vector4(1, 1, 0, 0);
		VideoController videoController = videoRenderer.GetComponentInParent<VideoController>();
		if (videoController != null)
			cameraScaleOffset = videoController.CameraScaleOffset;
	
		// Set the renderer the face tracker template uses
		Renderer trackedRenderer = trackedMeshes[0];
		// Only the first tracked mesh is used, so trackedMeshes needs at least one entry.
		if (trackedRenderer != null)
		{
			trackedRenderer.material = m_trackedFaceMaterial;
			trackedRenderer.material.SetTexture("_CameraTex", VideoRenderer.material.GetTexture("_MainTex"));
			trackedRenderer.material.SetVector("_CameraTexScaleOffset", cameraScaleOffset);
		}

        // Setup the animator ready for use.
        m_animator = m_effect.GetComponentInChildren<Animator>();
        if (m_animator != null)
        {
            // Rebind resets the animator to its bound defaults, and disabling it keeps the
            // animation still until Play.
            m_animator.Rebind();
            m_animator.enabled = false;
        }

        m_effect.gameObject.SetActive(true);
        m_initialised = true;
    }

    public override void MusicBeat()
    {
    }

    public override void KeyEvent()
    {
    }

    public override void Prepare()
    {
    }

    /// <summary>
    /// Play and Stop both rely on Init having found an Animator under m_effect.
    /// </summary>
    public override void Play()
    {
        // Enable the animation.
        m_animator.enabled = true;
    }

    public override void Stop()
    {
        // Reset the animator and face
        SampleAnimation(m_animator, 0.0f);
        // After posing at time 0, Rebind and disable return the animator to the state Init left it
        // in, so a later Play starts afresh.
        m_animator.Rebind();
        m_animator.enabled = false;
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
        m_initialised = false;
        m_effect.gameObject.SetActive(false);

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

    private void Update()
    {
    }
}
