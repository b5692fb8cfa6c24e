/*
 * Spins this object in each late update by speed degrees per second around each axis.
 */
using UnityEngine;

public class Rotate : MonoBehaviour {
	[SerializeField]
	Vector3 speed;

	void Start () {}
	void LateUpdate () {
		transform.Rotate(speed* Time.deltaTime);
		
	}
}
