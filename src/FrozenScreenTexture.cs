 using UnityEngine;

 public class FrozenScreenTexture : MonoBehaviour
 {
     public Material DrawMaterial;

	// Use this for initialization
	void  Start ()
    {
   }
	
	// Update is called once per frame
	void Update ()
    {
   }

     void OnPostRender()
     {
        Graphics.Blit(DrawMaterial.mainTexture, DrawMaterial);
    }
 }
