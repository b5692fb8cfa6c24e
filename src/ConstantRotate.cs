/*
 * Spins the object at 30 degrees per second about one tilted axis, scaled by frame time so the
 * speed does not depend on frame rate.
 */
using UnityEngine;

public class ConstantRotate : MonoBehaviour {
    private Vector3 rotateAngle;

    void Start()
    {
        rotateAngle = Vector3.right + Vector3.up;
    }
    void Update() {
        //Rotate the object around its local X and Y axes.
        transform.Rotate(rotateAngle,30f * Time.deltaTime);
    }
}
