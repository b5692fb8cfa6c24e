// Stand-in for the native dialogs plug-in: logs each message/prompt box and answers it on a later frame with the host's queued answer, or leaves it open.
using System;
using System.Collections.Generic;
using UnityEngine;

public class NativeDialogs : MonoBehaviour {
	// Host settings: the answers the "user" gives, in order ("button" or, for a prompt, "text|button"; a bare button keeps the pre-filled text), and each dialog's text.
	public static Queue<string> Answers = new Queue<string>();
	public static List<string> Shown = new List<string>();

	static NativeDialogs instance;
	public static NativeDialogs Instance {
		get {
			if (!instance) instance = new GameObject("NativeDialogs").AddComponent<NativeDialogs>();
			return instance;
		}
	}

	class Dialog { public Action<string> onButton; public Action<string, string> onPrompt; public string text; public float shownAt; }
	readonly List<Dialog> open = new List<Dialog>();

	public void ShowMessageBox(string message, string title, string[] buttons, bool cancelable, Action<string> onClose) {
		Show(title, message, buttons, new Dialog { onButton = onClose });
	}

	public void ShowPromptMessageBox(string title, string message, string defaultText, string[] buttons, bool cancelable, Action<string, string> onClose) {
		Debug.Log("NativeDialogs: prompt pre-filled with \"" + defaultText + "\"");
		Show(title, message, buttons, new Dialog { onPrompt = onClose, text = defaultText });
	}

	void Show(string title, string text, string[] buttons, Dialog d) {
		Debug.Log("NativeDialogs: " + (string.IsNullOrEmpty(title) ? "" : title + ": ") + text + " {" + string.Join(", ", buttons) + "}");
		Shown.Add(text);
		d.shownAt = Time.time;
		open.Add(d);
	}

	// Open dialogs are answered in order from the frame after they were shown, while answers are queued.
	void Update() {
		foreach (Dialog d in open.ToArray()) {
			if (d.shownAt >= Time.time || Answers.Count == 0) return;
			open.Remove(d);
			string answer = Answers.Dequeue();
			if (d.onButton != null) d.onButton(answer);
			else {
				int bar = answer.LastIndexOf('|');
				d.onPrompt(bar < 0 ? d.text : answer.Substring(0, bar), answer.Substring(bar + 1));
			}
		}
	}
}
