/// <summary>
/// Card sound cues numbered from zero, with None as the default zero value.
/// </summary>
public enum CardSounds
{
	None,
	Deal,
	Flip,
	FailedDrop
}
