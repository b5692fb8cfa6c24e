/*
 * The template component on the root of a template bundle's prefab: the template object (Prefab,
 * carrying a TemplateBase), its thumbnail, and the metadata ParseJSON reads from the bundle.
 */
using Newtonsoft.Json;
using UnityEngine;

public class TemplateData : MonoBehaviour
{
	public TextAsset jsonFile;
	public GameObject Prefab;
	public Texture2D thumbTexture;

	public ContentJSON data { get; private set; }

	public void ParseJSON() {
		data = JsonConvert.DeserializeObject<ContentJSON>(jsonFile.text);
	}
}
