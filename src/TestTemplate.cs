/*
 * A minimal template that derives from TemplateBase directly, skips the shared camera and layer
 * setup, and only drives a particle system from mouth openness.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class TestTemplate : TemplateBase
{

    [SerializeField]
    private ParticleSystem mouthOpenParticles;

    public override void Init(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker)
    {
 
    }
	 
    public override void Stop()
    {
        // Stops emission on the particles and their children, then Clear removes the particles
        // already alive.
        mouthOpenParticles.Stop(true);
        mouthOpenParticles.Clear();
    }

    public override void MouthOpen(float amount)
    {
        // Amounts above 0.5 start the particles and their children; 0.5 or below stops emission.
        if (amount > 0.5f)
        {
            mouthOpenParticles.Play(true);
        }
        else
        {
            mouthOpenParticles.Stop(true);
        }
    }

    #region Implement missing methods
    public override void Prepare()
    {
    }

    public override void Play()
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
    }
    #endregion
}
