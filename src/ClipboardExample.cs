/*
 * Copies a fixed test string to the clipboard once, when the component starts.
 */
using UnityEngine;
using Calromex;

public class ClipboardExample : MonoBehaviour {
	// Use this for initialization
	void Start () {
		Calromex.Clipboard.CopyTo("Test Message", "Success", "Copy to clipboard successful!");
	}
}
