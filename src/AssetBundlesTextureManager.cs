/*
 * Gives scripts static, by-name access to game asset sets, textures and sprites assigned in the
 * inspector. The first instance survives scene loads. Later copies remove their whole GameObject.
 * Awake builds the texture and sprite dictionaries, while the game asset dictionary is built on
 * first use through the instance. KillObject destroys the instance and resets the instance, asset
 * and texture fields, so a new instance can rebuild them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

[System.Serializable]
public class NamedImages
{
	public string name;
	public Texture2D texture;
	public Sprite spriteTexture;
}

public class AssetBundlesTextureManager : MonoBehaviour
{
	private static AssetBundlesTextureManager instance;
	public GameAssets[] gameAssetsList ;
	public NamedImages[] namedImages;

	private static Dictionary<string, GameAssets> _availableGameAssets;
	private static Dictionary<string, Texture2D> _namedImages;
	private static Dictionary<string, Sprite> _namedSprites;

	protected Dictionary<string,GameAssets> Assets
	{
		get
		{
			if (_availableGameAssets == null)
			{
				_availableGameAssets = new Dictionary<string, GameAssets>();
				// Dictionary.Add throws if two entries share a name, so names in gameAssetsList
				// must be unique.
				if (gameAssetsList != null)
				{
					foreach (GameAssets asset in gameAssetsList)
					{
						_availableGameAssets.Add(asset.name, asset);
					}
				}
			}
			return _availableGameAssets;
		}
	}

	void Awake()
	{
		if (instance != null)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(this.gameObject);

		// With no named images, the dictionaries keep their earlier value, null on a first run,
		// and the getters then return null.
		if (namedImages != null && namedImages.Length > 0)
		{
			_namedImages = new Dictionary<string, Texture2D>();
			_namedSprites = new Dictionary<string, Sprite>();

			foreach (NamedImages img in namedImages)
			{
				if (img.texture != null)
				{
					_namedImages.Add(img.name, img.texture);
				}
				if (img.spriteTexture != null)
				{
					_namedSprites.Add(img.name, img.spriteTexture);
				}
			}
		}
	}
	
	public static void KillObject()
	{
		if (instance == null)
			return;
		Destroy(instance.gameObject);
		_availableGameAssets = null;
		_namedImages = null;
		instance = null;
	}
		
	public static GameAssets GetGameAssetsByName(string gameName)
	{
		GameAssets gameAssets = null;
		// Needs a live instance. After KillObject, or before any Awake, instance is null and this
		// call throws.
		if (instance.Assets.TryGetValue(gameName, out gameAssets))
		{
			return gameAssets;			
		}
		else
		{
			ULogger.Error()("Table with asset named: '" + gameName + "' was not found. No such AssetBundle.");
			return null;
		}
	}

	public static Texture2D GetImageAssetByName(string imageName)
	{
		Texture2D image = null;
		if (_namedImages != null && _namedImages.TryGetValue(imageName, out image))
		{
			return image;
		}
		return null;
	}

	public static Sprite GetSpriteAssetByName(string imageName)
	{
		Sprite image = null;
		if (_namedSprites != null && _namedSprites.TryGetValue(imageName, out image))
		{
			return image;
		}
		return null;
	}
}
