/*
 * Applies a face-paint look: tracked face meshes get a shared face material with rotating mask
 * textures, and the video renderer gets an effect material fed with the camera texture. Init sets
 * the materials, masks and video parameters, zeroes the blend and flash values and pushes them
 * once, then rebinds the Animator and sets its EffectOn flag. On each Update, the F key cycles the
 * masks and meshes are shown or hidden by position. After Init, Update also re-pushes
 * m_effectBlend and m_flashTimer to the shaders; Dispose clears EffectOn and stops that push.
 */
using UnityEngine;
using UnityEngine.UI;

[ RequireComponent( typeof( Animator ) ) ]
public class PartyPaintTemplate : TemplateCommon
{
	[ SerializeField ]
	private Material m_faceMaterial;
    
	[ SerializeField ]
	private Texture[] m_faceMaskTextures;

	[ SerializeField ]
	private Material m_videoMaterial;

	[ SerializeField ]
	private Renderer m_flashEffectRenderer;

	[ SerializeField ]
	[ Range( 0.0f , 1.0f ) ]
	private float m_faceMaskBaseIntensity = 0.9f;

	[ SerializeField ]
	private float m_effectBlend;

	[ SerializeField ]
	private float m_flashTimer;

	private Animator m_animator;

	private int m_maskBaseIndex;

	private bool m_initialised;

	public override void Init( Camera videoCamera , Camera objectsCamera , Renderer videoRenderer , Tracker tracker )
	{
		CommonInit( videoCamera , objectsCamera , videoRenderer );
        
		foreach ( Renderer renderer in trackedMeshes )
		{
			renderer.material = m_faceMaterial;
		}

		AssignFaceMasks();

		Vector4 offset = new Vector4( 1.0f , 1.0f , 0.0f , 0.0f );

		VideoController videoController = videoRenderer.GetComponentInParent<VideoController>();

		if( videoController != null )
		{
			offset = videoController.CameraScaleOffset;
		}
		
		videoRenderer.material = m_videoMaterial;
		
		videoRenderer.material.SetTexture( "_MainTex" , VideoTexture );

		videoRenderer.material.SetVector( "_MainTexScaleOffset" , offset );

		m_effectBlend = 0.0f;
		m_flashTimer = 0.0f;

		UpdateEffectParameters();

		m_animator = GetComponent< Animator >();

		m_animator.Rebind();

		m_animator.SetBool( "EffectOn" , true );

		m_initialised = true;
	}

	public override void Dispose()
	{
		m_animator.SetBool( "EffectOn" , false );

		m_initialised = false;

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
	
	private void Update()
	{
		if( Input.GetKeyUp( KeyCode.F ) )
		{
			// Advances the base index with wrap-around; this needs at least one mask texture,
			// since % by zero throws.
			m_maskBaseIndex = ( m_maskBaseIndex + 1 ) % m_faceMaskTextures.Length;
			AssignFaceMasks();
		}

		foreach ( Renderer renderer in trackedMeshes )
		{
			renderer.enabled = Mathf.Abs( renderer.transform.position.x ) < 9999f;
		}

		if( m_initialised )
		{
			UpdateEffectParameters();
		}
	}

	private void UpdateEffectParameters()
	{
		float maskIntensity = m_faceMaskBaseIntensity * m_effectBlend;

		foreach ( Renderer renderer in trackedMeshes )
		{
			if( renderer != null )
			{
				renderer.material.SetFloat( "_MaskIntensity" , maskIntensity );
			}
		}

		VideoRenderer.material.SetFloat( "_EffectBlend" , m_effectBlend );

		GameObject flashEffectGO = m_flashEffectRenderer.gameObject;

		// The flash object is active only while the timer is strictly between 0 and 1; the
		// activeSelf checks avoid redundant SetActive calls.
		if( m_flashTimer > 0.0f && m_flashTimer < 1.0f )
		{
			if( !flashEffectGO.activeSelf )
			{
				flashEffectGO.SetActive( true );
			}

			m_flashEffectRenderer.material.SetFloat( "_FlashTimer" , m_flashTimer );
		}
		else
		{
			if( flashEffectGO.activeSelf )
			{
				flashEffectGO.SetActive( false );
			}
		}
	}

	private void AssignFaceMasks()
	{
		for ( int i = 0; i < trackedMeshes.Length; i++ )
		{
			Material material = trackedMeshes[i].material;

			// Rotates textures across meshes: with 3 textures and base 1, mesh 0 gets texture 1
			// and mesh 1 gets texture 2; with base 2 they get textures 2 and 0.
			int index = ( i + m_maskBaseIndex ) % m_faceMaskTextures.Length;

			material.SetTexture( "_MainTex" , m_faceMaskTextures[ index ] );
		}
	}
}
