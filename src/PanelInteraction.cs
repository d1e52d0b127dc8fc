/// <summary>
/// Types of interaction available
/// </summary>
[System.Serializable]
public enum PanelInteraction
{
	/// <summary>
	/// Serialized by number, so append new interactions. Cancel is the default, 0.
	/// </summary>
	Cancel,
	Continue,
	Retry,
	Refresh
}
