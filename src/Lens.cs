/*
 * Places a lens effect on screen. Each Update finds a focal point at the lens renderer's bounds
 * center, shifted by focalPointTransform's local offset. It converts that point to viewport
 * coordinates of Camera.main and writes them to the material's _ScreenSpaceCenter.
 */
using UnityEngine;

public class Lens : MonoBehaviour
{
    public Transform focalPointTransform;

    private bool m_initalized = false;
    Vector2 m_screenspaceCenter;
    Vector3 viewPortPoint;
    public Renderer m_lensGlasRenderer;
    public void Initialize(Texture liveFeedTexture)
    {
        if (m_lensGlasRenderer != null && liveFeedTexture != null)
        {
            Debug.LogError("Lens Initialize: " + name);
            m_lensGlasRenderer.material.SetTexture("_CameraTex", liveFeedTexture);
            m_initalized = true;
        }
        else
        {
            Debug.LogError("Failed to initialize Lens");
        }
    }
    public void Update()
    {
        // TransformVector applies this object's rotation and scale but not its position, so the
        // offset turns and scales with the lens.
        Vector3 focalPoint = m_lensGlasRenderer.bounds.center + transform.TransformVector(focalPointTransform.localPosition);
        viewPortPoint = Camera.main.WorldToViewportPoint(focalPoint);
        m_screenspaceCenter.x = viewPortPoint.x;
        m_screenspaceCenter.y = viewPortPoint.y;
        // Viewport x and y run from 0 to 1 across the screen, so the screen center is (0.5, 0.5).
        m_lensGlasRenderer.material.SetVector("_ScreenSpaceCenter", m_screenspaceCenter);
    }
}
