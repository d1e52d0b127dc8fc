/// <summary>
/// Members without a number take the previous value plus one, e.g. SetPlayer is 9 and
/// LastGameOnDone is 30.
/// </summary>
public enum Actions
{
	Login = 1,
	/// <summary>
	/// Moving an unnumbered member to after a different numbered one changes its value.
	/// </summary>
	InviteRandom = 13,
	SyncWithOpponent,
	/// <summary>
	/// Only a request template of ApiAction, never sent; numbered apart from Forfeit (15, sent as
	/// GameForfeit).
	/// </summary>
	SyncWithOpponentWithStep = 31,
	Leaderboard = 5,
	GiftsSent = 10,
	RegisterNotifications = 8,
	SetPlayer,
	MakeMove = 18,
	Forfeit = 15,
	ForfeitAndLobby,
	MakeBet = 19,
	PlayerTimeout,
	Rematch,
	Lobby = 17,
	CollectBonus = 23,
	Bonus,
	ClaimPromotion,
	ClaimReceipt,
	RecoupleRandom,
	ActivateOffer,
	State,
	LastGameOnDone
}
