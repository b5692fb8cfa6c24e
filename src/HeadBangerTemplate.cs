/*
 * Drives a per-face animation for each tracked mesh: while a mesh is visible a countdown runs, and
 * when it crosses zero the mesh's clip plays and its dynamic bones switch on. When the mesh is
 * hidden, the countdown, animation and bones are reset. Init hides the meshes and allocates
 * lastEnable, and Update does all the per-frame work. rendererHolders, boneHolders, animators and
 * timers are read at the same index as trackedMeshes, so each needs at least that many entries.
 * The two context-menu methods fill the first two of these from trackedObjects in the editor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HeadBangerTemplate : TemplateCommon
{
    [Serializable]
	public class DynamicBoneHolder
	{
		/// <summary>
		/// The bones that are switched on and off together for one tracked object.
		/// </summary>
		public DynamicBone[] bones;
	}
	
	[SerializeField]
	private RendererHolder[] rendererHolders;
	
	[SerializeField]
	private DynamicBoneHolder[] boneHolders;
	
	[SerializeField]
	private Animation[] animators;
	
	[SerializeField]
	private bool[] lastEnable;
	
	[SerializeField]
	private float[] timers;
	
	private Tracker m_tracker;

	public override void Init( Camera videoCamera , Camera objectsCamera , Renderer videoRenderer , Tracker tracker )
	{
		CommonInit( videoCamera , objectsCamera , videoRenderer );
		
		this.m_tracker = tracker;
		
		if ( this.m_tracker != null )
		{
			this.m_tracker.fillEyesAndMouth = true;
		}
		
		for ( int i = 0 ; i < this.trackedMeshes.Length ; i++ )
		{
			this.trackedMeshes[ i ].enabled = false;
		}
		
		// Starts all false, so the first visible frame of each mesh counts as a new appearance and
		// rewinds its clip.
		this.lastEnable = new bool[this.trackedMeshes.Length];
	}
	
	public override void Dispose()
	{
		for ( int i = 0 ; i < this.trackedMeshes.Length ; i++ )
		{
			this.trackedMeshes[ i ].enabled = false;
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
	
	[ContextMenu("Pickup Renderers")]
	
	private void PickupRenderers()
	{
		this.rendererHolders = new RendererHolder[this.trackedObjects.Length];
		
		for ( int i = 0 ; i < this.trackedObjects.Length ; i++ )
		{
			RendererHolder holder = new RendererHolder();
			
			holder.renderers = this.trackedObjects[i].GetComponentsInChildren<Renderer>();
			
			rendererHolders[i] = holder;
		}
	}
	
	[ContextMenu("Pickup Dynamic bones")]
	
	private void PickupDynamicBones()
	{
		this.boneHolders = new DynamicBoneHolder[this.trackedObjects.Length];
		
		for ( int i = 0 ; i < this.trackedObjects.Length ; i++ )
		{
			DynamicBoneHolder holder = new DynamicBoneHolder();
			
			DynamicBone[] allBones = this.trackedObjects[i].GetComponentsInChildren<DynamicBone>();
			
			// Keeps only the bones that are enabled at pickup time, so Update later toggles just
			// that set.
			List<DynamicBone> enabledBones = new List<DynamicBone>();
			
			for ( int j = 0 ; j < allBones.Length ; j++ )
			{
				if ( allBones[j].enabled )
				{
					enabledBones.Add(allBones[j]);
				}
			}
			
			holder.bones = enabledBones.ToArray();
			
			boneHolders[i] = holder;
		}
	}
	
	void Update()
	{
		if ( this.trackedMeshes != null )
		{
			for ( int i = 0 ; i < this.trackedMeshes.Length ; i++ )
			{
				Renderer trackedMesh = this.trackedMeshes[ i ];
				
				// A mesh counts as visible only while the absolute x of its position is below
				// 9999.
				bool enabled = Mathf.Abs( trackedMesh.transform.position.x ) < 9999f;
				
				trackedMesh.enabled = enabled;
				
				for ( int j = 0 ; j < this.rendererHolders[i].renderers.Length ; j++ )
				{
					this.rendererHolders[i].renderers[j].enabled = enabled;
				}
				
				if ( enabled )
				{
					//enable animation
					if ( !lastEnable[i] )
					{
						// On the frame the mesh becomes visible, rewinds the clip and samples
						// frame 0 so the pose starts from the beginning while the countdown runs.
						this.animators[i].Rewind( "Take 001" );
						this.animators[i]["Take 001"].time = 0;
						this.animators[i].clip.SampleAnimation( this.animators[i].gameObject , 0f );
					}
					
					float lastTimer = this.timers[i];
					this.timers[i] -= Time.deltaTime;
					
					// Fires once per visible stretch, on the frame the timer passes from
					// non-negative to negative, for example 3 s after the mesh reappears. A timer
					// that is already negative never makes that crossing, so nothing plays until a
					// hide resets it to 3.
					if ( this.timers[i] < 0 && lastTimer >= 0 )
					{
						this.animators[i].Play( "Take 001" );
						
						for ( int j = 0 ; j < this.boneHolders[i].bones.Length ; j++ )
						{
							this.boneHolders[i].bones[j].enabled = true;
						}
					}
				}
				else
				{
					//reset animation
					this.timers[i] = 3f;
					
					this.animators[i].Rewind( "Take 001" );
					this.animators[i]["Take 001"].time = 0;
					
					this.animators[i].Stop();
					
					for ( int j = 0 ; j < this.boneHolders[i].bones.Length ; j++ )
					{
						this.boneHolders[i].bones[j].enabled = false;
					}
				}
				
				lastEnable[i] = enabled;
			}
		}
	}
}
