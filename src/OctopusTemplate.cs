/*
 * Shows each tracked face mesh together with a matching shadow mesh that copies its geometry and
 * visibility. Init hides both sets and caches their MeshFilters. Update is gated on m_initialized,
 * so it does nothing before Init; after that it gives each shadow filter the tracked filter's
 * current mesh and shows or hides each pair together. m_shadowMeshes is indexed in parallel with
 * trackedMeshes and needs at least as many entries. Dispose hides both sets and turns the
 * tracker's fillEyesAndMouth back off, and two helpers place a transform at a chosen mesh vertex,
 * in local or world space.
 */
using UnityEngine;
using UnityEngine.UI;

public class OctopusTemplate : TemplateCommon
{
	[SerializeField]
	private Renderer[] m_shadowMeshes;

	[SerializeField]
	private Transform[] m_pivotPoints;

	[SerializeField]
	private int constraintPivotToVertex;

	private Tracker m_tracker;

	/// <summary>
	/// Filters cached by Init at the same index as trackedMeshes, so Update does not call
	/// GetComponent on every frame.
	/// </summary>
	private MeshFilter[] m_trackedMeshFilters;
	
	private MeshFilter[] m_shadowMeshFilters;

	private bool m_initialized;

	public override void Init( Camera videoCamera , Camera objectsCamera , Renderer videoRenderer , Tracker tracker )
	{
		CommonInit( videoCamera , objectsCamera , videoRenderer );
		
		this.m_tracker = tracker;
		
		if ( this.m_tracker != null )
		{
			this.m_tracker.fillEyesAndMouth = true;
		}

		Vector4 offset = new Vector4( 1.0f , 1.0f , 0.0f , 0.0f );

		VideoController videoController = videoRenderer.GetComponentInParent<VideoController>();

		if( videoController != null )
		{
			offset = videoController.CameraScaleOffset;
		}

		m_trackedMeshFilters = new MeshFilter[ trackedMeshes.Length ];
		m_shadowMeshFilters = new MeshFilter[ trackedMeshes.Length ];

		for( int i = 0; i < trackedMeshes.Length ; i++ )
		{
			trackedMeshes[i].enabled = false;
			m_shadowMeshes[i].enabled = false;
			
			m_trackedMeshFilters[ i ] = trackedMeshes[ i ].GetComponent<MeshFilter>();
			m_shadowMeshFilters[ i ] = m_shadowMeshes[ i ].GetComponent<MeshFilter>();
		}

		m_initialized = true;
	}

	public virtual void MusicBeat()
	{
	}

	public virtual void KeyEvent()
	{
	}
	
	public override void Prepare()
	{
	}
	
	public override void Play()
	{
	}
	
	public override void Stop()
	{
	}
	
	private void Update()
	{
		if( m_initialized )
		{
			for( int i = 0; i < trackedMeshes.Length; i++ )
			{
				// Copies the mesh reference every frame, so the shadow follows whatever mesh the
				// tracked filter holds at that moment.
				m_shadowMeshFilters[ i ].mesh = m_trackedMeshFilters[ i ].mesh;
				
				// A mesh is visible only while the absolute x of its position is below 9999, and
				// its shadow takes the same value.
				bool enabled = Mathf.Abs( trackedMeshes[i].transform.position.x ) < 9999f;
				
				trackedMeshes[i].enabled = enabled;
				m_shadowMeshes[i].enabled = enabled;
			}
		}
	}

	private void ConstrainToVertexLocalPos( MeshFilter meshFilter , int vertexIndex , Transform pivot , Transform target )
	{
		Debug.LogWarning( "ConstrainToVertexLocalPos" );

		// check the mesh
		if ( meshFilter.mesh != null )
		{
			//	validate the vertex count
			
			if ( meshFilter.mesh.vertexCount > vertexIndex )
			{
				// Treats both the vertex and the pivot as local coordinates: the target lands at
				// the vertex, offset back by the pivot's local position. For example, vertex
				// (0,1,0) and pivot (0,0.5,0) give (0,0.5,0).
				target.localPosition = meshFilter.mesh.vertices[ vertexIndex ] - pivot.localPosition;

				Debug.LogWarning( "meshFilter.mesh.vertices[ " + vertexIndex + "] local pos: " + meshFilter.mesh.vertices[vertexIndex] );
			}
			else
			{
				// If the index is at or past vertexCount, this only logs the count and the target
				// stays where it was.
				Debug.LogWarning( "sourceMeshFilter on " + meshFilter.name + " has not enough everticies, count: " + meshFilter.mesh.vertexCount );
			}
		}
	}
	
	private void ConstrainToVertexWorldPos( MeshFilter meshFilter , int vertexIndex , Transform pivot , Transform target )
	{
		Debug.LogWarning( "ConstrainToVertexWorldPos" );
		// check the mesh
		if ( meshFilter.mesh != null )
		{
			//	validate the vertex count
			
			if ( meshFilter.mesh.vertexCount > vertexIndex )
			{
				// Converts the vertex from the mesh's local space to world space through the
				// filter's transform.
				Vector3 position = meshFilter.transform.TransformPoint( meshFilter.mesh.vertices[ vertexIndex ] );

				// Turns the pivot's local position into a world-space vector through the target's
				// own transform, then adds it to the vertex position.
				Vector3 offset = target.TransformVector( pivot.localPosition );

				target.position = position + offset;

				Debug.LogWarning( "meshFilter.mesh.vertices[ " + vertexIndex + "] world pos: " + meshFilter.mesh.vertices[vertexIndex] );
			}
			else
			{
				Debug.LogWarning( "sourceMeshFilter on " + meshFilter.name + " has not enough everticies, count: " + meshFilter.mesh.vertexCount );
			}
		}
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
		for ( int i = 0 ; i < this.trackedMeshes.Length ; i++ )
		{
			this.trackedMeshes[ i ].enabled = false;
			this.m_shadowMeshes[ i ].enabled = false;
		}
		
		if ( this.m_tracker != null )
		{
			this.m_tracker.fillEyesAndMouth = false;
		}
		
		CommonDispose();
	}

	public virtual void EyesOpen(float amount)
	{

	}

	public virtual void MouthOpen(float amount)
	{

	}
}
