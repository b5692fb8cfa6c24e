/*
 * Each frame, places the object 1.1 times the near clip distance in front of the main camera. With
 * a near plane of 0.3, that is 0.33 units.
 */
using UnityEngine;

public class AttachToMainCamera : MonoBehaviour
{
	public float distanceToCamera;
	
	private void Update()
	{
		if (Camera.main != null)
		{
			float paddingDistance = 1.1f;
			float distance = paddingDistance * Camera.main.nearClipPlane;
			transform.position = Camera.main.transform.position + (distance * Camera.main.transform.forward);
		}
	}
}
