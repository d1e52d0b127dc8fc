/*
 * Defines the message and data classes exchanged with the game server, plus ApiAction, which
 * builds the key/value payload for one outgoing request. ApiAction starts from a per-action
 * template dictionary in the static dataObjects table, fills it from its params arguments and
 * shared APIData state, then publishes itself as apiData.apiAction; the filled dictionary is
 * handed out once through Data. SessionLogin numbers actions within each connection, and
 * ServiceClientMessage and PlayerSetObject keep the most recently received player in a static
 * field.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Input for the SetPlayer action; pictureSource decides whether pictureUrl is sent as a URL, as an
/// image id, or not at all.
/// </summary>
public struct SetPlayerData
{
    public string firstName;
    public string lastName;
    public string pictureUrl;
    public PictureSourceType pictureSource;
    public AnalyticData analyticsData;

    public SetPlayerData(string firstName, string lastName, string pictureURL, PictureSourceType picSourceType, AnalyticData analyticsData)
    {
        this.firstName = firstName;
        this.lastName = lastName;
        this.pictureUrl = pictureURL;
        this.pictureSource = picSourceType;
        this.analyticsData = analyticsData;
    }
}

public abstract class IsPrintable
{
    private int logDepthLimit = 10;

    public void PrintAllProperties()
    {
    }
}

public class APIMessage : IsPrintable
{
    public NetworkRequest typeOfMessage;
}

public class ApiAction
{
    /// <summary>
    /// Key names written into the payload dictionaries.
    /// </summary>
    public const string uid = "uid";
    public const string version = "version";
    public const string fbToken = "facebook_token";
    public const string platform = "platform";
    public const string urlParams = "url_params";
    public const string deviceTime = "device_time";
    public const string to = "to";
    public const string tableName = "table";
    public const string tableStake = "stake";
    public const string notificationToken = "token";
    public const string notificationHWID = "push_id";
    public const string firstName = "first_name";
    public const string lastName = "last_name";
    public const string pictureUrl = "picture_url";
    public const string cloudinaryPictureId = "cloudinary_picture_id";
    public const string leaderboardPage = "page";
    public const string gameStateNo = "state_no";
    public const string gameMove = "move";
    public const string gameStepNo = "step_no";
    public const string gameBet = "bet";
    public const string gameRatio = "ratio";
    public const string gameBonusID = "bonus_id";
    public const string bonusCode = "code";
    public const string purchaseReceipt = "receipt";
    public const string signature = "signature";
    public const string bonusKind = "kind";
    public const string bonusCount = "count";
    public const string force = "force";

    public Actions type;
    Dictionary<string, string> data;
    /// <summary>
    /// Read-once: the first read returns the payload and clears the field, so any later read
    /// returns null.
    /// </summary>
    public Dictionary<string, string> Data
    {
        get
        {
            var handedOverData = data;
            data = null;

            return handedOverData;
        }
    }
    static APIData apiData = null;
    
    /// <summary>
    /// Initial value of the numeric fields in the templates below.
    /// </summary>
    static string NULL_VALUE = "-1";
    public static string LastLeaderboardRequested { get; private set; }
    /// <summary>
    /// Both desktop editors report as android; a runtime platform missing from this table makes the
    /// Login lookup throw KeyNotFoundException.
    /// </summary>
    public static Dictionary<RuntimePlatform, string> platforms = new Dictionary<RuntimePlatform, string>()
    {
        { RuntimePlatform.Android, "android" },
        { RuntimePlatform.IPhonePlayer, "ios" },
        { RuntimePlatform.WebGLPlayer, "web" },
        { RuntimePlatform.OSXEditor, "android" },
        { RuntimePlatform.WindowsEditor, "android" }
    };

    /// <summary>
    /// Templates of the keys each action sends. The constructor writes into these dictionaries in
    /// place, not into copies, so a value set for one request stays in the template until the next
    /// request of the same type overwrites it; an action absent from this table sends no data.
    /// </summary>
    private static Dictionary<Actions, Dictionary<string, string>> dataObjects = new Dictionary<Actions, Dictionary<string, string>>()
    {
        {
            Actions.Login,
            new Dictionary<string, string>()
            {
                {uid, string.Empty},
                {version, string.Empty},
                {fbToken, string.Empty},
                {platform, string.Empty},
                {urlParams, string.Empty}
            }
        },
        {
            Actions.RegisterNotifications,
            new Dictionary<string, string>()
            {
                {notificationToken, string.Empty},
                {notificationHWID, string.Empty}
            }
        },
        {
            Actions.SetPlayer,
            new Dictionary<string, string>()
            {
                //No template defined due to the template's dynamic stucture
                //Possible elements are {firstName, lastName, picture_url, cloudinary_picture_id}
            }
        },
        {
            Actions.InviteRandom,
            new Dictionary<string, string>()
            {
                {tableName, string.Empty},
                {tableStake, string.Empty},
            }
        },
        {
            Actions.SyncWithOpponent,
            new Dictionary<string, string>()
            {
                { gameStateNo, NULL_VALUE}
            }
        },
        {
            Actions.SyncWithOpponentWithStep,
            new Dictionary<string, string>()
            {
                { gameStateNo, NULL_VALUE},
                { gameStepNo, NULL_VALUE}
            }
        },
        {
            Actions.Leaderboard,
            new Dictionary<string, string>()
            {
                { leaderboardPage, string.Empty }
            }
        },
        {
            Actions.GiftsSent,
            new Dictionary<string, string>()
            {
                {to, string.Empty}
            }
        },
        {
            Actions.MakeMove,
            new Dictionary<string, string>()
            {
                {gameMove, NULL_VALUE},
                {gameStepNo, NULL_VALUE}
            }
        },
        {
            Actions.MakeBet,
            new Dictionary<string, string>()
            {
                {gameBet, NULL_VALUE},
                {gameStepNo, NULL_VALUE}
            }
        },
        {
            Actions.PlayerTimeout,
            new Dictionary<string, string>()
            {
                {gameStepNo, NULL_VALUE}
            }
        },
        {
            Actions.Rematch,
            new Dictionary<string, string>()
            {
                {gameRatio, NULL_VALUE},
            }
        },
        {
            Actions.CollectBonus,
            new Dictionary<string, string>()
            {
                {gameBonusID, string.Empty},
            }
        },
        {
            Actions.ClaimPromotion,
            new Dictionary<string, string>()
            {
                {bonusCode, string.Empty},
            }
        },
        {
            Actions.ClaimReceipt,
            new Dictionary<string, string>()
            {
                {purchaseReceipt, string.Empty},
                {signature, string.Empty},
            }
        },
        {
            Actions.ActivateOffer,
            new Dictionary<string, string>()
            {
                {force, string.Empty},
            }
        },
        {
            Actions.Bonus,
            new Dictionary<string, string>()
            {
                {bonusKind, string.Empty},
            }
        },
    };

    public ApiAction(Actions actionType, params object[] values)
    {
        apiData = APIData.GetInstance();
        type = actionType;
        // An action with no template still becomes the current action, with data left null by
        // TryGetValue.
        if (!dataObjects.TryGetValue(type, out data))
        {
            ULogger.Warning().Invoke("No data for action " + actionType);
            apiData.apiAction = this;
            return;
        }

        switch (type)
        {
            case Actions.Login:
                // Login first resets state processing and the client session, then gathers
                // identity, version, platform, device time and URL parameters; device_time is not
                // in the template, so the indexer adds it.
                ULogger.Info().Invoke("Login now! loginCount = " + ++loginCount);
                StateProcessor.ResetStates();
                apiData.ClearClientSession();

                data[uid] = apiData.UserID;
                data[version] = APIData.clientVersion;
                data[fbToken] = SocialConnection.FacebookToken;
                data[platform] = platforms[Application.platform];
                // Local time with its UTC offset, in the form yyyy-MM-ddTHH:mm:ss followed by
                // +hh:mm.
                data[deviceTime] = System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
			    data[urlParams] = apiData.QueryParams;
                ULogger.Info().Invoke("SocialConnection.FacebookToken is set = " + !string.IsNullOrEmpty(data[fbToken]));
                ULogger.Info().Invoke("data[urlParams] = " + data[urlParams]);

                break;
            case Actions.RegisterNotifications:
            {
                data[notificationToken] = values[0].ToString();
                data[notificationHWID] = values[1].ToString();
                break;
            }
            case Actions.SetPlayer:
            {
                // values[0] must be a boxed SetPlayerData; Add throws on an existing key, which is
                // why the template is swapped for an empty one below before the next SetPlayer.
                SetPlayerData setPlayerData = (SetPlayerData) values[0];
                
                //in the case of temp players we cannot buy and do not have name / picture
                if (!string.IsNullOrEmpty(setPlayerData.firstName))
                    data.Add(firstName, setPlayerData.firstName);
                if (!string.IsNullOrEmpty(setPlayerData.lastName))
                    data.Add(lastName, setPlayerData.lastName);

                // A picture goes under one of two keys; any other source adds neither.
                if (setPlayerData.pictureSource != PictureSourceType.None)
                {
                    if (setPlayerData.pictureSource == PictureSourceType.General)
                    {
                        data.Add(pictureUrl, setPlayerData.pictureUrl);
                    }
                    else if (setPlayerData.pictureSource == PictureSourceType.Cloudinary)
                    {
                        data.Add(cloudinaryPictureId, setPlayerData.pictureUrl);
                    }
                }

                // Reset dictionary to be empty for the correct format every time
                dataObjects[type] = new Dictionary<string, string>();
                break;
            }
            case Actions.InviteRandom:
                // With no values the current table from APIData is reused; otherwise both
                // values[0] and values[1] are required.
                if (values == null || values.Length == 0)// Dev only atempt to reconnect
                {
                    data[tableName] = apiData.CurrentTableName;
                    data[tableStake] = apiData.CurrentTableStakes;
                }
                else
                {
                    data[tableName] = values[0].ToString(); //The name of the table your invite is based off
                    data[tableStake] = values[1].ToString(); //The stake of the table your invite is based off. Only matters if no tableName is provided
                }
                break;
            case Actions.SyncWithOpponent:
                // When a step number is known, the two-key template replaces data so the step is
                // sent too, while type stays SyncWithOpponent; the state number is read from the
                // MessageQueue instance, so one must exist.
                if (apiData.StepNo != null)
                {
                    data = dataObjects[Actions.SyncWithOpponentWithStep];
                    data[gameStateNo] = MessageQueue.CurrentState_No.ToString();
                    data[gameStepNo] = apiData.StepNo.Value.ToString();
                }
                else
                    data[gameStateNo] = MessageQueue.CurrentState_No.ToString();
                break;
            case Actions.Leaderboard:
                // values[0] must be a string here because of the cast; the page is also kept in
                // LastLeaderboardRequested.
                LastLeaderboardRequested = ((string)values[0]).Clone().ToString();
                data[leaderboardPage] = values[0].ToString();
                break;
            case Actions.GiftsSent:
                data[to] = values[0].ToString();
                break;
            case Actions.MakeMove:
                data[gameMove] = values[0].ToString();
                // An explicit step number must be a boxed int in values[1], otherwise the current
                // board's step_no is used; for example values (m, 7) send step_no "7".
                data[gameStepNo] = (values.Length >= 2 ? (int)values[1] : apiData.CurrentBoard.step_no).ToString();
                break;
            case Actions.MakeBet:
                data[gameBet] = values[0].ToString();
                data[gameStepNo] = (values.Length >= 2 ? (int)values[1] : apiData.CurrentBoard.step_no).ToString();
                break;
            case Actions.PlayerTimeout:
                // Unlike MakeMove, any type works for an explicit step, since only ToString is
                // called; null or empty values fall back to the board's step_no.
                data[gameStepNo] = ((values == null || values.Length < 1) ? apiData.CurrentBoard.step_no : values[0]).ToString();
                break;
            case Actions.Rematch:
                data[gameRatio] = values[0].ToString();
                break;
            case Actions.CollectBonus:
                data[gameBonusID] = values[0].ToString();
                break;
            case Actions.ClaimPromotion:
                data[bonusCode] = values[0].ToString();
                break;
            case Actions.ClaimReceipt:
                data[purchaseReceipt] = values[0].ToString();
                data[signature] = values[1].ToString();
                break;
            // ActivateOffer sends its template unchanged.
            case Actions.ActivateOffer:
                break;
            case Actions.Bonus:
                // Kind is the first value; with no values it is sent empty, not the previous
                // request's kind.
                data[bonusKind] = values.Length >= 1 ? values[0].ToString() : string.Empty;
                break;
        }

        // Every action that has a template reaches this line; actions without one set it before
        // returning above.
        apiData.apiAction = this;
    }
    /// <summary>
    /// Counts Login actions built during this run; it is read only in the log line.
    /// </summary>
    private static int loginCount = 0;
}

public class Offerwall
{
    public bool enabled;
}

public class Interstitials
{
    public bool enabled;
    public Frequency frequency;
    public Services services;
}

public class Services
{
    public int admob;
    public int supersonic;
    public int applovin;
    public int facebook;
    public int native;
    public int vungle;
    public int unity;
    public int ad_colony;
}

public class Video
{
    public bool enabled;
    public Frequency frequency;
    public Services services;
}

public class PushNotificationStatus : IsPrintable
{

}

public class AssetsVersions
{
    public string assetBundlesPath;
    public Dictionary<string, int> clientAssetsVersion;
    public string avatarsPath;
}

public class PubnubData
{
    public string sub_key;
}
public class TextData
{
    public FacebookText facebook;
}

public class FacebookAppRequestGift
{
    public string message;
    public string title;
}

public class FacebookAppRequestShare
{
    public FacebookAppRequestShareWeeklyContestResult weekly_contest_result;
}

public class FacebookAppRequestShareWeeklyContestResult
{
    public string caption;
    public string description;
    public string picture;
}

public class SessionLogin : APIMessage
{
    public string client_id;
    public string client_token;
    public int consecutive_connect_days;
    public Game game;
    public Ads ads;
    public Bonus bonuses;

    private int _playerID;
    /// <summary>
    /// Each assignment also sets the crash reporter's user identifier to the id.
    /// </summary>
    public int player_id
    {
        get
        {
            return _playerID;
        }
        set
        {
            Fabric.Crashlytics.Crashlytics.SetUserIdentifier(value.ToString());
            _playerID = value;
        }
    }
    /// <summary>
    /// Actions sent within the current connection; reset when connect_no first gets a value or
    /// increases.
    /// </summary>
    int action_no;

    public string pubnub_channel = string.Empty;
    public string pubnub_sub_key = string.Empty;
    public string facebook_advertiser_id = string.Empty;

    int? _connect_no;
    public int connect_no
    {
        get
        {
            // -1 means no connection number has been received yet.
            return _connect_no ?? -1;
        }
        set
        {
            // Example: at connect_no 3 with three actions counted, setting 4 resets the count so
            // NextActionCount returns 1; setting 3 or 4 again leaves the count running.
            if (_connect_no == null || _connect_no < value)
                action_no = 0;

            _connect_no = value;
        }
    }

    public int NextActionCount()
    { 
        // Pre-increment, so the first action after a reset is numbered 1.
        return ++action_no;
    }
}

public class GeneralResponse : APIMessage
{
    public Game game;
}

public class ConfigurationData : APIMessage
{
    public AnalyticsData analytics;
    public FacebookData facebook;
    public PubnubData pubnub;
    public GameData game;
    public TextData texts;
    public AssetsData assets;
}

public class RequestError : APIMessage
{
    public NetworkRequest requestType;
    public RequestErrorData error;
    public FacebookError facebook_error;
    public string retry_with;
    public string client_version;
    public string[] facebook_permissions;
}

public class RequestErrorData
{
    public string message;
    public FacebookError facebook_error;
}

public class Mission
{
    public string kind;
    public string param;
    public int? target;
    public int? bonus;
    public int? progress;
}

public class Game : IsPrintable
{
    public ServiceClientMessage[] data;
    public int? keepalive;

    public void PrintClientMessagesTypes()
    {
    }
}

public class ServiceClientMessage : IsPrintable
{
    public string type;
    public string kind;
    public string state;
    public Offer offer;
    private Player _player;
    /// <summary>
    /// When set, RunNextNode calls the queue's clear hook before loading the node for this message.
    /// </summary>
    public bool isClearingMessage;

    /// <summary>
    /// Shared across all messages: holds the last non-null player assigned to any message, or
    /// whatever PlayerSetObject last assigned.
    /// </summary>
    public static Player currentLocalPlayer;
    public int? sync_interval;
    public Player player
    {
        get
        {
            return _player;
        }
        set
        {
            _player = value;
            // A null player does not clear the shared copy.
            if (value != null)
                currentLocalPlayer = value;
        }
    }
}

public class PlayerSetObject : APIMessage
{
    /// <summary>
    /// Write-only; assigning it replaces the shared player, even with null.
    /// </summary>
    public Player player{set{ServiceClientMessage.currentLocalPlayer = value;}}
}
