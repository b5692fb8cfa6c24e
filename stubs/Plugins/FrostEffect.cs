// Stand-in for the FrostEffect camera image effect: keeps its settings and builds its material from them in Initialize.
using UnityEngine;

public class FrostEffect : MonoBehaviour {
	public float FrostAmount = 0.5f, EdgeSharpness = 1f, minFrost, maxFrost = 1f, seethroughness = 0.2f, distortion = 0.1f;
	public Texture2D Frost, FrostNormals;
	public Shader Shader;
	Material material;

	public void Initialize() {
		material = new Material(Shader);
		material.SetTexture("_BlendTex", Frost);
		material.SetTexture("_BumpMap", FrostNormals);
	}
}
