/*
 * Turns this object to face target once each time it is enabled, and again every frame when
 * onUpdate is set.
 */
using UnityEngine;

//Basic attempt to lookat a target, using Unity LookAt function
//you might need to adjust up vector depending on camera and target directions.
//Sometimes is there a plane/forward camera orientation, so up in world space might be forward in local space, etc.
public class LookAt : MonoBehaviour {

    public Transform target;
    public bool onUpdate = false;   //only needed if target is moving
    /// <summary>
    /// Chooses which LookAt overload is called, in OnEnable and Update alike.
    /// </summary>
    public bool up = false;

    private void OnEnable()
    {
        // Runs once per enable, so a still target needs no work each frame.
        if(up)
            transform.LookAt(target, Vector3.up);
        else
            transform.LookAt(target);

    }
	
	// Update is called once per frame
	void Update () {
        if (onUpdate)
        {
            if (up)
                transform.LookAt(target, Vector3.up);
            else
                transform.LookAt(target);
        }
    }
}
