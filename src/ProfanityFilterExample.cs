/*
 * Starts the word-list download at startup and offers ProfanityTest, which logs a yes or no
 * verdict for each test string. The strings mix case, embedded words and punctuation.
 */
using UnityEngine;
using Calromex;

public class ProfanityFilterExample : MonoBehaviour {
	// Use this for initialization
	void Start () {
		ProfanityFilter.Initialize ();
	}

	/// <summary>
	/// Call only after the download has finished; until then the filter has no pattern.
	/// </summary>
	public void ProfanityTest(){
		string[] testTexts = {
			"Lorem Ipsum Blah",
			"Lorem Cock Blah",
			"Lorem Ipcuntsum Blah",
			"Lorem IpCUNTsum Blah",
			"h293hb1tch0193u",
			"nananaf u c k e rbababa",
			"hohom0f00001010101", 
			"23764mo-fo shaha aha aha ", 
			"Lorem s.o.b. ipsum",
			"Lorem sh!+ ipsum",
			"Lorem sh!b ipsum",
			"s_h_i_t"
		};

		foreach (string testText in testTexts) {
			bool contains = ProfanityFilter.ContainsProfanity (testText);
			Debug.Log (string.Format ("Does '{0}' contains profanity? {1}.", testText, contains ? "Yes" : "No"));
		}

	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
