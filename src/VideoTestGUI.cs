/*
 * Shows four large test buttons that post start, stop, pause and resume screen-recording
 * notifications from this component; whatever observes those names does the actual recording.
 */
using UnityEngine;

public class VideoTestGUI : MonoBehaviour
{
	void OnGUI()
    {
        // Each button is fixed at 100 by 100 pixels and posts only on the frame it is clicked.
        if (GUILayout.Button("Start Recording", GUILayout.Width(100), GUILayout.Height(100)))
        {
            NotificationCenter.DefaultCenter.PostNotification(this, "StartScreenRecord");
        }
        if (GUILayout.Button("Stop Recording", GUILayout.Width(100), GUILayout.Height(100)))
        {
            NotificationCenter.DefaultCenter.PostNotification(this, "StopScreenRecord");
        }
        if (GUILayout.Button("Pause Recording", GUILayout.Width(100), GUILayout.Height(100)))
        {
            NotificationCenter.DefaultCenter.PostNotification(this, "PauseScreenRecord");
        }
        if (GUILayout.Button("Resume Recording", GUILayout.Width(100), GUILayout.Height(100)))
        {
            NotificationCenter.DefaultCenter.PostNotification(this, "ResumeScreenRecord");
        }
    }
}
