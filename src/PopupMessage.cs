/*
 * Server messages that open popups, one class per popup kind. ServiceClientMessageConverter
 * creates the class whose name equals the message's "type" string, then fills its fields from the
 * same JSON, so these classes must keep their unqualified global names to be found.
 */
using System;

/// <summary>
/// A server message that opens a popup; popup names which one.
/// </summary>
[Serializable]
public class PopupMessage : ServiceClientMessage
{
    public string popup;
}

[Serializable]
public class Popup_Level : PopupMessage
{
    /// <summary>
    /// Nullable, so a field the server leaves out reads as null rather than zero.
    /// </summary>
    public int? chips;
    public int? level_no;
    public int? bonus_id;
    public int? max_table_stake;
    public int? refill_amount;
    public TableNG[] unlocked_tables;
}

[Serializable]
public class Popup_Refill : PopupMessage
{
    public int? chips;
}

[Serializable]
public class Popup_EveryXWins : PopupMessage
{
    public int? chips;
}

[Serializable]
public class Popup_Offer : PopupMessage
{
    public int? chips;
}

[Serializable]
public class Popup_Promotion : PopupMessage
{
    /// <summary>
    /// One of "claimed", "already_claimed", "expired" or "not_found".
    /// </summary>
    public string message_kind;
    public int? chips;
}

[Serializable]
public class Popup_PersonalMessage : PopupMessage
{
    /// <summary>
    /// The popup's content sits in this nested object rather than on the message itself.
    /// </summary>
    public PersonalMessage personal_message;
}

[Serializable]
public class PersonalMessage
{
    public string name;
    public string image;
    public string button_url;
    public int? chips;
}

[Serializable]
public class Popup_ConnectWithFacebook : PopupMessage
{
    public int? chips;
}

/// <summary>
/// No fields: the class alone tells which popup to open.
/// </summary>
[Serializable]
public class Popup_OpponentOffline : PopupMessage
{
}

[Serializable]
public class Popup_OpponentNotEnoughChips : PopupMessage
{
}

[Serializable]
public class Popup_NoChips : PopupMessage
{
}

[Serializable]
public class Popup_NotEnoughChips : PopupMessage
{
}

[Serializable]
public class Popup_AskFriends : PopupMessage
{
}

[Serializable]
public class Popup_InviteReminder : PopupMessage
{
}
