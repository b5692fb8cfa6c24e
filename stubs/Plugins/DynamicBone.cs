// Stand-in for the Dynamic Bone asset: a component with plain state that templates switch on and off.
using UnityEngine;

public class DynamicBone : MonoBehaviour {
}
