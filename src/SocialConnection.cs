/*
 * Keeps a single Unity component that owns the Facebook SDK session. Awake keeps the first
 * instance and initializes the SDK. Login and token refresh store session data in a lazily built
 * SocialConnectionData, report the outcome through a one-shot login callback and
 * onLoginResultFetched, and may then request the game server Login action. Friend lists come from
 * the Graph API (invitable friends) or the game server (playing friends); they are swapped in
 * under locks and served with case-insensitive search. Invites and gifts go out as app requests,
 * and their callbacks build result data and log analytics; for gifts, the callback also reports
 * the recipients to the server.
 */
using UnityEngine;
using Facebook.Unity;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections;
using I2.Loc;
using System;

public class SocialConnection : MonoBehaviour{
	#region Delegates

	public delegate void OnFacebookConnectInitialized();
	/// <summary>
	/// Fired from OnInitComplete. CheckIfReadyForLogin adds handlers here only while the SDK is not
	/// yet initialized.
	/// </summary>
	public OnFacebookConnectInitialized onFacebookConnectInitialized;

	/// <summary>
	/// The return value lets the caller veto the follow-up game server login: DoneLoginToFacebook
	/// skips the Login action when it gets false.
	/// </summary>
	public delegate bool OnFacebookConnectLoggedIn(bool hasLoggedIn);

	public delegate void OnNewFacebookFriendsListArrived(List<ISearchableListItem> newList);
	public static OnNewFacebookFriendsListArrived onNewFacebookFriendsListArrived;

	public delegate void OnNewPlayingFriendsListArrived(List<ISearchableListItem> newList);
	public static OnNewPlayingFriendsListArrived onPlayingFriendsListArrived;

	public delegate void OnFacebookFriendsInvited(SocialConnectionResultData resultData);
	public static OnFacebookFriendsInvited onFacebookFriendsInvited;

	public delegate void OnFacebookFriendsGifted(SocialConnectionResultData resultData);
	public static OnFacebookFriendsGifted onFacebookFriendsGifted;

	#endregion

	#region Private members

	private APIData apiData;
	private NetworkManager networkManager;

	/// <summary>
	/// Set by the first Awake; any later instance destroys itself in its own Awake.
	/// </summary>
	private static SocialConnection instance = null;

	private SocialConnectionData _socialConnectionData;
	/// <summary>
	/// Reads give null when there is no instance. A non-null assignment marks the data logged in
	/// through FillSocialConnectionData, while assigning null only clears it, so the next read can
	/// rebuild it from the current token.
	/// </summary>
	protected static SocialConnectionData socialConnectionData{

		get{
			if (instance == null) {
				return null;
			} else {
				//Only create Social data when Facebook is logged in!
				if (instance._socialConnectionData == null && AccessToken.CurrentAccessToken != null) {
					instance._socialConnectionData = new SocialConnectionData ();
					instance.FillSocialConnectionData ();
				}
			}

			return instance._socialConnectionData;
		}

		set{
			if (instance != null) {
				instance._socialConnectionData = value;
			}
			if (value == null) {
				return;
			}

			instance.FillSocialConnectionData ();
		}
	}

	/// <summary>
	/// Only the logged-in flag is set here. An object created by the getter keeps default values
	/// for its other fields, while the login handler assigns a fully deserialized object.
	/// </summary>
	private void FillSocialConnectionData() {
		_socialConnectionData.is_logged_in = true;
	}

	/// <summary>
	/// Registered by HandleNetworkOnceLoginResultFetched and called with the outcome of every login
	/// or refresh attempt; it is not cleared after use.
	/// </summary>
	private Action<bool> onLoginResultFetched;
	/// <summary>
	/// Set by RequestLogin before the login dialog opens and cleared on the next resume, so a pause
	/// caused by the dialog can be told apart from normal backgrounding.
	/// </summary>
	private bool suspendedForFacebook = false;
	/// <summary>
	/// True while a login or token refresh is waiting for its SDK callback;
	/// WasFacebookLoginRequested reports it.
	/// </summary>
	private bool logInWasCalled = false;
	/// <summary>
	/// Each list has its own lock. Handlers replace the whole list reference under the lock instead
	/// of changing a list in place.
	/// </summary>
	private static object friendsListLock = new object();
	private List<ISearchableListItem> facebookFriends;
	private static object playingFriendsListLock = new object();
	private List<ISearchableListItem> playingFriends;
	/// <summary>
	/// Facebook ids of the last SendGifts batch. A successful gift callback returns early when this
	/// is null or empty.
	/// </summary>
	private List<string> friendsRecentlyGifted;

	#endregion

	#region Init

	void Awake()
	{				
		// Only the first instance survives; a later one removes this component and skips
		// initialization.
		if (instance != null) {
			Destroy (this);
			return;
		}

		if (FacebookSettings.AppId != "YOUR_FACEBOOK_APP_ID") {			
			ULogger.Error().Invoke ("Using development app id is not allowed in production mode");
			Debug.Break ();
		}

		instance = this;
		Initialize ();
	}

	private static bool localFBisInit = false;
	/// <summary>
	/// Tri-state: null means a reset or logout is in progress. Null blocks OnInitComplete and
	/// CheckIfReadyForLogin from setting it to true, and only DoneLoginToFacebook sets it to true
	/// again. IsLoggedIn requires exactly true.
	/// </summary>
	private static bool? localFBisLoggedIn = false;

	/// <summary>
	/// Only resume (pauseStatus false) does work here: suspendedForFacebook is cleared, and if
	/// session data exists with an invalid token, the session is reset and a token refresh is
	/// started.
	/// </summary>
	void OnApplicationPause(bool pauseStatus){
		ULogger.Info().Invoke("OnApplicationPause. pauseStatus = " + pauseStatus + "; suspendedForFacebook = " + suspendedForFacebook);
		if (!pauseStatus) {
			if (!suspendedForFacebook) {
				localFBisInit = false;
			}
			suspendedForFacebook = false;
			if (localFBisInit) {
				FB.GetAppLink (DeepLinkCallback);
			}

			if (socialConnectionData != null &&
			   !socialConnectionData.IsTokenValid()) {
				ResetFacebookSession ();
			}
		}
	}

	/// <summary>
	/// Before the SDK is initialized, the handler is queued. Removing it before adding keeps
	/// repeated calls from registering it twice. After initialization, it runs at once.
	/// </summary>
	public void CheckIfReadyForLogin(OnFacebookConnectInitialized handleFacebookConnectInitialized){
		if (!FB.IsInitialized) {
			onFacebookConnectInitialized -= handleFacebookConnectInitialized;
			onFacebookConnectInitialized += handleFacebookConnectInitialized;
		} else {
			if (FB.IsLoggedIn && localFBisLoggedIn != null) {
				localFBisLoggedIn = true;
			}

			//Just call it!
			handleFacebookConnectInitialized();
		}
	}

	/// <summary>
	/// StopAllCoroutines cancels any pending logout wait. When the SDK was initialized earlier,
	/// OnInitComplete runs synchronously instead of as the FB.Init callback.
	/// </summary>
	void Initialize(){
		apiData = APIData.GetInstance();
		networkManager = NetworkManager.GetInstance();
		ULogger.Info().Invoke("Initialize socialConnection, localFBisInit=" + localFBisInit);
		StopAllCoroutines ();
		
		if (!FB.IsInitialized) {
			FB.Init (OnInitComplete, OnHideUnity);
		} else {
			OnInitComplete ();
		}
	}
	#endregion
	#region Public Methods

	/// <summary>
	/// Marks the session as resetting (null) and resets networking. It sets logInWasCalled so
	/// WasFacebookLoginRequested reports true until HandleRefreshTokenResult clears it.
	/// </summary>
	private void ResetFacebookSession() {
		ULogger.Error ().Invoke ("ResetFacebookSession!");
		localFBisLoggedIn = null;
		if (instance != null) {
			instance.StopAllCoroutines ();
		}
		NetworkManager networkManager = NetworkManager.GetInstance ();
		networkManager.ResetNetworking ();
		logInWasCalled = true;
		FB.Mobile.RefreshCurrentAccessToken (HandleRefreshTokenResult);
	}
	
	/// <summary>
	/// Returns false while a reset or logout is in progress (null) and also when the flag is false.
	/// Otherwise it needs a valid initialized, logged-in SDK session with unexpired session data.
	/// </summary>
	public static bool IsLoggedIn(){
		if (instance == null) {
			return false;
		} else {
			return (!instance.isFacebookConnectionNeeded && localFBisLoggedIn != null && localFBisLoggedIn == true);
		}
	}

	/// <summary>
	/// Remove-then-add keeps one registration per callback. DoneLoginToFacebook clears all pending
	/// callbacks after calling them.
	/// </summary>
	public static void LoginToFacebook(OnFacebookConnectLoggedIn onLoggedInToFacebookCallback = null){
		if (onLoggedInToFacebookCallback != null) {
			onLoggedInToFacebook -= onLoggedInToFacebookCallback;
			onLoggedInToFacebook += onLoggedInToFacebookCallback;
		}

		instance.RequestLogin ();
	}

	/// <summary>
	/// Reading this can create socialConnectionData through the static getter when an access token
	/// exists.
	/// </summary>
	public bool isFacebookConnectionNeeded{
		get{
			return (!FB.IsInitialized || !FB.IsLoggedIn || socialConnectionData == null || !socialConnectionData.IsTokenValid());
		}
	}

	/// <summary>
	/// Returns an empty string, not null, unless the SDK is initialized and logged in and the
	/// session data is marked logged in with a valid token. An invalid token only logs diagnostics.
	/// </summary>
	public static string FacebookUserID {
		get{
			string sendingValue = string.Empty;

			if (FB.IsInitialized && socialConnectionData != null && socialConnectionData.is_logged_in) {
				string sendValue = socialConnectionData.UserID;
				if (FB.IsLoggedIn) {
					if (socialConnectionData.IsTokenValid()) {
						sendingValue = sendValue;
					} else {
						ULogger.Error().Invoke ("socialConnectionData expiration at = " + socialConnectionData.expirationAt);
						ULogger.Info().Invoke ("DateTime.Now = " + DateTime.Now);
						ULogger.Warning().Invoke ("Facebook expiration = " + AccessToken.CurrentAccessToken.ExpirationTime);
						ULogger.Warning().Invoke ("Facebook userID = " + AccessToken.CurrentAccessToken.UserId);
					}
				}
			}

			return sendingValue;
		}
	}


	/// <summary>
	/// Uses the same gate as FacebookUserID. An invalid token also shows a localized refresh popup,
	/// once for each read.
	/// </summary>
	public static string FacebookToken {
		get{
			string sendingValue = string.Empty;

			if (FB.IsInitialized && socialConnectionData != null && socialConnectionData.is_logged_in) {
				string sendValue = socialConnectionData.accessToken;
				if (FB.IsLoggedIn) {
					if (socialConnectionData.IsTokenValid()) {
						sendingValue = sendValue;
					} else {
						ULogger.Info().Invoke ("socialConnectionData expires at = " + socialConnectionData.expirationAt);
						ULogger.Info().Invoke ("DateTime.Now = " + DateTime.Now);

						StateProcessor.ShowLocalPopup ("Popup_GeneralMessage", false, new GeneralMessage (ScriptLocalization.Get ("ErrorMessage_BrowserRefresh")));
					}
				}
			}

			return sendingValue;
		}
	}

	#endregion

	#region Facebook init

	/// <summary>
	/// Activates the app, fetches the deep link and fires onFacebookConnectInitialized; its
	/// handlers stay subscribed afterwards.
	/// </summary>
	private void OnInitComplete(){
		ULogger.Info().Invoke("OnInitComplete! localFBisInit = " + localFBisInit);

		FB.ActivateApp();
		FB.GetAppLink (DeepLinkCallback);

		if (FB.IsLoggedIn && localFBisLoggedIn != null) {
			localFBisLoggedIn = true;
		}
		
		if(onFacebookConnectInitialized != null) {
			onFacebookConnectInitialized();
		}
	}
	
	private void OnHideUnity(bool isGameShown){
		ULogger.Info().Invoke("Is game showing? " + isGameShown);
	}

	#endregion
	#region Facebook Login

	/// <summary>
	/// Copies the configured initial read permissions and sets suspendedForFacebook before the
	/// dialog opens, so the resume that follows is recognized. It then starts the SDK login with
	/// FacebookLoginHandler as the callback.
	/// </summary>
	private void RequestLogin(){
		ULogger.Info().Invoke ("RequestLogin");
		List<string> permissions = new List<string>();
		foreach (string permission in instance.apiData.configuration.facebook.initial_permissions) {
			permissions.Add (permission);
		}
		suspendedForFacebook = true;
		AnalyticsLogger.AddLog (AnalyticLogMessage.FBDialog_AskInstall, new AnalyticData (apiData.CampaignID));
		logInWasCalled = true;
		FB.LogInWithReadPermissions (permissions, instance.FacebookLoginHandler);
	}

	/// <summary>
	/// Checks null, then cancel, then error, returning early on each. A missing RawResult reports
	/// false but still reaches DoneLoginToFacebook, which sets localFBisLoggedIn to true.
	/// </summary>
	private void FacebookLoginHandler(ILoginResult result){
		ULogger.Net().Invoke ("FacebookLoginHandler");
		logInWasCalled = false;
		if (result == null) {
			ULogger.Error().Invoke ("FB login empty FBResult");
			InformOnLoginProcessComplete (false);
			FacebookFailed ();
			return;
		}

		if (result.Cancelled) {
			ULogger.Error().Invoke ("FB login was cancelled");
			InformOnLoginProcessComplete (false);
			FacebookCancelled ();
			return;
		}

		if (result.Error != null) {
			ULogger.Error().Invoke ("FB login error = " + result.Error);
			ULogger.Error().Invoke ("FB login rawResult = " + result.RawResult);
			InformOnLoginProcessComplete (false);
			FacebookFailed ();
			return;
		}

		if (result.RawResult != null) {
			ULogger.Net().Invoke ("FB login result received");
			SocialConnectionData loginData = JsonConvert.DeserializeObject<SocialConnectionData> (result.RawResult);
			// Assigning through the static setter stores the parsed session and sets its logged-in
			// flag before listeners are told about success.
			socialConnectionData = loginData;
			InformOnLoginProcessComplete (true);
		} else {
			InformOnLoginProcessComplete (false);
		}
		DoneLoginToFacebook ();
	}

	private void InformOnLoginProcessComplete(bool hasLoggedIn){
		ULogger.Info().Invoke ("InformOnLoginProcessComplete, hasLoggedIn? " + hasLoggedIn);
		if (onLoginResultFetched != null) {
			onLoginResultFetched (hasLoggedIn);
		}
	}

	/// <summary>
	/// Shows the error popup and tells the pending login callbacks about the failure. The callbacks
	/// stay registered, so a later successful login calls them again.
	/// </summary>
	private void FacebookFailed(){
		StateProcessor.ShowLocalPopup ("Popup_ShowError", false, null);
		if (onLoggedInToFacebook != null) {
			onLoggedInToFacebook (false);
		}
	}

	private void FacebookCancelled(){
		if (onLoggedInToFacebook != null) {
			onLoggedInToFacebook (false);
		}
	}

	/// <summary>
	/// Sets localFBisLoggedIn to true even when it was null. The pending callbacks may veto the
	/// server login by returning false, and they are cleared either way. The Login action is
	/// requested only while the SDK still reports logged in.
	/// </summary>
	private void DoneLoginToFacebook(){
		ULogger.Info().Invoke ("Facebook logged in! (" + FB.IsLoggedIn);
		localFBisLoggedIn = true;
		bool shouldLogin = true;
		if (onLoggedInToFacebook != null) {
			shouldLogin = onLoggedInToFacebook (true);
		}
		onLoggedInToFacebook = null;
		if (shouldLogin && FB.IsLoggedIn) {
			networkManager.RequestByAction (new ApiAction (Actions.Login), null);
		}
	}

	#endregion
	#region Facebook Logout


	/// <summary>
	/// Marks the logout as in progress so IsLoggedIn returns false. StopAllCoroutines has to run
	/// before StartCoroutine, otherwise it would cancel the new wait. FB.LogOut is called last.
	/// </summary>
	public static void LogoutOfFacebook(){
		localFBisLoggedIn = null;
		instance.StopAllCoroutines ();
		instance.StartCoroutine ("WaitForLogoutAndContinue");
		NetworkManager networkManager = NetworkManager.GetInstance ();
		networkManager.ResetNetworking ();
		FB.LogOut();
	}
	
	/// <summary>
	/// Polls every 0.1 seconds until the SDK reports logged out. It then clears the session data
	/// and requests the server Login action.
	/// </summary>
	IEnumerator WaitForLogoutAndContinue(){
		while (FB.IsLoggedIn) {
			ULogger.Info().Invoke("Waiting for logout to complete :(");
			yield return new WaitForSeconds(0.1f);
		}
		
		socialConnectionData = null;
		
		instance.networkManager.RequestByAction(new ApiAction(Actions.Login), null);
	}

	#endregion
	
	#region Refresh token

	/// <summary>
	/// Both branches only log. The outcome depends on FB.IsLoggedIn after the refresh. Session data
	/// is cleared first so the next read rebuilds it from the refreshed token.
	/// </summary>
	private void HandleRefreshTokenResult(IAccessTokenRefreshResult refreshTokenResult){
		logInWasCalled = false;
		if(refreshTokenResult != null){
			ULogger.Net().Invoke ("HandleRefreshTokenResult, RawResult received");
			ULogger.Error().Invoke("HandleRefreshTokenResult, Error = " + refreshTokenResult.Error);
		} else {
			ULogger.Net().Invoke ("HandleRefreshTokenResult = " + refreshTokenResult);
		}

		socialConnectionData = null;
		
		if (!FB.IsLoggedIn) {
			InformOnLoginProcessComplete (false);
			FacebookFailed ();
		} else {
			InformOnLoginProcessComplete (true);
			DoneLoginToFacebook();
		}
	}

	public static void RefreshFacebookToken(){
		if (instance != null) {
			instance.ResetFacebookSession ();
		}
	}


	#endregion
	

	#region handle api updates
	
	public static bool WasFacebookLoginRequested(){
		bool wasFbLoginRequested = (instance != null && instance.logInWasCalled);
		ULogger.Info().Invoke("WasFacebookLoginRequested? " + wasFbLoginRequested);
		return wasFbLoginRequested;
	}
	
	/// <summary>
	/// Replaces any earlier handler, since only one can be registered.
	/// </summary>
	public static void HandleNetworkOnceLoginResultFetched(Action<bool> onLoginResultFetched){
		instance.onLoginResultFetched = onLoginResultFetched;
	}
	
	#endregion
	
	#region post to wall
	
	public static void PostToWall(){
		instance.PostFeed();
	}
	
	void PostFeed(){
	}
	
	private void FacebookFeedDone(IShareResult result){
		
	}
	#endregion

	#region Purchases

	public static void LogPurchase(float amountPayedInUSD){
		// credits_paid is sent as -1 when no current player is loaded.
		int creditsPaid = instance.apiData.CurrentPlayer != null ? instance.apiData.CurrentPlayer.credits_paid : -1;
		Dictionary<string, object> purchaseParams = new Dictionary<string, object>(){{"credits_paid", creditsPaid}};
		FB.LogPurchase (amountPayedInUSD, "USD", purchaseParams);
	}

	#endregion

	#region GraphAPI

	/// <summary>
	/// Returns null when the token, its user id or its token string is missing. Otherwise it
	/// returns a Graph picture URL with the access token appended as a query parameter.
	/// </summary>
	public static string GetProfilePicture(){
		if (AccessToken.CurrentAccessToken == null ||
		   string.IsNullOrEmpty (AccessToken.CurrentAccessToken.UserId) ||
		   string.IsNullOrEmpty (AccessToken.CurrentAccessToken.TokenString)) {
			return null;
		}

		string url = "https://graph.facebook.com/" + AccessToken.CurrentAccessToken.UserId + "/picture";
		url += "?access_token=" + AccessToken.CurrentAccessToken.TokenString;

		return url;
	}
	#endregion
	
	#region Friends list
	
	public static List<ISearchableListItem> GetFriends(string searchTerm = null){
		List<ISearchableListItem> friendsList = null;
		if (instance == null) {
			return null;
		}

		// Without a search term the shared list itself is returned, not a copy; either way the
		// result is null before the first load.
		lock (friendsListLock) {
			if (string.IsNullOrEmpty (searchTerm)) {
				friendsList = instance.facebookFriends;
			} else if (instance.facebookFriends != null) {
				friendsList = instance.facebookFriends.FindAll (delegate(ISearchableListItem friend) {
					// Substring match in the current culture, ignoring case; for example, "ann"
					// matches "Joanna".
					return friend.TextKey.IndexOf (searchTerm, StringComparison.CurrentCultureIgnoreCase) >= 0;
				});
			}
		}

		return friendsList;
	}

	/// <summary>
	/// Unlike GetFriends, the result always passes through the gifting filter. When the stored list
	/// exists, a new filtered list is returned even without a search term; otherwise the result is
	/// null.
	/// </summary>
	public static List<ISearchableListItem> GetPlayingFriends(string searchTerm = null){
		List<ISearchableListItem> friendsList = null;
		if (instance == null) {
			return null;
		}
		
		lock (playingFriendsListLock) {
			if (string.IsNullOrEmpty (searchTerm)) {
				friendsList = instance.playingFriends;
			} else if (instance.playingFriends != null) {
				friendsList = instance.playingFriends.FindAll (delegate(ISearchableListItem friend) {
					return friend.TextKey.IndexOf (searchTerm, StringComparison.CurrentCultureIgnoreCase) >= 0;
				});
			}
			friendsList = ExtractFriendsValidForGifting (friendsList);
		}

		return friendsList;
	}

	//In PlayingFriends
	public static List<ISearchableListItem> ExtractFriendsValidForGifting(List<ISearchableListItem> fullList){
		List<ISearchableListItem> validFriendsList = null;

		if (fullList != null) {
			// Keeps friends with no gift block date, or one earlier than local DateTime.Now. Each
			// item is cast to FunShuiFriend.
			validFriendsList = fullList.FindAll(delegate(ISearchableListItem friend) {
				FunShuiFriend fsFriend = friend as FunShuiFriend;
				return (!fsFriend.no_gifts_until.HasValue || fsFriend.no_gifts_until.Value < DateTime.Now);
			});
		}

		return validFriendsList;
	}

	/// <summary>
	/// Does nothing unless IsLoggedIn. The default fetches invitable friends straight from the
	/// Graph API, asking for up to 2000 in one page; false sends the Friends network request
	/// instead.
	/// </summary>
	public static void RequestFriendList(bool nonePlayingFriends = true){
		if (!IsLoggedIn ()) {
			return;
		}
		if (nonePlayingFriends) {
			string friendLimit = "?limit=2000"; //Get as many as possible friends!

			var url = "me/invitable_friends" + friendLimit;
			FB.API(url, HttpMethod.GET, instance.FacebookFriendsListHandler);
		} else {
			instance.networkManager.Request (NetworkRequest.Friends);
		}
	}

	public static void ParseFunShuiFriendsList(ISearchableListItem[] friendsList){
		if (friendsList == null || instance == null) {
			return;
		}
		instance.PlayingFriendsListHandler (friendsList);
	}

	#endregion

	#region Invite Friends

	/// <summary>
	/// Collects each friend's Facebook id, with items cast to FacebookFriend. It sends one app
	/// request carrying a serialized InviteFriends payload, and the result arrives in
	/// FacebookInviteAppRequestResult.
	/// </summary>
	public static void InviteFriends(List<ISearchableListItem> friends){
		if (friends == null || friends.Count < 1) {
			return;
		}
		List<string> idsToSend = new List<string>();
		foreach(ISearchableListItem friend in friends){
			FacebookFriend fbFriend = friend as FacebookFriend;
			idsToSend.Add(fbFriend.id);
		}

		string serializedData = JsonConvert.SerializeObject (new InviteFriends (), Formatting.None);
		string message = ScriptLocalization.Get ("InviteRequest_Message");
		string title = ScriptLocalization.Get("InviteRequest_Title");
		FB.AppRequest(message: message,
		              to: idsToSend,
		              filters: null,
		              data: serializedData,
		              excludeIds: null,
		              maxRecipients: null,
		              title: title,
		              callback: instance.FacebookInviteAppRequestResult);
	}

	#endregion

	#region Send Gift
	
	public static void SendGifts(List<ISearchableListItem> friends){
		if (friends == null || friends.Count < 1) {
			return;
		}
		// The recipients are stored before the request so FacebookGiftAppRequestResult can check
		// them. The ids come from each FunShuiFriend's player facebook_uid.
		instance.friendsRecentlyGifted = null;
		List<string> idsToSend = new List<string>();
		foreach(ISearchableListItem friend in friends){
			FunShuiFriend fsFriend = friend as FunShuiFriend;
			idsToSend.Add(fsFriend.player.facebook_uid);
		}

		instance.friendsRecentlyGifted = idsToSend;

		string serializedData = JsonConvert.SerializeObject (new SimpleGift(), Formatting.None);
		string message = ScriptLocalization.Get ("GiftsSendRequest_Message");
		string title = ScriptLocalization.Get ("GiftsSendRequest_Title");
		AnalyticsLogger.AddLog (AnalyticLogMessage.Gift_Send, new AnalyticData (idsToSend.Count));
		FB.AppRequest(message: message,
		              to: idsToSend,
		              filters: null,
		              excludeIds: null,
		              maxRecipients: null,
		              data: serializedData,
		              title: title,
		              callback: instance.FacebookGiftAppRequestResult);
	}
	
	#endregion

	#region Facebook Friends List
	
	/// <summary>
	/// Holds the pending login callbacks across attempts until DoneLoginToFacebook clears them.
	/// </summary>
	private static OnFacebookConnectLoggedIn onLoggedInToFacebook = null;
	
	/// <summary>
	/// An error is only logged. On success, the parsed friends are copied into a new list, swapped
	/// in under the lock, and that same list instance is passed to listeners. paging is not
	/// followed, so only the first page is kept.
	/// </summary>
	private void FacebookFriendsListHandler(IGraphResult fbGraphResult){
		if (!string.IsNullOrEmpty (fbGraphResult.Error)) {
			ULogger.Error().Invoke ("FacebookFriendsListHandler, fbGraphResult.Error = " +fbGraphResult.Error);
			
		} else {
			if (string.IsNullOrEmpty (fbGraphResult.RawResult)) {
				ULogger.Warning().Invoke ("FacebookFriendsListHandler, fbGraphResult.RawResult is empty!");
				return;
			}

			FriendsList fbFriendsList = JsonConvert.DeserializeObject<FriendsList> (fbGraphResult.RawResult);

			if (fbFriendsList != null) {
				fbFriendsList.PrintAllProperties ();
				if (fbFriendsList.data != null) {
					ULogger.Info().Invoke ("facebook friends counted now = " + fbFriendsList.data.Length);
					List<ISearchableListItem> newFriends = new List<ISearchableListItem>();
					foreach (ISearchableListItem friend in fbFriendsList.data) {
						newFriends.Add (friend);
					}
					lock (friendsListLock) {
						facebookFriends = newFriends;
					}
					if (onNewFacebookFriendsListArrived != null) {
						onNewFacebookFriendsListArrived(newFriends);
					}
				}
			}
		}
	}

	/// <summary>
	/// Copies the array into a new list, swaps it in under the lock and notifies listeners with
	/// that list.
	/// </summary>
	private void PlayingFriendsListHandler(ISearchableListItem[] friendsList){
		if (friendsList == null) {
			return;
		}

		ULogger.Info ().Invoke ("FunShui friends counted now = " + friendsList.Length);

		List<ISearchableListItem> newFriends = new List<ISearchableListItem>();
		foreach (ISearchableListItem friend in friendsList) {
			newFriends.Add (friend);
		}
		lock (playingFriendsListLock) {
			playingFriends = newFriends;
		}
		if (onPlayingFriendsListArrived != null) {
			onPlayingFriendsListArrived(newFriends);
		}
	}
	#endregion
	
	#region Invite Friends To WWF

	/// <summary>
	/// resultData starts as Error, so null and error results report Error, and only a non-null
	/// RawResult counts as Success. To is counted only when it is a List&lt;string&gt;; otherwise
	/// the analytics count stays 0.
	/// </summary>
	private void FacebookInviteAppRequestResult(IAppRequestResult appRequestResult){
		SocialConnectionResultData resultData = new SocialConnectionResultData(SocialConnectionResult.Error);

		ULogger.Net().Invoke ("FacebookInviteAppRequestResult");

		if (appRequestResult == null) {
			ULogger.Error().Invoke ("FB invite result empty");
		} else if (appRequestResult.Cancelled) {
			resultData.result = SocialConnectionResult.Cancel;
			ULogger.Error().Invoke ("FB invite cancelled");
		} else if(appRequestResult.Error != null) {
			ULogger.Error().Invoke ("FB invite error = " + appRequestResult.Error);

		} else if(appRequestResult.RawResult != null) {
			ULogger.Net().Invoke ("Invited friends through Facebook");
			int idCount = 0;
			if (appRequestResult.To != null) {
				List<string> sentIDs = appRequestResult.To as List<string>;
				if (sentIDs != null) {
					idCount = sentIDs.Count;
					resultData.sentToListOfIDS = sentIDs;
				}
				ULogger.Info ().Invoke ("sent to: " + Facebook.Unity.Utilities.ToCommaSeparateList (appRequestResult.To));
			}
			AnalyticsLogger.AddLog (AnalyticLogMessage.Invite_Submit, new AnalyticData (idCount));
			resultData.result = SocialConnectionResult.Success;
		}

		if (onFacebookFriendsInvited != null) {
			onFacebookFriendsInvited(resultData);
		}
	}

	/// <summary>
	/// Maps outcomes the same way as the invite callback and adds a Gift_Cancel log. On success it
	/// sends the comma-separated recipient ids to the server as GiftsSent. If friendsRecentlyGifted
	/// is empty, it returns before notifying listeners.
	/// </summary>
	private void FacebookGiftAppRequestResult(IAppRequestResult appRequestResult){
		SocialConnectionResultData resultData = new SocialConnectionResultData(SocialConnectionResult.Error);
		
		ULogger.Net().Invoke ("FacebookGiftAppRequestResult");

		if (appRequestResult == null) {
			ULogger.Error().Invoke ("FB gift result empty");
		} else if (appRequestResult.Cancelled) {
			resultData.result = SocialConnectionResult.Cancel;
			AnalyticsLogger.AddLog (AnalyticLogMessage.Gift_Cancel);
			ULogger.Error().Invoke ("FB gift cancelled");
		} else if(appRequestResult.Error != null) {
			ULogger.Error().Invoke ("FB gift error = " + appRequestResult.Error);
			
		} else if(appRequestResult.RawResult != null) {
			if (friendsRecentlyGifted == null || friendsRecentlyGifted.Count < 1) {
				return;
			}
			ULogger.Net().Invoke ("Sent Facebook gifts to friends");
			string giftedFriendsSeperatedByComma = string.Empty;
			int idCount = 0;
			if (appRequestResult.To != null) {
				List<string> sentIDs = appRequestResult.To as List<string>;
				if (sentIDs != null) {
					idCount = sentIDs.Count;
					resultData.sentToListOfIDS = sentIDs;
				}
				giftedFriendsSeperatedByComma = Facebook.Unity.Utilities.ToCommaSeparateList (appRequestResult.To);
			}
			ULogger.Info ().Invoke ("giftedFriendsSeperatedByComma = " + giftedFriendsSeperatedByComma);
			AnalyticsLogger.AddLog (AnalyticLogMessage.Gift_Submit, new AnalyticData (idCount));
			networkManager.RequestByAction (new ApiAction (Actions.GiftsSent, new object[] { giftedFriendsSeperatedByComma }));
			resultData.result = SocialConnectionResult.Success;
		}
		
		if (onFacebookFriendsGifted != null) {
			onFacebookFriendsGifted(resultData);
		}
	}

	private FacebookAppRequestGift GetFacebookGiftMessages(){
		// Walks the configuration chain and returns null at the first missing level.
		if (instance == null ||
		   apiData.configuration == null || 
		   apiData.configuration.texts == null ||
		   apiData.configuration.texts.facebook == null ||
		   apiData.configuration.texts.facebook.app_requests == null) {
			return null;
		}
		return apiData.configuration.texts.facebook.app_requests.gift;
	}

	#endregion
	
	/// <summary>
	/// Logs each part of the app link result. A non-empty Url is forwarded to the deep-link
	/// processor even when Cancelled or Error is set.
	/// </summary>
	public void DeepLinkCallback(IAppLinkResult result){

		ULogger.Info().Invoke (result != null ? result.RawResult : null);
		
		if(result == null)
		{
			ULogger.Error().Invoke("IAppLinkResult was null - can not get depplink data from facebook");
			return;
		}
		
		ULogger.Warning().Invoke ("DeepLinkCallback rawResult = " + result.RawResult);

		if(result.Cancelled)
		{
			ULogger.Warning().Invoke("Deeplink result cancelled...");
		}
		
		if(!string.IsNullOrEmpty(result.Error))
		{
			ULogger.Info().Invoke("Deeplink Error: " + result.Error);
		}
		
		if(!string.IsNullOrEmpty(result.Url))
		{
			ULogger.Info().Invoke("Deeplink: " + result.Url);

			AppsFlyerTrackerCallbacks.ProcessDeeplinkURL(result.Url);
		}
	}
}
