/*
 * Pushes the object's world position into the material's _ModelPosition every frame; Start
 * disables the component if the material lacks that property, so Update no longer runs.
 */
using UnityEngine;

[ RequireComponent( typeof( Renderer ) ) ]
public class PopArtZScale : MonoBehaviour
{
	private Material m_material;

	private void Start()
	{
		Renderer meshRenderer = GetComponent< Renderer >();

		m_material = meshRenderer.material;

		if( m_material.HasProperty( "_ModelPosition" ) == false )
		{
			Debug.LogError( "PopArtZScale: This script must be applied to a model with a material that uses the PopArt shader!" );

			enabled = false;
		}
	}

	private void Update()
	{
		m_material.SetVector( "_ModelPosition" , transform.position );
	}
}
