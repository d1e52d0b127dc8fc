using UnityEngine;

/// <summary>
/// The images of one table, named by its asset id.
/// </summary>
[System.Serializable]
public class GameAssets
{
    public string name;
    public Sprite tableSprite;
    public Texture2D newGameTexture;
}
