/*
 * Builds the field set for one analytics event of a given AnalyticLogMessage type, ready for
 * AnalyticsLogger to send. CreateLog resolves a name or enum value, and FillLogData takes the
 * per-type AnalyticsLogValues from a static cache. GetInitializedLogData creates that entry on
 * first use with device fields and -1 or empty placeholders. FillLogData then overwrites the
 * player, session and clock fields from APIData and NetworkManager, and for chosen types copies
 * caller data through AddAnalyticDataToLog. The cache holds one object per type, so every call for
 * a type returns and mutates that same instance.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace AnalyticLogs
{
	public class AnalyticLogCreator
	{
		#region KEYS
		/// <summary>
		/// These constants are the field names written into each log, so changing a value changes
		/// the key that AnalyticsLogger posts.
		/// </summary>
		private const string player_id = "player_id";
		private const string localTime = "local_time";
		private const string timezone = "timezone";
		private const string device_time = "device_time";
		private const string page = "page";
		private const string pageAction = "page_action";

		// Custom data to send in the log
		private const string amount = "amount";  
        private const string amount2 = "amount2";
   		private const string amount3 = "amount3";
    	private const string amount4 = "amount4";
        private const string comments = "comments";

		/// <summary>
		/// These player and session keys start at -1 in a new entry and are overwritten by
		/// FillLogData only when their source value exists; otherwise they keep the entry's
		/// previous value.
		/// </summary>
		private const string creditsPaid = "credits_paid";
		private const string playerGames = "player_games";
		private const string playerChips = "player_chips";
		private const string playerLevel = "player_level";
		private const string secondsSinceConnect = "seconds_since_connect";
		private const string paymentsCount = "payments_count";
		private const string consecutiveConnectDays = "consecutive_connect_days";

		/// <summary>
		/// device and os are read once from SystemInfo when a type's entry is created and are not
		/// refreshed afterwards.
		/// </summary>
		private const string connectNo = "connect_no";
		private const string device = "device";
		private const string os = "os"; //operating System
		private const string actionNo = "action_no";
		#endregion

		#region SINGLETON
		/// <summary>
		/// Fetched once in the constructor, so both singletons must be obtainable by the time the
		/// first log is created.
		/// </summary>
		private static APIData apiData;
		private static NetworkManager networkManager;

		/// <summary>
		/// Private; the only instance is made lazily by InitializeInstance on the first CreateLog
		/// call.
		/// </summary>
		AnalyticLogCreator()
		{
			_instance = this;

            apiData = APIData.GetInstance();
            networkManager = NetworkManager.GetInstance();
		}
		private static AnalyticLogCreator _instance = null;
		/// <summary>
		/// One cached entry per message type, reused and rewritten on every later call for that
		/// type and never removed.
		/// </summary>
		private static Dictionary <AnalyticLogMessage, AnalyticsLogValues> logCollection = new Dictionary<AnalyticLogMessage, AnalyticsLogValues>();
		/// <summary>
		/// Filled by both CreateLog(string) and GetInitializedLogData, so a name resolved once
		/// skips Enum.Parse on later calls.
		/// </summary>
		private static Dictionary<string, AnalyticLogMessage> analyticNameToType = new Dictionary<string, AnalyticLogMessage>();
		/// <summary>
		/// Makes the lookup-then-add on logCollection atomic, so two threads creating the first log
		/// of a type do not both add it.
		/// </summary>
		private static object logLock = new object();

		private static AnalyticLogCreator Instance
		{
			get 
			{
				InitializeInstance ();
				return _instance;
			}
		}

		private static void InitializeInstance()
		{
			if (_instance == null) {
				_instance = new AnalyticLogCreator ();
			}
		}
		#endregion //SINGLETON

		/// <summary>
		/// Returns null when APIData has no player ID yet. The data argument is read only for types
		/// whose case in FillLogData calls AddAnalyticDataToLog.
		/// </summary>
		public static AnalyticsLogValues CreateLog(AnalyticLogMessage logType, AnalyticData data = null)
		{
			InitializeInstance ();
			return Instance.FillLogData (logType, data);
		}

		/// <summary>
		/// Enum.IsDefined with a string matches declared names exactly, including case.
		/// "lobby_buychips" or a numeric string such as "5" is logged and yields null, while
		/// "Lobby_BuyChips" is parsed once and cached.
		/// </summary>
		public static AnalyticsLogValues CreateLog(string logName, AnalyticData data = null)
		{
			AnalyticLogMessage logType;
			if (!analyticNameToType.TryGetValue (logName, out logType)) {
				if(!Enum.IsDefined(typeof(AnalyticLogMessage), logName))
				{
					ULogger.Error()("Undefined AnalyticLogMessage Enum named: " + logName);
					return null;
				}
				logType = (AnalyticLogMessage) Enum.Parse (typeof(AnalyticLogMessage), logName);
				analyticNameToType.Add (logName, logType);
			}

			return CreateLog (logType, data);
		}

		/// <summary>
		/// The enum name is expected to hold at least one underscore. For Lobby_BuyChips, page
		/// becomes "Lobby" and page_action becomes "BuyChips"; any part after a second underscore
		/// is dropped.
		/// </summary>
		private AnalyticsLogValues GetInitializedLogData(AnalyticLogMessage logType)
		{
			AnalyticsLogValues analyticsData = null;
			lock (logLock) {
				if (!logCollection.TryGetValue (logType, out analyticsData)) {
					string logName = Enum.GetName (typeof(AnalyticLogMessage), logType);
					// CreateLog(string) may already have cached this name, and Dictionary.Add
					// throws on a duplicate key.
					if (!analyticNameToType.ContainsKey(logName)) {
						analyticNameToType.Add (logName, logType);
					}
					analyticsData = new AnalyticsLogValues ();

					string[] names = logName.Split ('_');
					analyticsData.AddString (page, names [0]);
					analyticsData.AddString (pageAction, names [1]);
						
					analyticsData.AddString (device, SystemInfo.deviceModel);
					analyticsData.AddString (os, SystemInfo.operatingSystem);
					// -1 and empty strings mark values not known yet; the server receives them
					// as-is when FillLogData has nothing to replace them with.
					analyticsData.AddInt (player_id, -1);
					analyticsData.AddInt (connectNo, -1);
					analyticsData.AddInt(actionNo, -1);

					analyticsData.AddString (timezone, string.Empty);
					analyticsData.AddString (device_time, string.Empty);
					analyticsData.AddInt (playerChips, -1);
					analyticsData.AddInt (playerGames, -1);
					analyticsData.AddInt (playerLevel, -1);
					analyticsData.AddInt (secondsSinceConnect, -1);
					analyticsData.AddInt (consecutiveConnectDays, -1);
					analyticsData.AddInt (paymentsCount, -1);
					analyticsData.AddInt (creditsPaid, -1);

					// The entry is stored only after every base field is in, so no thread sees a
					// partly built entry under logLock.
					logCollection.Add (logType, analyticsData);
				}
			}
			return analyticsData;
		}

		/// <summary>
		/// Each custom field is removed when absent so a reused entry does not resend an earlier
		/// call's value.
		/// </summary>
		private void AddAnalyticDataToLog(AnalyticData data, AnalyticsLogValues logData)
		{
			if (logData == null) {
				ULogger.Error()("logData null in AddAnalyticDataToLog!");
				return;
			}
			// A null data is read as no custom data, so every custom field is removed below.
			if (data == null) {
				ULogger.Error()("data null in AddAnalyticDataToLog!");
				data = new AnalyticData ((string)null);
			}
			// Each nullable field maps to one key, either set with the value cast to int or
			// removed. For example, amount=50 with amount2 null writes amount=50 and drops any
			// amount2 left from this type's previous call.
			if (data.amount != null) {
				logData.AddInt (amount, (int)data.amount);
			} else {
				logData.RemoveInt (amount);
			}
			if (data.amount2 != null) {
				logData.AddInt (amount2, (int)data.amount2);
			} else {
				logData.RemoveInt (amount2);
			}
			if (data.amount3 != null) {
				logData.AddInt (amount3, (int)data.amount3);
			} else {
				logData.RemoveInt (amount3);
			}
			if (data.amount4 != null) {
				logData.AddInt (amount4, (int)data.amount4);
			} else {
				logData.RemoveInt (amount4);
			}
			if (data.comments != null) {
				logData.AddString (comments, data.comments);
			} else {
				logData.RemoveString (comments);
			}
			// opponent_id has no constant, so the literal key here and in RemoveInt must change
			// together.
			if (data.opponentID != null) {
				logData.AddInt ("opponent_id", (int)data.opponentID);
			} else {
				logData.RemoveInt ("opponent_id");
			}
		}

		/// <summary>
		/// A log refused for a missing player ID leaves the cached entry unchanged, and
		/// NextActionCount is not called for it.
		/// </summary>
		private AnalyticsLogValues FillLogData(AnalyticLogMessage logType, AnalyticData data = null)
		{
			AnalyticsLogValues analyticsLogData = GetInitializedLogData (logType);

			if (analyticsLogData == null) {
				ULogger.Error()("Uninitialized logData");
				return null;
			}
			if (apiData.PlayerID == null) {
				ULogger.Warning()("Can not send analytics log without a player ID (which is null now) !");
				return null;
			}
			analyticsLogData.AddInt (player_id, apiData.PlayerID==null? -1 : (int)apiData.PlayerID);

            analyticsLogData.AddInt (connectNo, apiData.ConnectionCount ==null? -1 : (int)apiData.ConnectionCount);
            // NextActionCount is called once per accepted log; without a session the field is -1.
            analyticsLogData.AddInt (actionNo, apiData.session == null? -1 : apiData.session.NextActionCount());

			// With no current player these fields are not written and keep whatever the entry last
			// held. playerLevel is likewise left alone when level is null.
			if (apiData.CurrentPlayer != null) {
				Player player = apiData.CurrentPlayer;

				analyticsLogData.AddInt (playerChips, player.chips);
				if (player.level != null) {
					analyticsLogData.AddInt (playerLevel, player.level.level_no);
				}
				analyticsLogData.AddInt (playerGames, player.GamesPlayed());
				analyticsLogData.AddInt (creditsPaid, player.credits_paid);
				analyticsLogData.AddInt (paymentsCount, player.payments_count);
			}
			// StandardName gives the zone's standard-time name even while daylight time is in
			// effect.
			analyticsLogData.AddString(timezone, System.TimeZone.CurrentTimeZone.StandardName);
			// Local clock time followed by the UTC offset from zzz, such as +02:00 after the
			// seconds.
			analyticsLogData.AddString(device_time, System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"));
			analyticsLogData.AddInt (secondsSinceConnect, networkManager.SecondsSinceLoggedIn);
			analyticsLogData.AddInt (consecutiveConnectDays, apiData.session==null? -1 : apiData.session.consecutive_connect_days);

			// Each type has its own cache entry, so types that never call AddAnalyticDataToLog
			// never carry custom fields, and their data argument is ignored.
			switch (logType) {
			//Welcome
			case AnalyticLogMessage.Welcome_Show:
				break;
			case AnalyticLogMessage.Welcome_Play:
				break;

			//Login
			case AnalyticLogMessage.Login_Show:
				break;
			case AnalyticLogMessage.Login_Guest:
				break;
			case AnalyticLogMessage.Login_FB:
				break;

			//Lobby
			case AnalyticLogMessage.Lobby_BuyChips:
				break;
			case AnalyticLogMessage.Lobby_BuyDeal:
				break;
			case AnalyticLogMessage.Lobby_Level:
				break;
			case AnalyticLogMessage.Lobby_FB:
				break;
			case AnalyticLogMessage.Lobby_Leaderboard:
				break;
			case AnalyticLogMessage.Lobby_CollectBonus:
				break;
			case AnalyticLogMessage.Lobby_Friends:
				// Here amount comes from the player's gifts_count rather than from data, and is -1
				// without a current player.
				analyticsLogData.AddInt (amount, apiData.CurrentPlayer == null ? -1 : apiData.CurrentPlayer.gifts_count);
				break;
			case AnalyticLogMessage.Lobby_NeedMoreChips:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;
            case AnalyticLogMessage.Lobby_SettingsIcon:
                break;
			case AnalyticLogMessage.Lobby_Settings:
				break;
			case AnalyticLogMessage.Lobby_Rate:
				break;
			case AnalyticLogMessage.Lobby_Tutorial:
				break;
			case AnalyticLogMessage.Lobby_HandRanking:
				break;
			case AnalyticLogMessage.Lobby_About:
				break;
			case AnalyticLogMessage.Lobby_RoomLocked:
				break;
			

			//Messages
			case AnalyticLogMessage.PersonalMessage_Show:
			// This label and the others stacked with it, from PersonalMessage_Show down to
			// Level_Show, all reach the single AddAnalyticDataToLog call below.
			case AnalyticLogMessage.Offer_Show:
			case AnalyticLogMessage.Offer_Submit:
			case AnalyticLogMessage.Offer_Cancel:
			case AnalyticLogMessage.Offer_Done:
			case AnalyticLogMessage.BuyChips_Show:
			case AnalyticLogMessage.BuyChips_Close:
			case AnalyticLogMessage.BuyChips_Submit:
			case AnalyticLogMessage.BuyChips_Cancel:
			case AnalyticLogMessage.BuyChips_Done:
			//Sceens
			case AnalyticLogMessage.Leaderboard_TabName:
			//Level
			case AnalyticLogMessage.Level_Show:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;
			case AnalyticLogMessage.PersonalMessage_Click:
				break;

			//Store on Lobby
			case AnalyticLogMessage.Store_Done:
				break;
			case AnalyticLogMessage.Store_Canceled:
				break;
			case AnalyticLogMessage.Store_Error:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;
			case AnalyticLogMessage.Receipt_Validated:
				break;
			case AnalyticLogMessage.Receipt_Error:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;

			//About
			case AnalyticLogMessage.About_Show:
				break;
			case AnalyticLogMessage.About_CustomerSupport:
				break;
			case AnalyticLogMessage.About_PrivacyPolicy:
				break;
			case AnalyticLogMessage.About_Terms:
				break;

			//Settings
			case AnalyticLogMessage.Settings_SignIn:
				break;
			case AnalyticLogMessage.Settings_SignOut:
				break;
			case AnalyticLogMessage.Settings_Sounds:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;
			case AnalyticLogMessage.Settings_SoundFX:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;
			case AnalyticLogMessage.Settings_Text:
				break;
			case AnalyticLogMessage.Settings_Email:
				break;
			case AnalyticLogMessage.Settings_Language:
				break;

			//Language
			case AnalyticLogMessage.Language_Show:
				break;
			case AnalyticLogMessage.Language_Close:
				break;

			//HandRanking
			case AnalyticLogMessage.HandRanking_Show:
				break;

			//Update
			case AnalyticLogMessage.Update_Show:
				break;
			case AnalyticLogMessage.Update_Update:
				break;

			//Maintenance
			case AnalyticLogMessage.Maintenance_Show:
				break;

			//FromGameScreen
			case AnalyticLogMessage.NewGame_ToLobby:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;
			case AnalyticLogMessage.NewGame_BackToGame:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;

			//Avatar
			case AnalyticLogMessage.Avatar_Show:
				break;
			case AnalyticLogMessage.Avatar_Close:
				break;
			case AnalyticLogMessage.Avatar_Accept:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;
			//InternetConnection
			case AnalyticLogMessage.InternetConnection_Show:
				break;

			//RATE 5 STARS
			case AnalyticLogMessage.Rate5Stars_Rate:
				break;
			case AnalyticLogMessage.Rate5Stars_Show:
				break;

			//No chips popup
			case AnalyticLogMessage.NoChips_Show:
				break;
			case AnalyticLogMessage.NoChips_Buy:
				break;

			//PLAY MODE
			//Game
			case AnalyticLogMessage.Game_Lobby:
				break;
			case AnalyticLogMessage.Game_Start:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;
			case AnalyticLogMessage.Game_Finished:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;
			case AnalyticLogMessage.Score_Lobby:
				break;
			case AnalyticLogMessage.Score_NewOpponent:
				break;
			case AnalyticLogMessage.Score_Rematch:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;

			//Gifts
			case AnalyticLogMessage.Gift_Awesome:
				break;
			case AnalyticLogMessage.Gift_Cancel:
				break;
			case AnalyticLogMessage.Gift_Show:
				break;
			case AnalyticLogMessage.Gift_Send:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;
			case AnalyticLogMessage.Gift_Submit:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;
			case AnalyticLogMessage.Gift_Collect:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;
			case AnalyticLogMessage.Gift_GiftBack:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;

			//Invite
			case AnalyticLogMessage.Invite_Cancel:
				break;
			case AnalyticLogMessage.Invite_Awesome:
				break;
			case AnalyticLogMessage.Invite_Show:
				break;
			case AnalyticLogMessage.Invite_Send:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;
			case AnalyticLogMessage.Invite_Submit:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;
			//Facebook Friends
			case AnalyticLogMessage.Friends_Connect:
				break;
			case AnalyticLogMessage.Friends_Show:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;

			case AnalyticLogMessage.MatchingYou_Show:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;
			case AnalyticLogMessage.MatchingYou_Cancel:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;

			//PLAYER SIDE TUTORIAL
			case AnalyticLogMessage.Tutorial_Show:
				break;
			case AnalyticLogMessage.Tutorial_Cancel:
				break;
			case AnalyticLogMessage.Tutorial_Play:
				break;

			//New Promo Code
			case AnalyticLogMessage.Promo_Show:
				// the difference here is we need the promo Code as a comment
				AddAnalyticDataToLog (data, analyticsLogData);
				break;

			//Session
			case AnalyticLogMessage.Session_Begins:
				break;
			case AnalyticLogMessage.Session_Ends:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;

			//Facebook Connect
			case AnalyticLogMessage.FBConnect_Show:
				break;
			case AnalyticLogMessage.FBConnect_Connect:
				break;

			//FB Dialogs
			case AnalyticLogMessage.FBDialog_AskInstall:
				AddAnalyticDataToLog (data, analyticsLogData);
				break;

			//Exit Game
			case AnalyticLogMessage.ExitGame_Show:
				break;
			case AnalyticLogMessage.ExitGame_Close:
				break;
			case AnalyticLogMessage.ExitGame_Lobby:
				break;

			//Close App
			case AnalyticLogMessage.CloseApp_Show:
				break;
			case AnalyticLogMessage.CloseApp_Exit:
				break;
			//Cancel
			case AnalyticLogMessage.CloseApp_Close:
				break;

			// An enum value without a case still returns the filled entry; only the error log
			// marks it.
			default:
				ULogger.Error()("Unhandled Analytic log made: " + logType.ToString());
				break;
			}
			return analyticsLogData;
		}
	}

}
