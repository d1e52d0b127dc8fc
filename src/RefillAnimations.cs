/// <summary>
/// Animations played on a refill
/// </summary>
public enum RefillAnimations
{
	/// <summary>
	/// NotSet is -1, so a default value of 0 means ChipsCollected.
	/// </summary>
	NotSet = -1,
	ChipsCollected = 0,
	GiftsCollected = 1
}
