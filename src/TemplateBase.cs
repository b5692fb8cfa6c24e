using UnityEngine;

public abstract class TemplateBase : MonoBehaviour 
{
	public Renderer[] trackedMeshes;
	public GameObject[] trackedObjects;

	/// <summary>
	/// Initialise the template with cameras and renderers
	/// </summary>
	public virtual void Init(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer, Tracker tracker) { }

	/// <summary>
	/// Notify the midi input was detected
	/// </summary>
	public virtual void MusicBeat() { }

	/// <summary>
	/// Notify any key press
	/// </summary>
	public virtual void KeyEvent() { }
		
	/// <summary>
	/// Prepare for recording (e.g. load assets) Called long before playback
	/// </summary>
	public abstract void Prepare();

	/// <summary>
	/// Plays the template back
	/// </summary>
	public abstract void Play();

	/// <summary>
	/// Stops playback
	/// </summary>
	public abstract void Stop();

	/// <summary>
	/// Pause the current recording
	/// </summary>
	public abstract void Pause();

	/// <summary>
	/// Resume the current recording
	/// </summary>
	public abstract void Resume();

	/// <summary>
	/// Shows template preview
	/// </summary>
	public abstract void Preview();

	/// <summary>
	/// Unload the assets
	/// </summary>
	public abstract void Dispose();

	// Optional functions
	public virtual void EyesOpen(float amount) {}

	public virtual void MouthOpen(float amount) {}
}
