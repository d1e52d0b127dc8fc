/*
 * Lists the popup kinds as a serializable enum whose implicit values follow declaration order, so
 * inserting a member shifts every later value.
 */
using UnityEngine.UI;

/// <summary>
/// Types of popups
/// </summary>
[System.Serializable]
public enum PopupType
{
	not_enough_chips,
	no_chips,
	opponent_offline,
	table_mismatch,
	opponent_not_enough_chips,
	novice_refill,
	daily_refill,
	level_bonus,
	mission_bonus,
	consecutive_wins_bonus,
	every_x_wins_bonus,
	inviter_bonus,
	review,
	review_bonus,
	sms_bonus,
	facebook_bonus,
	weekly_contest_result,
	earn_chips,
	promotion,
	offer,
	offer_disabled,
	personal_message
}
