/*
 * Each frame moves the plane to a random local X and Y within ±0.1, with Z at zero, so the grain
 * jitters.
 */
using UnityEngine;

public class FilmGrainPlane : MonoBehaviour {

    public Transform planeTransform;
	
	void Update ()
    {
        Vector3 position = Vector3.zero;
        position.x = Random.Range(-0.1f, 0.1f);
        position.y = Random.Range(-0.1f, 0.1f);
        position.z = 0.0f;

        planeTransform.localPosition = position;
	}
}
