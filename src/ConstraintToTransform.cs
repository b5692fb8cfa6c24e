/*
 * Copies the target's world rotation and position every frame. With no target set, the object
 * stays where it is.
 */
using UnityEngine;

public class ConstraintToTransform : MonoBehaviour
{
	public Transform target;

	private Transform m_transform;

	private void Awake()
	{
		m_transform = transform;
	}

	void Update ()
	{
		if (target != null)
		{
			m_transform.rotation = target.rotation;
			m_transform.position = target.transform.position;
		}
	}
}
