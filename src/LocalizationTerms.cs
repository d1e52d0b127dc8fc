/// <summary>
/// Collects the string keys used to look up localized text, as public constants grouped by feature:
/// purchases, offers, level-ups, deals, promotions, invites, gifts, tutorials, hand rankings,
/// rematch, lobby, leaderboard, player labels and betting. A lookup uses each constant's value, not
/// its name. Because these are const, their values are compiled into every caller, so changing one
/// means rebuilding those callers.
/// </summary>
public static class LocalizationTerms
{
	public const string MESSAGE_PURCHASE_PREPARING = "Message_PurchasePreparing";
	public const string MESSAGE_PURCHASE_CLAIMING = "Message_PurchaseClaiming";
	public const string MESSAGE_PURCHASE_COMPLETE = "Message_PurchaseComplete";
	/// <summary>
	/// The key string ends in Failed rather than Failure, so the string must stay exactly as
	/// written for lookups to keep finding the same entry, even if the constant is renamed.
	/// </summary>
	public const string MESSAGE_PURCHASE_FAILURE = "Message_PurchaseFailed";
	public const string MESSAGE_PURCHASE_LATER = "Message_PurchaseLater";
	public const string MESSAGE_PURCHASE_ALREADY_FULFILLED = "Message_PurchaseAlreadyFulfilled";
	
	public const string OFFER_EXPIRED = "Message_OfferExpired";
	
	public const string ERROR_MESSAGE_REFRESH_BROWSER = "ErrorMessage_BrowserRefresh";
	
	/// <summary>
	/// The key is NewLevelTitle, not a LevelUP_ key like the three lines that follow it.
	/// </summary>
	public const string LEVEL_UP_TITLE = "NewLevelTitle";
	public const string LEVEL_UP_MAX_BET = "LevelUP_MaxBet";
	public const string LEVEL_UP_SPECIAL_BONUS = "LevelUP_SpecialBonus";
	public const string LEVEL_UP_MEGA_BONUS = "LevelUP_MegaBonus";
	
	public const string DEAL_CHIPS_AND_PRICE = "DealChipsAndPrice";
	public const string DEAL_EXPIRES_IN = "DealExpiresInMessage";
	
	/// <summary>
	/// These three keys use Chips wording rather than Promotion; the claimed text maps to
	/// ChipsCollected.
	/// </summary>
	public const string PROMOTION_TEXT = "ChipsCredited";
	public const string PROMOTION_CLAIMED_TEXT = "ChipsCollected";
	public const string PROMOTION_EXPIRED_TEXT = "ChipsExpired";
	
	public const string SPECIAL_BONUS_IN = "SpecialBonusIn";
	
	public const string INVITE_REQUEST_TITLE = "InviteRequest_Title";
	public const string INVITE_REQUEST_MESSAGE = "InviteRequest_Message";
	
	public const string SEND_GIFT_TITLE = "GiftsSendRequest_Title";
	public const string SEND_GIFT_MESSAGE = "GiftsSendRequest_Message";

	public const string GIFTS_PAGE_COUNT = "Gifts_PageCount";

	public const string IS_BETTING_TERM = "IsBetting";
	
	public const string TUTORIAL_STEP_1 = "TutorialStep01";
	public const string INGAME_TUTORIAL_STEP_1 = "InGameTutorialStep01";
	public const string INGAME_TUTORIAL_STEP_2 = "InGameTutorialStep02";
	public const string INGAME_TUTORIAL_STEP_3 = "InGameTutorialStep03";
	
	public const string HAND_RANKING_STRAIGHT = "HandRank_Straight";
	public const string HAND_RANKING_FLUSH = "HandRank_Flush";
	public const string HAND_RANKING_FULL_HOUSE = "HandRank_FullHouse";
	public const string HAND_RANKING_JACK_HIGH = "HandRank_JackHigh";
	public const string HAND_RANKING_TWO_PAIRS = "HandRank_TwoPairs";
	public const string HAND_RANKING_THREE_OF_A_KIND = "HandRank_ThreeOfAKind";
	
	public const string LEVEL_TO_OPEN = "LevelToOpenNotice";
	
	public const string STORE_TITLE = "Store_Title";
	
	public const string REMATCH_RATIO_1 = "Rematch_Ratio1";
	public const string REMATCH_RATIO_2 = "Rematch_Ratio2";
	public const string REMATCH_RATIO_3 = "Rematch_Ratio3";
	
	public const string LOBBY_CURRENT_LEADER_MSG = "Lobby_PlayerLeadsWith";
	public const string LOBBY_CURRENT_LEVEL_MSG = "Lobby_LevelNumber";
	public const string LOBBY_DEAL_TIME_MSG = "Lobby_DealTime";
	
	public const string LEADERBOARD_XP_MSG = "Leaderboard_xp_msg";

	public const string PLAYER_LOCAL = "Player_Local";
	public const string PLAYER_OPPONENT = "Player_Opponent";

	/// <summary>
	/// The key is Bet_DealerChat, which differs from the constant name, so search by the value when
	/// tracing where this text is used.
	/// </summary>
	public const string BET_CARD_DEALER_CHAR_TITLE = "Bet_DealerChat";
}
