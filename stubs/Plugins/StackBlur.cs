// Stand-in for the StackBlur camera-blur library: a blur component with plain state that is switched on and off.
using UnityEngine;

namespace StackBlur {
	public class BlurEffect : MonoBehaviour {
	}
}
