/*
 * Looks up sprites by name in sprite sheets under Resources, through a lazily created singleton
 * that survives scene loads.
 */
using UnityEngine;

public class SpriteHelper : MonoBehaviour {
	static SpriteHelper instance = null;

	/// <summary>
	/// Singleton property that will auto create instance if it don't exist.
	/// </summary>
	public static SpriteHelper Instance
	{
		get
		{
			if (!instance)
			{
				GameObject spriteHelperGameObject = new GameObject("SpriteHelper");
				instance = spriteHelperGameObject.AddComponent<SpriteHelper>();

				DontDestroyOnLoad(instance);
			}
			return instance;
		}
	}

	private string defaultAtlas = "Atlas/sprite_sheet";

	/// <summary>
	/// Gets the sprite.
	/// </summary>
	/// <returns>The sprite.</returns>
	/// <param name="name">Name.</param>
	public Sprite GetSprite(string name)
	{
		// Loads every sprite in the sheet on each call and returns the first one with an exactly
		// matching name. It returns null if none matches or the path holds no sprites.
		Sprite[] sprites = Resources.LoadAll<Sprite>(defaultAtlas);

		for (int i = 0; i < sprites.Length; i++)
		{
			if (sprites[i].name == name)
			{
				return sprites[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Gets the sprite from atlas.
	/// </summary>
	/// <returns>The sprite from atlas.</returns>
	/// <param name="name">Name.</param>
	/// <param name="atlas">Atlas.</param>
	public Sprite GetSpriteFromAtlas(string name,  string atlas)
	{
		// Same search as GetSprite, but the caller supplies the Resources path, such as
		// "Atlas/sprite_sheet".
		Sprite[] sprites = Resources.LoadAll<Sprite>(atlas);

		for (int i = 0; i < sprites.Length; i++)
		{
			if (sprites[i].name == name)
			{
				return sprites[i];
			}
		}

		return null;
	}
}
