/*
 * Turns the object's forward axis toward the camera that was main when the component was enabled,
 * every frame.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
	private Camera m_mainCamera;
	private Transform m_transform;
	
	private void Awake()
	{
		m_transform = transform;
	}
	
	private void OnEnable()
	{
		// Cached here, so a later change of main camera takes effect only after the component is
		// re-enabled.
		m_mainCamera = Camera.main;
	}
	
	private void Update()
	{
		m_transform.LookAt(m_mainCamera.transform);
	}
}
