/*
 * Holds static parameter values for debug server requests and turns them into request payloads.
 * Each setter first stores its arguments in the static fields and then calls Request on the
 * network manager with the matching NetworkRequest. GetDebugData picks the fields that belong to a
 * request type and returns them as a dictionary. The network manager is fetched on first use and
 * cached.
 */
using System.Collections;
using System.Collections.Generic;

public class DebugData 
{

	/// <summary>
	/// secondsToBonus starts at 2 until SetRefillTimer changes it. The other ints start at 0 and
	/// max_xp starts at null, so a request sent before its setter runs carries those defaults.
	/// </summary>
	public static int secondsToBonus = 2;
	public static int chips;
	public static int bots;
	public static int moves;
	public static int level_no;
	/// <summary>
	/// This is a string, unlike the other fields, so the debug_set_level payload has to use object
	/// values.
	/// </summary>
	public static string max_xp;
	public static int position;
	public static int amount;

	private static NetworkManager _networkManager;
	/// <summary>
	/// The result of NetworkManager.GetInstance is cached only once it is non-null, so a null
	/// result is fetched again on the next access.
	/// </summary>
	protected static NetworkManager networkManager {
		get {
			if (_networkManager == null) {
				_networkManager = NetworkManager.GetInstance ();
			}
			return _networkManager;
		}
	}
	/// <summary>
	/// Returns null for debug_expire_offer and for any request without a case here, so callers must
	/// accept a null payload. For example, after ChipsPayment(500, 3) the debug_chips_payment
	/// payload is chips=500 and amount=3.
	/// </summary>
	public static IDictionary GetDebugData(NetworkRequest request){

		IDictionary dict = null;

		switch (request) {

		case NetworkRequest.debug_set_chips:
			dict = new Dictionary<string, int>() { {"chips",chips}};
			break;

		case NetworkRequest.debug_set_robot:
			dict = new Dictionary<string, int>() { {"robot",bots}};
			break;

		case NetworkRequest.debug_set_refill_timer:
			dict = new Dictionary<string, int>() { {"seconds",secondsToBonus}};
			break;
		case NetworkRequest.debug_make_random_moves:
			dict = new Dictionary<string, int>() { {"moves",moves}};
			break;
		case NetworkRequest.debug_set_level:
			// The level payload uses Dictionary<string, object> so that the int level and the
			// string max_xp can share one dictionary.
			dict = new Dictionary<string, object>() { {"level_no",level_no}, {"max_xp",max_xp}};
			break;

		case NetworkRequest.debug_set_mission:
			dict = new Dictionary<string, int>() { {"position",position}};
			break;
		
		case NetworkRequest.debug_chips_payment:
			// chips is shared with SetChips, so this payload sends whichever chip value either
			// setter stored last.
			dict = new Dictionary<string, int>() { {"chips",chips}, {"amount",amount}};
			break;

		case NetworkRequest.debug_expire_offer:
			dict = null;
			break;

		default:
			break;

		}
		return dict;
	}

	public static void SetRefillTimer (int seconds)
	{
		secondsToBonus = seconds;
		networkManager.Request (NetworkRequest.debug_set_refill_timer);
	}

	public static void SetChips (int chips)
	{
		DebugData.chips = chips;
		networkManager.Request (NetworkRequest.debug_set_chips);
		networkManager.Request (NetworkRequest.GameLobby);
	}

	public static void SetLevel(int levelNo, string maxXP) {
		
		level_no = levelNo;
		max_xp = maxXP;

		// SetLevelOnly and SetMaxXP send this same request, so each of them resends the other
		// field's last stored value (0 or null if it was never set).
		networkManager.Request (NetworkRequest.debug_set_level);
	}
	public static void SetLevelOnly(int levelNo) {

		level_no = levelNo;
		networkManager.Request (NetworkRequest.debug_set_level);

	}
	public static void SetMaxXP(string maxXP) {

		max_xp = maxXP;
		networkManager.Request (NetworkRequest.debug_set_level);

	}
	public static void SetMission(int position) {
		
		DebugData.position = position;

		networkManager.Request (NetworkRequest.debug_set_mission);
	}
	public static void MakeRandomMoves (int moves)
	{
		DebugData.moves = moves;

		networkManager.Request (NetworkRequest.debug_make_random_moves);
	}
	/// <summary>
	/// The value is stored as given; DebugUtils.SwitchBotsOff passes 0.
	/// </summary>
	public static void SetRobot (int botsOn)
	{
		DebugData.bots = botsOn;

		networkManager.Request (NetworkRequest.debug_set_robot);
	}


	public static void ChipsPayment (int chips, int amount)
	{
		DebugData.chips = chips;
		DebugData.amount = amount;

		networkManager.Request (NetworkRequest.debug_chips_payment);
	}

}
