/// <summary>
/// Card suits
/// </summary>
[System.Flags]
public enum Suit
{
	Hearts, Diamonds, Spades, Clubs
}

/// <summary>
/// Card Rank
/// </summary>
[System.Flags]
public enum Rank
{
	/// <summary>
	/// Values run 0 (two) to 12 (ace), so numeric comparison orders ranks with ace highest.
	/// </summary>
	two, three, four, five, six, seven, eight, nine, ten, prince, queen, king,
	ace
}
