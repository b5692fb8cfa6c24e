/*
 * Logs the validator's verdict for fixed phone-number-like strings; the pattern requires "@",
 * which none contain, so each line logs False.
 */
using UnityEngine;

public class ValidatorExample : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
		string[] numbers = new string[] {
			"07700900123",
			"02079460123",
			"9284787248",
			"8987987987987",
			"97979a97979",
			"aaaaaaaaaaa",
			"77777777777",
			"+447700900456"
		};


		foreach(string n in numbers)
		{
			bool valid = Calromex.Validator.IsValidUKPhoneNumber(n);

			Debug.Log(string.Format("Is {0} a valid UK phone number? {1}", n, valid));
		}
	
	}

}
