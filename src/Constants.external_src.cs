/// <summary>
/// Variants available
/// </summary>
public enum QualityAssetVariant
{
	/// <summary>
	/// HD is 0, so an unassigned variant defaults to HD.
	/// </summary>
	HD, SD
}
