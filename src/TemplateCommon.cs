/*
 * Shared base for templates that snapshots camera, layer and video-renderer state when a template
 * starts and puts it back when it ends. Subclasses call CommonInit at the start of Init, which
 * first caps the tracking arrays on low-end devices. It then records the cameras, video texture,
 * culling masks, objects-camera depth, layers and video material. CommonDispose, called from each
 * subclass's Dispose, restores those values, so it relies on CommonInit having run on the same
 * arrays.
 */
using UnityEngine;

public abstract class TemplateCommon : TemplateBase 
{
	private Camera m_objectsCamera;
	private Camera m_videoCamera;
	private Renderer m_videoRenderer;
	private Texture m_videoTexture;
	
	private int m_savedObjectsCameraCullingMask;
	private float m_savedObjectsCameraDepth;

	private int m_savedVideoCameraCullingMask;
	
	private int[] m_savedFaceMeshLayers;
	private int[] m_saved3DObjectsLayers;

	private Material m_savedVideoRendererMaterial;
	private int m_savedVideoRendererLayer;

    protected Camera ObjectsCamera { get { return m_objectsCamera; } }
    protected Camera VideoCamera { get { return m_videoCamera; } } 
    protected Renderer VideoRenderer { get { return m_videoRenderer; } }
    protected Texture VideoTexture { get { return m_videoTexture; } }
 
	protected void CommonInit(Camera videoCamera, Camera objectsCamera, Renderer videoRenderer)
	{
        LowEndTrackerLimit();
      
        m_objectsCamera = objectsCamera;
		m_videoCamera = videoCamera;
		m_videoRenderer = videoRenderer;

        // Read from sharedMaterial before any template swaps the video renderer's material, so
        // later swaps in Init do not change it.
        m_videoTexture = m_videoRenderer.sharedMaterial.GetTexture("_MainTex");

		m_savedObjectsCameraCullingMask = m_objectsCamera.cullingMask;
		m_savedObjectsCameraDepth = m_objectsCamera.depth;

		m_savedVideoCameraCullingMask = m_videoCamera.cullingMask;

		// Layers are saved after LowEndTrackerLimit, so these arrays match the possibly shortened
		// tracking arrays index by index.
		m_savedFaceMeshLayers = new int[trackedMeshes.Length];
		for (int i = 0; i < trackedMeshes.Length; i++)
		{
			m_savedFaceMeshLayers[i] = trackedMeshes[i].gameObject.layer;
		}

		m_saved3DObjectsLayers = new int[trackedObjects.Length];
		for (int i = 0; i < trackedObjects.Length; i++)
		{
			m_saved3DObjectsLayers[i] = trackedObjects[i].gameObject.layer;
		}

		m_savedVideoRendererMaterial = m_videoRenderer.material;
		m_savedVideoRendererLayer = m_videoRenderer.gameObject.layer;
	}

    /// <summary>
    /// On low-end devices, keeps at most two tracked meshes and two tracked objects and destroys
    /// the game objects of the rest.
    /// </summary>
    private void LowEndTrackerLimit()
    {
        if (DeviceHelper.Instance.IsLowEndDevice())
        {
            if (trackedMeshes.Length > 2)
            {
                trackedMeshes = ResizeAndCleanArrayItems(trackedMeshes, 2);
            }

            if (trackedObjects.Length > 2)
            {
                trackedObjects = ResizeAndCleanArrayItems(trackedObjects, 2);
            }
        }

    }

    /// <summary>
    /// Keeps the first maxNumberOfTracking entries and destroys the rest; callers pass only arrays
    /// longer than the limit, since the first loop reads that many entries. With four meshes and a
    /// limit of two, entries 0 and 1 survive and the game objects of entries 2 and 3 are destroyed.
    /// </summary>
    private T[] ResizeAndCleanArrayItems<T>(T[] array, int maxNumberOfTracking)
    {
        System.Type objArrayType = typeof(T);
        T[] tempArray = new T[maxNumberOfTracking];
        for (int i = 0; i < maxNumberOfTracking; i++)
        {
            tempArray[i] = array[i];
        }

        if (objArrayType == typeof(GameObject))
        {
            for (int i = maxNumberOfTracking; i < array.Length; i++)
            {
                GameObject.Destroy(array[i] as GameObject); 
            }
        }
        else if (objArrayType.IsSubclassOf(typeof(Component)))
        {
            // Component entries are destroyed through their owning game object, which removes the
            // whole object, not only the component.
            for (int i = maxNumberOfTracking; i < array.Length; i++)
            {
                GameObject.Destroy((array[i] as Component).gameObject);
            }
        }
        else
        {
            Debug.LogError("Unexpected array type on Template " + this.gameObject.name + ". (ResizeAndCleanArrayItems)" + "\ntype: " + objArrayType.ToString(), this.gameObject);
        }

        array = new T[maxNumberOfTracking];
        for (int i = 0; i < maxNumberOfTracking; i++)
        {
            array[i] = tempArray[i];
        }

        return array;
    }

	protected void CommonDispose()
	{
		ResetObjectsCamera();
		ResetVideoCamera();

		for (int i = 0; i < trackedMeshes.Length; i++)
		{
			// Assigns each mesh's shared material back over the per-renderer material set while
			// the template ran.
			trackedMeshes[i].material = trackedMeshes[i].sharedMaterial;
			trackedMeshes[i].gameObject.layer = m_savedFaceMeshLayers[i];			
		}

		for (int i = 0; i < trackedObjects.Length; i++)
		{
			trackedObjects[i].gameObject.layer = m_saved3DObjectsLayers[i];			
		}

		// Puts back the material captured in CommonInit, undoing any swap a template made.
		m_videoRenderer.material = m_savedVideoRendererMaterial;
		m_videoRenderer.gameObject.layer = m_savedVideoRendererLayer;
	}

	protected void ResetObjectsCamera()
	{
		m_objectsCamera.cullingMask = m_savedObjectsCameraCullingMask;
		m_objectsCamera.depth = m_savedObjectsCameraDepth;
	}

	protected void ResetVideoCamera()
	{
		m_videoCamera.cullingMask = m_savedVideoCameraCullingMask;
	}
		
	/// <summary>
	/// Jumps the animator's current base-layer state to a normalized time and evaluates it at once,
	/// posing the model without waiting for the next frame.
	/// </summary>
	protected void SampleAnimation(Animator animator, float time)
	{
		AnimatorStateInfo currentState = animator.GetCurrentAnimatorStateInfo(0); // 0-indexed layer
		animator.Play(currentState.shortNameHash, 0, time);    // set "time" to sample at
		animator.Update(0);                         // animation should be sampled just now
	}
}
