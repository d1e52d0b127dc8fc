/*
 * Turns JSON response strings into typed objects chosen by request type and stores them in the
 * shared APIData singleton. It then notifies both the APIData observers and the caller's callback.
 * A single JsonSerializerSettings instance, with type-name handling off and a
 * ServiceClientMessageConverter added at construction, serves every deserialization. The
 * NetworkManager reference lets responses set login state and chain follow-up requests, and a
 * login response also starts PubnubManager. Pubnub pushes arrive as FromPubnub and are parsed as
 * game data, like the game requests.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

public class ResponseProcessor
{
    private NetworkManager network;
    private APIData apiData = APIData.GetInstance();
    /// <summary>
    /// With TypeNameHandling.None, type metadata inside the JSON is not used to pick which types
    /// get created.
    /// </summary>
    private JsonSerializerSettings settings = new JsonSerializerSettings
    {
        TypeNameHandling = TypeNameHandling.None
    };

    #region Initialization

    public ResponseProcessor(NetworkManager networkManager)
    {
        this.network = networkManager;
        settings.Converters.Add(new ServiceClientMessageConverter());
    }

    #endregion

    #region Response Data Processor

    public void ProcessResponseMessage(NetworkRequest requestType, string jsonString, OnResponseReceived onResponseReceived)
    {
        ULogger.Net().Invoke("ProcessResponseMessage: " + requestType);

        // Null or empty text returns before the switch, so neither the APIData observers nor
        // onResponseReceived hear about it.
        if (String.IsNullOrEmpty(jsonString))
        {
            return;
        }

        object responseObject = null;
        switch (requestType)
        {
            case NetworkRequest.Login:
                {
                    SessionLogin sessionLogin = JsonConvert.DeserializeObject<SessionLogin>(jsonString, this.settings);
                    // Login state and session data are stored before StartPubnub is called. That
                    // call subscribes, or resubscribes if the client is already subscribed.
                    network.IsLoggedIn = true;
                    apiData.ParseSessionLogin(sessionLogin);
                    responseObject = sessionLogin;
                    PubnubManager.StartPubnub();
                }
                break;
            case NetworkRequest.Config:
                {
                    ConfigurationData configuration = JsonConvert.DeserializeObject<ConfigurationData>(jsonString, this.settings);
                    configuration.PrintAllProperties();
                    apiData.configuration = configuration;
                    responseObject = configuration;
                }
                break;
            case NetworkRequest.Store:
                {
                    StoreProducts storeProducts = JsonConvert.DeserializeObject<StoreProducts>(jsonString, this.settings);
                    storeProducts.PrintAllProperties();
                    apiData.CurrentStoreProducts = storeProducts;
                    responseObject = storeProducts;
                }
                break;
            case NetworkRequest.Leaderboard:
                {
                    Leaderboard leaderboard = JsonConvert.DeserializeObject<Leaderboard>(jsonString, this.settings);
                    leaderboard.PrintAllProperties();
                    apiData.CurrentLeaderboard = leaderboard;
                    responseObject = leaderboard;
                }
                break;
            case NetworkRequest.Gifts:
                {
                    Gifts gifts = JsonConvert.DeserializeObject<Gifts>(jsonString, this.settings);
                    gifts.PrintAllProperties();
                    apiData.CurrentGifts = gifts;
                    responseObject = gifts;
                }
                break;
            // Nothing is parsed, so responseObject stays null and the callback receives null for
            // this type.
            case NetworkRequest.GiftsFetch:
                //for the moment do nothing ... inform the observers in the end of the function.
                break;
            case NetworkRequest.GiftsSent:
                // Sending gifts triggers a friends list refresh; this response itself yields a
                // null responseObject.
                network.Request(NetworkRequest.Friends, null);
                break;
            case NetworkRequest.Friends:
                {
                    FunShuiFriends funshuiFriends = JsonConvert.DeserializeObject<FunShuiFriends>(jsonString, this.settings);
                    funshuiFriends.PrintAllProperties();
                    SocialConnection.ParseFunShuiFriendsList(funshuiFriends.friends);
                    responseObject = funshuiFriends;
                }
                break;
            case NetworkRequest.PushNotifications:
                {
                    PushNotificationStatus status = JsonConvert.DeserializeObject<PushNotificationStatus>(jsonString, this.settings);
                    // Only this branch checks for null, which the deserializer returns for a JSON
                    // null literal; the null is still stored in PushStatus.
                    if (status != null)
                        status.PrintAllProperties();
                    
                    apiData.PushStatus = status;
                    responseObject = status;
                }
                break;
            case NetworkRequest.GameClaimReceipt:
                {
                    GeneralResponse gameBetPlaced = JsonConvert.DeserializeObject<GeneralResponse>(jsonString, this.settings);
                    gameBetPlaced.PrintAllProperties();
                    // The claim response carries a game, which is parsed the same way as the game
                    // requests below.
                    apiData.ParseGameData(gameBetPlaced.game);
                    responseObject = gameBetPlaced;
                }
                break;
            case NetworkRequest.SetPlayer:
                {
                    PlayerSetObject player = JsonConvert.DeserializeObject<PlayerSetObject>(jsonString, this.settings);
                    player.PrintAllProperties();
                    responseObject = player;
                }
                break;
            // Every game action and every Pubnub push share one Game payload shape and update the
            // stored game state.
            case NetworkRequest.GameInviteRandom:
            case NetworkRequest.GameSyncWithOpponent:
            case NetworkRequest.GameForfeit:
            case NetworkRequest.GameForfeitAndLobby:
            case NetworkRequest.GameLobby:
            case NetworkRequest.GameMakeMove:
            case NetworkRequest.GameMakeBet:
            case NetworkRequest.GamePlayerTimeout:
            case NetworkRequest.GameRematch:
            case NetworkRequest.GameRefill:
            case NetworkRequest.GameCollectBonus:
            case NetworkRequest.GameBonus:
            case NetworkRequest.GameClaimPromotion:
            case NetworkRequest.GameRecoupleRandom:
            case NetworkRequest.ActivateOffer:
            case NetworkRequest.GameState:
            case NetworkRequest.FromPubnub:
                {
                    Game game = JsonConvert.DeserializeObject<Game>(jsonString, this.settings);
                    game.PrintAllProperties();
                    apiData.ParseGameData(game);
                    responseObject = game;
                }
                break;
            default:
                // Unknown types still reach the notifications below, with a null responseObject.
                ULogger.Warning().Invoke("RequestType '" + requestType + "' is an unhandled response");
                break;
        }
        // Observers are informed after state has been stored, for every non-empty response
        // including unhandled ones. The callback gets null as its third argument.
        apiData.InformOnResponseReceived(requestType);
        if (onResponseReceived != null)
        {
            onResponseReceived(requestType, responseObject, null);
        }
    }

    #endregion
}
