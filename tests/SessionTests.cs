using System.Linq;
using Facebook.Unity;
using GameServerStandIn;
using UnityEngine;
using Xunit;
using static GameSession;

/// <summary>
/// Same collection as the lobby tests: they share the game and the server and never run side by
/// side.
/// </summary>
[Collection("game")]
public class SessionTests
{

	/// <summary>The running instance of a node (its prefab is named after the node).</summary>
	static APINodeObject Running(string node)
	{
		// Unity adds "(Clone)" to the names of instantiated objects.
		return Object.FindObjectsOfType<APINodeObject>().FirstOrDefault(o => o.gameObject.name == node + "(Clone)");
	}

	static bool Shown(string node) { return Running(node) != null; }

	static T Node<T>(string node) where T : Component { return Running(node).GetComponent<T>(); }

	/// <summary>Starts the game to the lobby and waits until its live channel subscription has
	/// taken the channel's position, so later messages reach it.</summary>
	static void LaunchToLobbyAndSubscribe()
	{
		int mark = Server.Requests.Count;
		LaunchToLobby();
		// since=0 marks the first subscription on the channel.
		Assert.True(Run(() => Since(mark, "subscribe").Any(r => r.Query.Contains("since=0"))));
		Run(() => false, 0.5f);
	}

	static string Field(RecordedRequest r, string name)
	{
		// A missing field gives null, so IsNullOrEmpty also covers an absent field.
		return r.Fields.TryGetValue(name, out var v) ? v : null;
	}

	[Fact]
	public void A2_WelcomeShowsOnFirstLaunchOnly()
	{
		Launch();
		Assert.True(Run(() => Loading().welcomeScreen.gameObject.activeSelf), "the welcome screen is shown");
		Loading().DoneWithWelcome();
		Assert.True(Run(() => Loading().facebookConnectScreen.gameObject.activeSelf), "the sign-in screen is shown");
		// A later launch (firstLaunch: false) skips the welcome screen.
		Launch(firstLaunch: false);
		Assert.True(Run(() => Loading().facebookConnectScreen.gameObject.activeSelf), "the sign-in screen is shown");
		Assert.False(Loading().welcomeScreen.gameObject.activeSelf);
	}

	[Fact]
	public void A3_GuestLogsInWithUidOnly()
	{
		int mark = Server.Requests.Count;
		LaunchToLobby();
		var login = Since(mark, "session/login").Single();
		Assert.False(string.IsNullOrEmpty(Field(login, "uid")));
		Assert.True(string.IsNullOrEmpty(Field(login, "facebook_token")));
	}

	[Fact]
	public void A4_FacebookLoginCarriesTokenAndLogoutGoesBackToGuest()
	{
		LaunchToLobby();
		int mark = Server.Requests.Count;
		try
		{
			SocialConnection.LoginToFacebook();
			Assert.True(Run(() => Since(mark, "session/login").Length == 1 && APIData.GetInstance().CurrentPlayer != null));
			Assert.Equal(AccessToken.CurrentAccessToken.TokenString, Field(Since(mark, "session/login")[0], "facebook_token"));

			mark = Server.Requests.Count;
			SocialConnection.LogoutOfFacebook();
			// Logging out logs in again as a guest, without a token.
			Assert.True(Run(() => Since(mark, "session/login").Length == 1 && NetworkManager.GetInstance().IsLoggedIn));
			Assert.True(string.IsNullOrEmpty(Field(Since(mark, "session/login")[0], "facebook_token")));
		}
		finally { FB.LogOut(); }
	}

	[Fact]
	public void A4_ExpiredTokenIsRefreshedAndLoginRepeated()
	{
		LaunchToLobby();
		try
		{
			// The guest's ID is kept to show that the login switched to another player.
			int mark = Server.Requests.Count, guest = APIData.GetInstance().PlayerID.Value;
			SocialConnection.LoginToFacebook();
			Assert.True(Run(() => Since(mark, "session/login").Length == 1 && APIData.GetInstance().PlayerID != guest));
			string expired = AccessToken.CurrentAccessToken.TokenString;
			Server.ExpireFacebookToken(expired);
			int player = APIData.GetInstance().PlayerID.Value;
			// The chip count 4321 marks this player's data once the login is repeated.
			Server.SetChips(4321);

			mark = Server.Requests.Count;
			Launch(firstLaunch: false);
			Assert.True(Run(() => Since(mark, "session/login").Length == 2 && NetworkManager.GetInstance().IsLoggedIn));
			var logins = Since(mark, "session/login");
			// The first login carries the expired token. The second carries a fresh, different
			// one.
			Assert.Equal(expired, Field(logins[0], "facebook_token"));
			Assert.Equal(AccessToken.CurrentAccessToken.TokenString, Field(logins[1], "facebook_token"));
			Assert.NotEqual(expired, Field(logins[1], "facebook_token"));
			Assert.True(Run(() => APIData.GetInstance().CurrentPlayer != null), "the player is back");
			Assert.Equal(player, APIData.GetInstance().PlayerID);
			Assert.Equal(4321, APIData.GetInstance().CurrentPlayer.chips);
		}
		finally { FB.LogOut(); }
	}

	[Fact]
	public void A5_KeepaliveFiresOnTheServersInterval()
	{
		LaunchToLobby();
		int mark = Server.Requests.Count;
		// The test passes as soon as either wait sees a keepalive.
		Assert.True(EngineLoop.RunUntil(() => Since(mark, "session/keepalive").Length > 0, 60f, 0.1f) || Run(() => Since(mark, "session/keepalive").Length > 0, 3f));
	}

	[Fact]
	public void A6_ShortPauseRefreshesStateAndQuitLogsOut()
	{
		LaunchToLobby();
		int mark = Server.Requests.Count;
		EngineLoop.Pause(true);
		EngineLoop.Pause(false);
		Assert.True(Run(() => Since(mark, "game/state").Length == 1));
		// A short pause refreshes only the game state, without a new login.
		Assert.Empty(Since(mark, "session/login"));
		EngineLoop.Quit();
		// No frame runs after quitting: the logout goes out from the quit itself.
		Assert.True(System.Threading.SpinWait.SpinUntil(() => Since(mark, "session/logout").Length == 1, 5000), "the logout is sent on quit");
	}

	// The 60 s rule reads the real clock, so this test spends a minute in the background.
	[Fact]
	public void A6_MinuteAwayResetsTheGameToStartUp()
	{
		LaunchToLobby();
		var badWords = GameObject.Find("BWF");
		EngineLoop.Pause(true);
		// 60.5 s puts the resume just past the 60 s rule.
		System.Threading.Thread.Sleep(60500);
		int mark = Server.Requests.Count;
		EngineLoop.Pause(false);
		Assert.True(Run(() => Since(mark, "configuration").Length == 1 && Loading() != null && Loading().facebookConnectScreen.gameObject.activeSelf), "back at start-up, at the sign-in screen");
		Assert.False(NetworkManager.GetInstance().IsLoggedIn);
		// The reset keeps the same bad-word filter object.
		Assert.True(badWords != null && GameObject.Find("BWF") == badWords, "the bad-word filter outlives the reset");
		Loading().ContinueToLobby();
		Assert.True(Run(() => Find<GameStateLobby>() != null && Since(mark, "session/login").Length == 1), "logged in again");
	}

	[Theory]
	[InlineData(409, 2, "Popup_InternetConnection_Retry")]
	[InlineData(449, 2, "Popup_InternetConnection_Retry")]
	[InlineData(400, 2, "Popup_InternetConnection_Refresh")]
	[InlineData(503, 1, "Popup_Maintenance")]
	[InlineData(401, 1, "Popup_Inactivity")]
	public void A7_ServerErrorsShowTheirPopup(int status, int tries, string popup)
	{
		LaunchToLobby();
		// Statuses with two tries show their popup only after the retry also fails. 503 and 401
		// show it after the first.
		Server.InjectError("game/state", status, times: tries);
		int mark = Server.Requests.Count;
		EngineLoop.Pause(true);
		EngineLoop.Pause(false);
		Assert.True(Run(() => Shown(popup)), popup + " is shown");
		Assert.Equal(tries, Since(mark, "game/state").Length);
		if (tries == 2)
		{
			var painter = Node<PopupPainter>(popup);
			if (popup.EndsWith("Retry")) painter.Retry(); else painter.Refresh();
			// The popup's button sends a third state request and closes the popup.
			Assert.True(Run(() => Since(mark, "game/state").Length == 3 && !Shown(popup)));
		}
	}

	[Fact]
	public void A7_OldClientVersionShowsUpdatePopup()
	{
		var minimum = Server.MinimumClientVersion;
		// A minimum above the client's version, so login shows the update popup. The finally block
		// restores the old minimum.
		Server.MinimumClientVersion = "99.0.0";
		try
		{
			Launch();
			Assert.True(Run(() => Loading().welcomeScreen.gameObject.activeSelf));
			Loading().DoneWithWelcome();
			Assert.True(Run(() => Loading().facebookConnectScreen.gameObject.activeSelf));
			Loading().ContinueToLobby();
			Assert.True(Run(() => Shown("Popup_Update")));
		}
		finally { Server.MinimumClientVersion = minimum; }
	}

	[Fact]
	public void A7_NoGiftsAvailableCountsAsSuccess()
	{
		LaunchToLobby();
		// A 404 with this text counts as success: no retry and no popup.
		Server.InjectError("game/state", 404, "No gifts available");
		int mark = Server.Requests.Count;
		EngineLoop.Pause(true);
		EngineLoop.Pause(false);
		Assert.True(Run(() => Since(mark, "game/state").Length == 1));
		// Ten seconds with no second state request shows nothing was retried.
		EngineLoop.RunFor(10f, 0.5f);
		Assert.Single(Since(mark, "game/state"));
		Assert.False(Shown("Popup_InternetConnection_Retry"));
	}

	[Fact]
	public void A8_LiveMessageIsDecodedAndProcessed()
	{
		LaunchToLobbyAndSubscribe();
		// The payload is published in encoded form, so it reaches the client only if the client
		// decodes it.
		Server.PublishRaw(GameServer.Encode("{\"data\":[{\"type\":\"Popup_OpponentOffline\",\"kind\":\"popup\",\"popup\":\"Popup_OpponentOffline\"}]}"));
		Assert.True(Run(() => Shown("Popup_OpponentOffline")));
	}

	[Fact]
	public void A9_DisconnectInfoShowsAndItsButtonLogsInAgain()
	{
		LaunchToLobbyAndSubscribe();
		try
		{
			Server.PushMessage("{\"type\":\"Info_Disconnect\",\"kind\":\"info\",\"info\":\"disconnect\",\"reason\":\"maintenance\"}");
			Assert.True(Run(() => Shown("Info_Disconnect")));
			int mark = Server.Requests.Count;
			Node<InfoPainter>("Info_Disconnect").LoginToService();
			Assert.True(Run(() => Since(mark, "session/login").Length == 1 && NetworkManager.GetInstance().IsLoggedIn && !Shown("Info_Disconnect")));

			// The same Facebook account logs in on another device: this one, listening on its live
			// channel, is told so; the other device's own login answer does not carry it.
			Assert.True(Run(() => Since(mark, "subscribe").Any(r => Field(r, "channel") == APIData.GetInstance().PubnubChannel && r.Query.Contains("since=0"))));
			// Half a second more so the subscription holds its position before the other login.
			Run(() => false, 0.5f);
			var login = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new { uid = "other-device", facebook_token = AccessToken.CurrentAccessToken.TokenString }));
			var answer = new System.Net.Http.HttpClient().Send(new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, Server.BaseUrl + "session/login") { Content = login });
			Assert.DoesNotContain("Info_Disconnect", new System.IO.StreamReader(answer.Content.ReadAsStream()).ReadToEnd());
			Assert.True(Run(() => Shown("Info_Disconnect")), "the replaced device shows the disconnect");
		}
		finally { FB.LogOut(); }
	}

	[Fact]
	public void A10_AnalyticsLogIsPostedToTheConfiguredUrl()
	{
		LaunchToLobby();
		int mark = Server.Requests.Count;
		// A configuration without the analytics URL skips the log, and the next one goes once it has it.
		var analytics = APIData.GetInstance().configuration.analytics;
		APIData.GetInstance().configuration.analytics = null;
		AnalyticsLogger.AddLog("Lobby_About");
		// The URL is back before the second log, and only that one is sent.
		APIData.GetInstance().configuration.analytics = analytics;
		AnalyticsLogger.AddLog("Lobby_Rate");
		Assert.True(Run(() => Since(mark, "analytics").Any(r => Field(r, "page") == "Lobby" && Field(r, "page_action") == "Rate")));
		Assert.DoesNotContain(Since(mark, "analytics"), r => Field(r, "page_action") == "About");
		var log = Since(mark, "analytics").First(r => Field(r, "page_action") == "Rate");
		Assert.Equal(APIData.GetInstance().PlayerID.ToString(), Field(log, "player_id"));

		// With a player ID but no current player loaded, the friends log is still sent.
		var player = ServiceClientMessage.currentLocalPlayer;
		try
		{
			ServiceClientMessage.currentLocalPlayer = null;
			AnalyticsLogger.AddLog("Lobby_Friends");
			// With no current player, the friends log sends amount -1.
			Assert.True(Run(() => Since(mark, "analytics").Any(r => Field(r, "page_action") == "Friends" && Field(r, "amount") == "-1")));
		}
		finally { ServiceClientMessage.currentLocalPlayer = player; }
	}

	[Fact]
	public void A10_HeldEventIsPostedWhenTheNamedUpdateArrives()
	{
		LaunchToLobbyAndSubscribe();
		int mark = Server.Requests.Count;
		LogOnResponse.LogAnalyticsOnResponse(new LogOnResponse.AnalyticToSend(AnalyticLogMessage.BuyChips_Done, d => new AnalyticData(5, 1000, "held"), null), APIUpdateReceived.Lobby);
		Run(() => false, 0.5f);
		// The held event is not sent before its update arrives.
		Assert.DoesNotContain(Since(mark, "analytics"), r => Field(r, "page") == "BuyChips");
		var lobby = Newtonsoft.Json.Linq.JObject.Parse(Server.PeekState());
		// The next update is the current lobby state with a state_no one higher.
		lobby["state_no"] = (int)lobby["state_no"] + 1;
		Server.PushMessage(lobby.ToString());
		Assert.True(Run(() => Since(mark, "analytics").Any(r => Field(r, "page") == "BuyChips" && Field(r, "page_action") == "Done")));
	}

	[Fact]
	public void A11_CampaignFromConversionDataIsSentAtLogin()
	{
		AppsFlyerStandIn.Campaign = "spring";
		try
		{
			int mark = Server.Requests.Count;
			LaunchToLobby();
			// The campaign reaches login as the url_params value "campaign_id=spring".
			Assert.Equal("campaign_id=spring", Field(Since(mark, "session/login").Single(), "url_params"));
		}
		finally { AppsFlyerStandIn.Campaign = null; }
	}

	[Theory]
	[InlineData("promo://promotion/SPRING1?media_source=x", "SPRING1")]
	[InlineData("promo://open?media_source=x&af_sub1=SPRING2", "SPRING2")]
	public void A11_PromoLinkIsClaimedAfterLogin(string url, string code)
	{
		Server.AddPromotion(code, 500);
		Launch();
		int mark = Server.Requests.Count;
		AppsFlyerTrackerCallbacks.ProcessDeeplinkURL(url);
		Assert.True(Run(() => Loading().welcomeScreen.gameObject.activeSelf));
		// Nothing is claimed before login, even with the link already processed.
		Assert.Empty(Since(mark, "game/claim_promotion"));
		Loading().DoneWithWelcome();
		Assert.True(Run(() => Loading().facebookConnectScreen.gameObject.activeSelf));
		Loading().ContinueToLobby();
		Assert.True(Run(() => Since(mark, "game/claim_promotion").Length == 1 && Shown("Popup_Promotion")));
		Assert.Equal(code, Field(Since(mark, "game/claim_promotion")[0], "code"));
	}

	[Fact]
	public void A12_PushTokenIsRegisteredAndCanBeStopped()
	{
		int mark = Server.Requests.Count;
		LaunchToLobby();
		Assert.True(Run(() => Since(mark, "configuration/push_notifications").Length == 1));
		var put = Since(mark, "configuration/push_notifications")[0];
		Assert.Equal("PUT", put.Method);
		Assert.Equal(Pushwoosh.Instance.PushToken, Field(put, "token"));
		Assert.Equal(Pushwoosh.Instance.HWID, Field(put, "push_id"));

		PushNotificator.Instance.StopNotifications();
		Assert.True(Run(() => Since(mark, "configuration/push_notifications").Length == 2));
		Assert.True(string.IsNullOrEmpty(Field(Since(mark, "configuration/push_notifications")[1], "token")));
	}

	[Fact]
	public void A13_BackKeyInLobbyAsksToQuitAndItsButtonQuits()
	{
		LaunchToLobby();
		Input.PressKey(KeyCode.Escape);
		Assert.True(Run(() => Shown("Popup_ExitApp")));
		Node<Popup_ExitApp>("Popup_ExitApp").Exit();
		Assert.True(Application.quitRequested);
	}

	[Fact]
	public void A13_BackKeyCancelsFindOpponentAndClosesPanelsBeforeAskingToQuit()
	{
		// The current values are saved so the finally block puts back whatever was set.
		double match = Server.MatchDelaySeconds, recouple = Server.RecoupleAfterSeconds;
		Server.MatchDelaySeconds = Server.RecoupleAfterSeconds = 600;
		try
		{
			LaunchToLobby();
			Assert.True(Run(() => Card("tablewildwest") != null));
			int mark = Server.Requests.Count;
			Card("tablewildwest").OnRoomSelected();
			Assert.True(Run(() => Find<Popup_FindOpponent>() != null));
			Input.PressKey(KeyCode.Escape);
			// The back key first cancels the opponent search and sends the forfeit.
			Assert.True(Run(() => Since(mark, "game/forfeit_and_lobby").Length == 1 && Find<GameStateLobby>() != null && Find<Popup_FindOpponent>() == null));
			StateProcessor.ShowLocalPopup("Popup_Settings");
			Assert.True(Run(() => Find<Popup_Settings>() != null));
			Input.PressKey(KeyCode.Escape);
			Assert.True(Run(() => Find<Popup_Settings>() == null));
			// Closing the settings panel with the back key does not ask to quit.
			Assert.False(Shown("Popup_ExitApp"));
		}
		finally { Server.MatchDelaySeconds = match; Server.RecoupleAfterSeconds = recouple; }
	}

	[Fact]
	public void A13_BackKeyAtTheTableAsksToLeaveTheGame()
	{
		LaunchToLobby();
		Assert.True(Run(() => Card("tablewildwest") != null));
		Card("tablewildwest").OnRoomSelected();
		Assert.True(Run(() => Find<GameStateGameOn>() != null && Find<GameUI>() != null), "the game is on");
		Input.PressKey(KeyCode.Escape);
		Assert.True(Run(() => Shown("Popup_ExitGame")), "the back key asks to leave the game");
		Input.PressKey(KeyCode.Escape);
		// A second back key closes the exit dialog, and the game stays on.
		Assert.True(Run(() => !Shown("Popup_ExitGame")), "the back key closes the exit dialog first");
		Assert.NotNull(Find<GameStateGameOn>());
	}
}
