/*
 * Sets its renderer's material render queue once in Start to the chosen base value plus an offset;
 * for example, Transparent (3000) with modify -5 gives 2995.
 */
using UnityEngine;

public class SetRenderQueue : MonoBehaviour
{
	public enum RenderType
	{
		Background = 1000,
		Geometry = 2000,
		MaskedGeometry = 2020,
		Transparent = 3000,
		Overlay = 4000,
	}


	public RenderType baseRenderType;
	[Range(-100, 100)]
	public int modify;

	// Use this for initialization
	void Start ()
	{
		this.GetComponent<Renderer>().material.renderQueue = ((int)this.baseRenderType) + modify;
	}
	
}
