/// <summary>
/// Scenes by build index.
/// </summary>
public enum Scenes
{
    Loading = 0
}
