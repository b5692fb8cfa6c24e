/*
 * Downloads a JSON word list, joins the words into one regular expression of alternatives, and
 * tests text against it. Initialize only starts the asynchronous download. The regex exists only
 * after DownloadStringCompleted succeeds; until then ContainsProfanity finds no profanity.
 */
using System;
using System.Net;
using System.Text;
using UnityEngine;
using System.Text.RegularExpressions;
using System.Collections.Generic;

// Example JSON structure
// {
//    "words": ["damn", "hell", "fuck", "screw"]
//}

namespace Calromex { 
	public class ProfanityFilter {
		private static readonly string PROFANITY_JSON_URL = Environment.GetEnvironmentVariable("PROFANITY_URL") ?? "http://files.example/files/profanity_list.json"; 
		private static Regex profaneRegex;

		public static void Initialize() {
			Debug.Log("ProfanityFilter.Initialize()");
			using (WebClient client = new WebClient()) {
				client.DownloadStringCompleted += DownloadStringCompleted;
				client.DownloadStringAsync(new Uri(PROFANITY_JSON_URL));
			}
		}

		private static void DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e) {
			// When the download fails, or the list is missing or empty, profaneRegex keeps its
			// previous value, which is null if no regex was built.
			if (e.Error != null) {
				Debug.Log("Error downloading profanity list json: " + e.Error.Message);
				return;
			}
			
			string jsonStr = e.Result;
		
			ProfanityList profanityList = JsonUtility.FromJson<ProfanityList> (jsonStr);

			if (profanityList != null && profanityList.words != null && profanityList.words.Count > 0) {
				StringBuilder sb = new StringBuilder ();
				sb.Append ("(");
				int totalWordsCount = profanityList.words.Count;
				for (int i = 0; i < totalWordsCount; i++) {
					string joinedWord = profanityList.words [i];
					// Every metacharacter is escaped, so each word matches only itself. For example
					// "a.b" becomes "a\.b", which matches only a literal dot.
					joinedWord = Regex.Escape (joinedWord);

					sb.Append (joinedWord);
					if (i < totalWordsCount - 1) {
						sb.Append ("|");
					}
				}
				sb.Append (")");

				profaneRegex = new Regex (sb.ToString());
			} else {
				Debug.Log ("Error parsing profanity list");
			}
		}

		public static bool ContainsProfanity(String text){
			// Text is lowercased but the pattern is not, so only lowercase list entries can match.
			// Matching is by substring, so a listed word inside a longer word also counts.
			return profaneRegex != null && profaneRegex.IsMatch(text.ToLower());
		}

		[Serializable]
		private class ProfanityList {
			public List<string> words;
		}
	}
}
