/*
 * Analytics calls of the app: screens, events (category, action, optional label and value),
 * social actions and exceptions. There is no analytics service, so each hit is one log line.
 */
using UnityEngine;

namespace Calromex {
	/// <summary>
	/// Every call writes one Debug.Log line with a fixed prefix and its parts joined by slashes, so
	/// each kind of hit can be found by its prefix in the log.
	/// </summary>
	public static class Analytics {
		/// <summary>
		/// AllVideos has the same value as TopPicks, so the two compare equal, and such a value may
		/// print under either name.
		/// </summary>
		public enum Category { Startup, NoCamera, Record, Submit, Share, TopPicks, LiveTickets, MyVideos, AllVideos = TopPicks }

		public enum Action { Open, Alert, AudioTemplate, VideoTemplate, StartRecording, CancelRecording, RecordingComplete, Preview, NumberOfParticipants, Submit, Share, ExternalLink, Play, Delete }

		public enum Screen { Intro, Home, NoCamera, TopPicks, MyGallery, Record, Submit, Share, TermsAndConditions, TipsAndTricks, LiveTickets }

		public enum SocialNetwork { Facebook, Twitter }

		public static void LogScreen(Screen screen) {
			Debug.Log("Analytics screen: " + screen);
		}

		public static void LogEvent(Category category, Action action) {
			Debug.Log("Analytics event: " + category + " / " + action);
		}

		/// <summary>
		/// A null label prints as nothing, since string concatenation treats null as an empty
		/// string.
		/// </summary>
		public static void LogEvent(Category category, Action action, string label) {
			Debug.Log("Analytics event: " + category + " / " + action + " / " + label);
		}

		/// <summary>
		/// LogEvent(Category.Record, Action.Preview, "clip", 2) prints "Analytics event: Record /
		/// Preview / clip / 2".
		/// </summary>
		public static void LogEvent(Category category, Action action, string label, int value) {
			Debug.Log("Analytics event: " + category + " / " + action + " / " + label + " / " + value);
		}

		public static void LogSocial(SocialNetwork network, Action action, string target) {
			Debug.Log("Analytics social: " + network + " / " + action + " / " + target);
		}

		public static void LogException(string description) {
			Debug.Log("Analytics exception: " + description);
		}
	}
}
