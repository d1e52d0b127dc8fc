/// <summary>
/// Possible responses
/// </summary>
public enum ResponseCode
{
	/// <summary>
	/// Invalid sits at -1, below real codes that start at Good = 1. No member is 0, so a default
	/// ResponseCode matches no name.
	/// </summary>
	Invalid = -1,

	Good = 1,

	/// <summary>
	/// The members after Good number on from it: NeedNewVersion 2, NeedFacebookAuthentication 3,
	/// Retry 4, Refresh 5, Reset 6.
	/// </summary>
	NeedNewVersion,

	NeedFacebookAuthentication,

	Retry,
	
	Refresh,
	
	Reset
}

/// <summary>
/// Any request the client sends to the server
/// </summary>
[System.Serializable]
public enum NetworkRequest
{
	Config,
	Login,
	Logout,
	LogoutFromDevice,
	Store,
	Leaderboard,
	Gifts,
	Friends,
	PushNotifications,
	SetPlayer,
	GiftsSent,
	GiftsFetch,
	KeepAlive,
	GameInviteRandom,
	GameSyncWithOpponent,
	GameForfeit,
	GameForfeitAndLobby,
	GameLobby,
	GameMakeMove,
	GameMakeBet,
	GamePlayerTimeout,
	GameRematch,
	GameRefill,
	GameCollectBonus,
	GameBonus,
	GameClaimPromotion,
	GameClaimReceipt,
	GameRecoupleRandom,
	ActivateOffer,
	GameState,
	FromPubnub,

	/// <summary>
	/// FirstDebug and LastDebug bracket the debug requests. New regular requests belong before
	/// FirstDebug so they stay outside that span.
	/// </summary>
	FirstDebug,
	debug_set_chips,
	debug_set_robot,
	debug_set_refill_timer,
	debug_make_random_moves,
	debug_set_level,
	debug_set_mission,
	debug_chips_payment,
	debug_expire_offer,
	LastDebug
}
	
/// <summary>
/// Generic delegate declared in consumer to get a response
/// </summary>
public delegate void OnResponseReceived(NetworkRequest requestType, object dataReceived, object error = null);

/// <summary>
/// Download events
/// </summary>
public delegate void OnImageWasDownloaded	(UnityEngine.UI.Image downloadedImage);
public delegate void OnTextureWasDownloaded	(UnityEngine.Texture2D downloadedImage);
public delegate void OnRawImageWasDownloaded(UnityEngine.UI.RawImage downloadedImage);
