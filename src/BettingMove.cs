/*
 * Betting move flags; each value is a distinct power of two, so moves combine bitwise.
 */
using System;

[Serializable]
[Flags]
public enum BettingMove
{
	Fold = 64,
	Check = 4,
	Call = 2,
	Raise = 16,
	Reraise = 32,
	AllIn = 128,
	Bet = 8,
	Betting = 256
}
