/*
 * Logs the detected network status once, when the component starts.
 */
using UnityEngine;

public class NetworkConnectivityExample : MonoBehaviour {
	// Use this for initialization
	void Start () {
		Debug.Log("Network Connectivity: " + Calromex.NetworkConnectivity.CheckStatus());
	}
}
