/*
 * Renders tracked faces with a material that samples the camera image, and starts groups of
 * pepperoni animators one after another. Init assigns that material with the video texture and
 * scale offset, rebinds and disables every pepperoni Animator, and activates the effect objects.
 * Play schedules a coroutine for each animator that enables it after a random delay, accumulated
 * within its group. Stop cancels those coroutines and returns each animator to its first frame,
 * disabled. Update keeps the face material's camera texture pointed at the video renderer's
 * current _MainTex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PizzaTemplate : TemplateCommon
{
	[SerializeField]
	private GameObject[] m_effect;

	[SerializeField]
	private Material m_trackedFaceMaterial; 

	[SerializeField]
	private List< PepperoniAnimatorGroup > pepperoniGroups;

	[Serializable]
	private class PepperoniAnimatorGroup
	{
		public Animator[] animators;
	}

	private bool m_initialised;

	private Tracker m_tracker;

	/// <summary>
	/// Handles of pending DelayAndPlay coroutines, kept so Stop can cancel any that have not yet
	/// fired.
	/// </summary>
	List<Coroutine> animRoutines = new List<Coroutine>();

	public override void Init( Camera videoCamera , Camera objectsCamera , Renderer videoRenderer , Tracker tracker )
	{
		CommonInit( videoCamera , objectsCamera , videoRenderer );

		m_tracker = tracker;

		if ( m_tracker != null )
		{
			m_tracker.fillEyesAndMouth = true;
		}

		Vector4 offset = new Vector4( 1.0f , 1.0f , 0.0f , 0.0f );

		VideoController videoController = videoRenderer.GetComponentInParent<VideoController>();

		if( videoController != null )
		{
			offset = videoController.CameraScaleOffset;
		}

		for( int i = 0; i < trackedMeshes.Length; i++ )
		{
			Renderer rend = trackedMeshes[i];
			if( rend != null )
			{
				rend.material = m_trackedFaceMaterial;
				rend.material.SetTexture( "_CameraTex" , VideoRenderer.material.GetTexture( "_MainTex" ) );
				rend.material.SetVector( "_CameraTexScaleOffset" , offset );
			}
		}

		foreach( PepperoniAnimatorGroup group in pepperoniGroups )
		{
			foreach( Animator anim in group.animators )
			{
				anim.Rebind();
				// A disabled animator stays on its rebound pose until DelayAndPlay enables it.
				anim.enabled = false;
			}

		}

		for ( int i = 0 ; i < m_effect.Length ; i++ )
		{
			m_effect[i].gameObject.SetActive( true );
		}

		m_initialised = true;
	}

	void UpdateM_Effect()
	{
		// Rebuilds m_effect without null entries, which in Unity also drops destroyed objects, so
		// Dispose only deactivates the objects that remain.
		List<GameObject> list = new List<GameObject>();

		for ( int i = 0 ; i < m_effect.Length ; i++ )
		{
			if ( m_effect[i] == null ) continue;
			list.Add( m_effect[i] );
		}

		m_effect = new GameObject[list.Count];

		m_effect = list.ToArray();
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

	public override void Play()
	{
		for( int i = 0; i < pepperoniGroups.Count; i++ )
		{
			// Delays accumulate within a group and restart at zero for the next group, so each
			// group's animators start in sequence. For example, draws of 3.0 and 4.0 start the
			// first animator at 3.0 s and the second at 7.0 s.
			float time = 0f;

			foreach( Animator anim in pepperoniGroups[i].animators )
			{
				time += UnityEngine.Random.Range( 2.5f , 5f );
				animRoutines.Add( StartCoroutine( DelayAndPlay( time , anim ) ) );
			}
		}
	}

	IEnumerator DelayAndPlay( float delay , Animator target )
	{
		float count = 0f;

		// Sums frame time rather than waiting a fixed period, so the delay follows Time.deltaTime.
		while( count < delay )
		{
			count += Time.deltaTime;
			yield return null;
		}

		target.enabled = true;
	}

	public override void Stop()
	{
		for( int i = 0; i < pepperoniGroups.Count; i++ )
		{
			foreach( Animator anim in pepperoniGroups[i].animators )
			{
				// Reactivates the object first in case it was deactivated, then rewinds to time 0
				// and disables the animator so a later Play starts cleanly.
				anim.gameObject.SetActive( true );
				SampleAnimation( anim , 0f );
				anim.Rebind();
				anim.enabled = false;
			}
		}

		foreach( Coroutine routine in animRoutines )
		{
			StopCoroutine( routine );
		}

		animRoutines.Clear();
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
		m_initialised = true;

		UpdateM_Effect();
		
		for ( int i = 0 ; i < m_effect.Length ; i++ )
		{
			print( "pizza m_effect length: " + m_effect.Length );
			m_effect[i].gameObject.SetActive( false );
		}

		if ( m_tracker != null )
		{
			m_tracker.fillEyesAndMouth = false;
		}

		CommonDispose();
	}

	public override void EyesOpen(float amount)
	{

	}

	public override void MouthOpen(float amount)
	{

	}

	void Update()
	{
		for( int i = 0; i < trackedMeshes.Length; i++ )
		{
			// Reassigns the camera texture when that slot is empty, or when the material's main
			// texture differs from the video renderer's _MainTex.
			if( trackedMeshes[i].material.GetTexture( "_CameraTex" ) == null || trackedMeshes[i].material.mainTexture != VideoRenderer.material.GetTexture( "_MainTex" ) )
			{
				trackedMeshes[i].material.SetTexture( "_CameraTex" , VideoRenderer.material.GetTexture( "_MainTex" ) );
			}
		}
	}
}
