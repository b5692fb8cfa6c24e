/*
 * Every frame, in edit mode too, this writes the projection center's world position into the
 * shared material's _ProjectionCenter so the shader can be previewed without playing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TestDiscoHeadFaceShaderInEditor : MonoBehaviour {

    public Transform projectionCenter;
    public Renderer renderer;

    // Update is called once per frame
    void Update () {
        if (renderer != null && projectionCenter != null)
            renderer.sharedMaterial.SetVector("_ProjectionCenter", projectionCenter.position);
    }
}
