/// <summary>
/// Keys of the values stored in the player's preferences
/// </summary>
public enum PlayerPreferences
{
	/// <summary>
	/// Add new keys at the end so existing members keep their numbers.
	/// </summary>
	UserID,
	ChosenStoreBgID,
	FirstTimeUser,
	LastGameOnID,
	ConversionDataClaimed,
	AppUrl,
	Music,
	FX
}
