/*
 * Carries the children of root along with the follow transform. Each LateUpdate moves every child
 * by however far follow moved since the previous frame, translating in world space without copying
 * rotation.
 */
using UnityEngine;

public class HairFollower : MonoBehaviour {
   public Transform root;
   public Transform follow;
   public Transform[] children;
   public Vector3 lastPosition;
   public Vector3 curPosition;
	// Use this for initialization
	void Start () {

      // The children are captured once here, so any added to root later are not moved.
      children = new Transform[root.childCount];
      for(int i = 0; i < children.Length; i++)
         children[i] = root.GetChild(i);
      curPosition = follow.position;
      lastPosition = curPosition;
   }
	
	// Update is called once per frame
	void LateUpdate () {
      curPosition = follow.position;
      Vector3 movementVec = curPosition - lastPosition;
	  for(int i = 0; i < children.Length; i++)
      {
         children[i].position += movementVec;
      }
      lastPosition = curPosition;
   }
}
