/*
 * Owns the single active template and routes lifecycle notifications to it. Awake subscribes to a
 * fixed set of notification names, each matching a private handler here, and OnDestroy removes the
 * same set. CreateTemplate disposes and destroys any current template, instantiates the prefab
 * from the given data, and runs Init with the shared cameras, video renderer and tracker. It then
 * registers the template's tracked meshes and objects with the tracker. The play-control methods
 * forward to activeTemplate, so they require a template to have been created first.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class TemplateController : MonoBehaviour
{
    public Camera vidcam;

    public Camera objCam;

    public Renderer vidRender;

    public Tracker tracker;

    private TemplateBase activeTemplate;
    /// <summary>
    /// Kept so ReloadCurrent can rebuild the same template.
    /// </summary>
    private TemplateData currentData;

    private void Awake()
    {
        NotificationCenter.DefaultCenter.AddObserver(this, "CreateTemplate");
        NotificationCenter.DefaultCenter.AddObserver(this, "PreviewTemplate");
        NotificationCenter.DefaultCenter.AddObserver(this, "StartTemplate");
        NotificationCenter.DefaultCenter.AddObserver(this, "StopTemplate");
        NotificationCenter.DefaultCenter.AddObserver(this, "PauseTemplate");
        NotificationCenter.DefaultCenter.AddObserver(this, "ResumeTemplate");
		NotificationCenter.DefaultCenter.AddObserver(this, "ReloadCurrentTemplate");
        NotificationCenter.DefaultCenter.AddObserver(this, "PrepareTemplate");
        NotificationCenter.DefaultCenter.AddObserver(this, "MusicBeatEvent");
    }

    private void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "CreateTemplate");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "PreviewTemplate");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "StartTemplate");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "StopTemplate");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "PauseTemplate");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "ResumeTemplate");
		NotificationCenter.DefaultCenter.RemoveObserver(this, "ReloadCurrentTemplate");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "PrepareTemplate");
        NotificationCenter.DefaultCenter.RemoveObserver(this, "MusicBeatEvent");
    }

    /// <summary>
    /// Like the other forwarding handlers, this assumes CreateTemplate has already set
    /// activeTemplate.
    /// </summary>
    private void MusicBeatEvent(Notification noti)
    {
        activeTemplate.MusicBeat();
    }

    private void CreateTemplate(Notification noti)
    {
        // The notification payload must be a TemplateData; any other type makes this cast throw
        // InvalidCastException.
        var template = (TemplateData)noti.data;
        CreateTemplate(template);
    }

    private void PrepareTemplate(Notification noti)
    {
        Prepare();
    }

    private void PreviewTemplate(Notification noti)
    {
        Preview();
    }

    private void StartTemplate(Notification noti)
    {
        print("START TEMPLATE");
        Play();
    }

    private void StopTemplate(Notification noti)
    {
        Stop();
    }

    private void PauseTemplate(Notification noti)
    {
        Pause();
    }

    private void ResumeTemplate(Notification noti)
    {
        Resume();
    }

    private void ReloadCurrentTemplate(Notification noti)
    {
        ReloadCurrent();
    }

    public void CreateTemplate(TemplateData template)
	{
        currentData = template;

        // Used only to log below whether a previous template was replaced.
        bool disposeTemplate = false;
		// Ensure only one template  
		if(activeTemplate != null)
		{
	        // Disposing before instantiating lets the old template restore cameras, layers and the
	        // video material before the new one snapshots them in CommonInit.
	        DisposeActiveTemplate();
			disposeTemplate  = true;
		}

		// Instantiate and setup
		var go = Instantiate(template.Prefab);
		TemplateBase newTemplate = go.GetComponent<TemplateBase>();
        newTemplate.Init(vidcam, objCam, vidRender, tracker);
		
		activeTemplate = newTemplate;

		// Registration follows Init because CommonInit can shorten trackedMeshes and
		// trackedObjects on low-end devices, so the tracker receives the shortened arrays; a null
		// array is sent as an empty list.
		if(activeTemplate.trackedMeshes != null)
		{
			tracker.RegisterTrackedMeshes(activeTemplate.trackedMeshes.ToList());
		}
		else
		{
			tracker.RegisterTrackedMeshes(new List<Renderer>());
		}


        if (activeTemplate.trackedObjects != null)
        {
            tracker.Register3DObjects(activeTemplate.trackedObjects.ToList());
        }
        else
        {
            tracker.Register3DObjects(new List<GameObject>());
        }
		
		if(disposeTemplate)
		{
			Debug.Log("+++--- UNLOADING STUFF!");
		}
	}

    public void StandByForRecording()
    {

    }

    public void Preview()
    {
        activeTemplate.Preview();
    }

    public void Prepare()
    {
        activeTemplate.Prepare();
    }

    public void Play()
    {
        activeTemplate.Play();
    }

    public void Stop()
    {
        activeTemplate.Stop();
    }

    public void Pause()
    {
        activeTemplate.Pause();
    }

    public void Resume()
    {
        activeTemplate.Resume();
    }

	public void ReloadCurrent()
	{
		if(currentData != null)
		{
			// Re-creating from the stored data disposes the current instance first, then builds a
			// fresh one from the same prefab.
			CreateTemplate(currentData);
		}
	}

	private void DisposeActiveTemplate()
	{
		if(activeTemplate != null)
		{
	        // Dispose runs while the template's objects still exist; Destroy then removes the
	        // instance at the end of the frame, and clearing the field stops later calls from
	        // reaching it.
	        activeTemplate.Dispose();
	        Destroy(activeTemplate.gameObject);
			activeTemplate = null;
		}
	}
}
