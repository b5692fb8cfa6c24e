// Stand-in for the FrostEffect camera image effect: keeps its settings and builds its material from them in Initialize.
using UnityEngine;

public class FrostEffect : MonoBehaviour {
	public float FrostAmount, EdgeSharpness, minFrost, maxFrost, seethroughness, distortion;
	public Texture2D Frost, FrostNormals;
	public Shader Shader;
	Material material;

	public void Initialize() {
		material = new Material(Shader);
		material.SetTexture("_BlendTex", Frost);
		material.SetTexture("_BumpMap", FrostNormals);
	}
}
