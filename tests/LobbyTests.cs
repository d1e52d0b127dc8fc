using System.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;
using static GameSession;

[Collection("game")]
public class LobbyTests
{
	/// <summary>Sends a server message to the player, for the live channel or the next game answer.</summary>
	static bool Push(string json, System.Func<bool> arrived)
	{
		// The message is queued on the server, and Run steps frames until the given check sees it
		// arrive. The bool is returned so the caller can assert with its own message.
		Server.PushMessage(json);
		return Run(arrived);
	}

	[Fact]
	public void B1_LobbyShowsPlayerPanelsAndTableCards()
	{
		LaunchToLobby();
		var api = APIData.GetInstance();
		// Cards are drawn over several frames. The wait ends when their count matches the table
		// list.
		Assert.True(Run(() => Cards().Length == api.TableList.Length), "every table gets its card");
		var lobby = Find<LobbyUI>();
		var player = api.CurrentPlayer;
		// "N0" formats the chips with group separators and no decimals, as the counter shows them.
		Assert.Equal(player.chips.ToString("N0"), lobby.uiTopPanel.chipsCounter.text);
		Assert.Contains(player.level.level_no.ToString(), lobby.uiTopPanel.progression.level.text);
		Assert.Equal(player.gifts_count.ToString(), lobby.uiBottomPanel.giftsText.text);
		Assert.Contains(api.CurrentLobbyState.contest.last_winner.first_name, lobby.uiBottomPanel.lastWinnerText.text);
		Assert.True(Run(() => lobby.uiBottomPanel.specialBonusView.bonusText.text != ""), "the bonus countdown runs");
		// "tablewildwest" is open with a stake of 100. "tablepokerlegends" is locked, and its
		// level note names level 12.
		var open = Card("tablewildwest");
		Assert.Equal("100", open.chipsView.text);
		Assert.False(open.lockImage.enabled);
		var locked = Card("tablepokerlegends");
		Assert.True(locked.lockImage.enabled);
		Assert.True(locked.levelNote.gameObject.activeSelf);
		Assert.Contains("12", locked.levelNote.noteText.text);
	}

	static void LaunchToCards()
	{
		LaunchToLobby();
		// Below 1000 chips the server's player is topped up to 2000, and the game is launched
		// again so that the lobby loads the new count.
		if (APIData.GetInstance().CurrentPlayer.chips < 1000)
		{
			Server.SetChips(2000);   // the server keeps the player of earlier tests, who may have lost the chips a table needs
			LaunchToLobby();
		}
		Assert.True(Run(() => Cards().Length == APIData.GetInstance().TableList.Length), "every table gets its card");
	}

	[Fact]
	public void B2_PickTableWaitsForOpponentAndCancelReturnsToLobby()
	{
		// With both delays at 600 seconds, no opponent is found and no recouple comes during the
		// test.
		Server.MatchDelaySeconds = 600;
		Server.RecoupleAfterSeconds = 600;
		try
		{
			LaunchToCards();
			int mark = Server.Requests.Count;
			var card = Card("tablewildwest");
			card.OnRoomSelected();
			// The flag is set at once by the first pick. The second pick lands while it is still
			// true.
			Assert.True(card.AssetDownloadingInProgress, "the card downloads the table's bundle");
			card.OnRoomSelected();   // another pick while it downloads does nothing
			Assert.True(Run(() => Find<GameStateWait>() != null && Find<Popup_FindOpponent>() != null), "waiting with the find-opponent popup");
			Assert.True(card.installPercetnage.text == "100%" && !card.installProgress.gameObject.activeSelf, "the card showed the download, then hid it");
			var sent = Server.Requests.Skip(mark).Select(r => r.Path).ToList();
			// The table bundle is fetched exactly once.
			Assert.Single(sent, p => p.Contains("tablewildwest.unity3d"));
			// The bundle must come before the invite. If invite_random is at index 3, the bundle
			// index must be 0 to 2. If either is missing, FindIndex gives -1 and the range check
			// fails.
			Assert.InRange(sent.FindIndex(p => p.Contains("tablewildwest.unity3d")), 0, sent.FindIndex(p => p.EndsWith("game/invite_random")) - 1);
			// The card for "tablewildwest" invites to the table named "ng01".
			Assert.Equal("ng01", Since(mark, "game/invite_random").Single().Fields["table"]);
			// The old lobby state is kept so that the wait passes only once a new one has been
			// fetched.
			var before = APIData.GetInstance().CurrentLobbyState;
			Find<Popup_FindOpponent>().MarkCancelSelected();
			Assert.True(Run(() => APIData.GetInstance().CurrentLobbyState != before && Find<GameStateLobby>() != null && Find<Popup_FindOpponent>() == null), "back in the lobby");
			Assert.Single(Since(mark, "game/forfeit_and_lobby"));
		}
		finally
		{
			Server.MatchDelaySeconds = 0.2;
			Server.RecoupleAfterSeconds = 3;
		}
	}

	[Fact]
	public void B2_LockedTableShowsLevelNoteAndSendsNothing()
	{
		LaunchToCards();
		int mark = Server.Requests.Count;
		var locked = Card("tablepokerlegends");
		// The note is hidden first, so the assert below proves that the pick showed it again.
		locked.levelNote.Hide();
		locked.OnRoomSelected();
		Assert.True(locked.levelNote.gameObject.activeSelf);
		// A condition that never holds just runs frames for half a second. Any request the pick
		// would send has time to go out.
		Run(() => false, 0.5f);
		Assert.Empty(Since(mark, "game/invite_random"));
		Assert.Null(Find<Popup_FindOpponent>());
	}

	[Fact]
	public void B2_WaitRecouplesAtRecoupleTime()
	{
		Server.MatchDelaySeconds = 600;
		// The match never comes within the test, and the recouple is due after one second.
		Server.RecoupleAfterSeconds = 1;
		try
		{
			LaunchToCards();
			int mark = Server.Requests.Count;
			Card("tablewildwest").OnRoomSelected();
			Assert.True(Run(() => Since(mark, "game/recouple_random").Length > 0), "game/recouple_random at recouple_at");
		}
		finally
		{
			Server.MatchDelaySeconds = 0.2;
			Server.RecoupleAfterSeconds = 3;
		}
	}

	[Fact]
	public void B3_VideoAdOnEveryThirdReturnToLobby()
	{
		LaunchToCards();
		int before = UnityEngine.Advertisements.AdsStandIn.ShowCount;
		// Three trips to the table and back to the lobby. The short runs let each state settle
		// before the next click.
		for (int i = 0; i < 3; i++)
		{
			Card("tablewildwest").OnRoomSelected();
			Assert.True(Run(() => Find<GameUI>() != null && !APIData.GetInstance().IsNowAtLobby), "at the table");
			Run(() => false, 0.3f);
			Find<GameUI>().OnBackButtonClicked();
			Assert.True(Run(() => Find<Popup_ExitFromGame>() != null), "the leave-table popup");
			Find<Popup_ExitFromGame>().Exit();
			Assert.True(Run(() => Find<GameStateLobby>() != null && APIData.GetInstance().IsNowAtLobby && Cards().Length > 0), "back in the lobby");
			Run(() => false, 0.3f);
		}
		// Three returns to the lobby give exactly one video ad.
		Assert.Equal(before + 1, UnityEngine.Advertisements.AdsStandIn.ShowCount);
		Assert.True(UnityEngine.EventSystems.EventSystem.current.enabled, "input is back after the ad");
	}

	[Fact]
	public void B4_LevelUpCollectsBonusAndShowsUnlockedTable()
	{
		LaunchToCards();
		// A level-up that carries no chips value still fills its popup.
		Assert.True(Push("{\"type\":\"Popup_Level\",\"kind\":\"popup\",\"level_no\":2}", () => Find<Popup_LevelUp>()?.levelCount.text == "2"), "the level-up popup without chips");
		Find<Popup_LevelUp>().Cancel();
		Assert.True(Run(() => Find<Popup_LevelUp>() == null), "the popup closes");
		// The mark is taken after the first popup, so only the second popup's bonus collection is
		// counted.
		int mark = Server.Requests.Count;
		Assert.True(Push("{\"type\":\"Popup_Level\",\"kind\":\"popup\",\"level_no\":2,\"chips\":500,\"bonus_id\":777,\"max_table_stake\":500," +
			"\"refill_amount\":300,\"unlocked_tables\":[{\"table_no\":103,\"name\":\"ng03\",\"asset_id\":\"tableprison\",\"stake\":500,\"enabled\":true}]}",
			() => Find<Popup_LevelUp>() != null), "the level-up popup");
		var levelUp = Find<Popup_LevelUp>();
		Assert.Equal("2", levelUp.levelCount.text);
		Assert.Contains("500", levelUp.newLevelBenefitsTitle.text);
		levelUp.CollectLevelBonus();
		levelUp.ShowNewGamesIfExistAndContinue();
		// The bonus is collected first, and then the popup for the unlocked table (tableprison) is
		// shown.
		Assert.True(Run(() => Since(mark, "game/collect_bonus").Length == 1 && Find<Popup_NewGame>() != null), "bonus collected, new table shown");
		// The bonus id from the pushed message goes out as the string "777".
		Assert.Equal("777", Since(mark, "game/collect_bonus")[0].Fields["bonus_id"]);
	}

	[Theory]
	[InlineData("{\"type\":\"Popup_Refill\",\"kind\":\"popup\",\"popup\":\"Popup_Refill\",\"chips\":1000}", "Popup_AnimationRunner", "1000")]
	[InlineData("{\"type\":\"Popup_EveryXWins\",\"kind\":\"popup\",\"popup\":\"Popup_EveryXWins\",\"chips\":250}", "Popup_AnimationRunner", "250")]
	[InlineData("{\"type\":\"Popup_NoChips\",\"kind\":\"popup\",\"popup\":\"Popup_NoChips\"}", "Popup_NoMoreChips", null)]
	[InlineData("{\"type\":\"Popup_Promotion\",\"kind\":\"popup\",\"popup\":\"Popup_Promotion\",\"message_kind\":\"claimed\",\"chips\":300}", "Popup_PromotionDialog", "300")]
	[InlineData("{\"type\":\"Popup_PersonalMessage\",\"kind\":\"popup\",\"popup\":\"Popup_PersonalMessage\",\"personal_message\":{\"name\":\"n\",\"image\":\"{base}pictures/3.png\"}}", "Popup_Personal", null)]
	[InlineData("{\"type\":\"Popup_OpponentOffline\",\"kind\":\"popup\",\"popup\":\"Popup_OpponentOffline\"}", "PopupPainter", null)]
	public void B5_ServerPopupsShowTheirPanels(string message, string panel, string text)
	{
		LaunchToCards();
		PopupPainter shown = null;
		Assert.True(Push(message.Replace("{base}", Server.BaseUrl), () => (shown = Object.FindObjectsOfType<PopupPainter>().FirstOrDefault(p => p.GetType().Name == panel)) != null), panel + " is shown");
		// Rows with no text only check that the panel appears.
		if (text != null)
			Assert.Contains(text, shown.mainText01.text);
		// Chip popups drawn by Popup_AnimationRunner also start the lobby's chips animation, which
		// adds children to its transform.
		if (shown is Popup_AnimationRunner)
			Assert.True(Run(() => Find<LobbyUI>().chipsAnimator.myTransform.childCount > 0), "the lobby's chips animation runs");
	}

	static T Show<T>(string node) where T : PanelPainter
	{
		StateProcessor.ShowLocalPopup(node);
		Assert.True(Run(() => Find<T>() != null), node + " is shown");
		return Find<T>();
	}

	[Fact]
	public void B6_SettingsSwitchSoundsAndNotifications()
	{
		LaunchToCards();
		int mark = Server.Requests.Count;
		var settings = Show<Popup_Settings>("Popup_Settings");
		settings.SetMusic(false);
		settings.SetFX(false);
		// The default of 1 in GetFloat means a 0 can only come from the setting being written.
		Assert.Equal(0f, PlayerPrefs.GetFloat("Music", 1));
		Assert.Equal(0f, PlayerPrefs.GetFloat("FX", 1));
		Assert.True(settings.musicOff.activeSelf && !settings.musicOn.activeSelf);
		settings.SetMusic(true);
		// Music switched back on is stored as 0.95, not 1.
		Assert.Equal(0.95f, PlayerPrefs.GetFloat("Music", 1));
		settings.StopNotifications();
		Assert.True(Run(() => Since(mark, "configuration/push_notifications").Length == 1), "push token withdrawn");
		// Stopping notifications sends the push token as an empty string.
		Assert.Equal("", Since(mark, "configuration/push_notifications")[0].Fields["token"]);
		// Opened again by name, the newest settings panel replaces the open one each time.
		Show<Popup_Settings>("Popup_Settings");
		EngineLoop.Frame();
		StateProcessor.ShowLocalPopup("Popup_Settings");
		// The second request comes one frame after the first. After the wait, one panel must
		// remain.
		Assert.True(Run(() => Object.FindObjectsOfType<Popup_Settings>().Length == 1), "one settings panel is open");
	}

	[Fact]
	public void B6_LanguagePickerSetsLanguage()
	{
		LaunchToCards();
		try
		{
			Show<Popup_Languages>("Popup_Languages").SwitchToLanguage("Hebrew");
			Assert.Equal("Hebrew", I2.Loc.LocalizationManager.CurrentLanguage);
		}
		finally
		{
			// The language is set back so later tests read English texts.
			I2.Loc.LocalizationManager.CurrentLanguage = "English";
		}
	}

	[Fact]
	public void B6_RateGameClaimsReviewBonusOnReturn()
	{
		LaunchToCards();
		int mark = Server.Requests.Count;
		Show<Popup_RateGame>("Popup_RateGame").GoToReview();
		Assert.StartsWith("market://", Application.openedURLs.Last());
		// Pausing and resuming acts as the return from the store. On resume the review bonus is
		// claimed, and then the lobby is fetched.
		EngineLoop.Pause(true);
		EngineLoop.Pause(false);
		Assert.True(Run(() => Since(mark, "game/lobby").Length > 0), "lobby requested after the bonus");
		Assert.Equal("review", Since(mark, "game/bonus").Single().Fields["kind"]);
	}

	/// <summary>The profile dialog is part of the lobby's art (a child of LobbyCanvas that the profile button turns on).</summary>
	static PlayerSetupController OpenProfile()
	{
		var go = new GameObject("PlayerSetup");
		// The object stays inactive while it is parented and the component added. The component
		// starts up only on activation, when it already sits under LobbyUI.
		go.SetActive(false);
		go.transform.SetParent(Find<LobbyUI>().transform);
		var setup = go.AddComponent<PlayerSetupController>();
		go.SetActive(true);
		return setup;
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void B7_EditProfileSendsNameAndRefusesBadName(bool bad)
	{
		LaunchToCards();
		int mark = Server.Requests.Count;
		string current = APIData.GetInstance().CurrentPlayer.first_name;
		// A bad name is the first line of the bad-words file. A good name adds the mark, so each
		// run sends a name unlike the stored one.
		string name = bad ? System.IO.File.ReadLines(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources", "BadWords", "badwords.txt")).First() : "Dana" + mark;
		var setup = OpenProfile();
		Assert.Equal(current, setup.nameText.text);
		setup.inputField.text = name;
		setup.OnNameChanged();
		// A bad name is refused at once, and the shown name stays the current one.
		Assert.Equal(bad ? current : name, setup.nameText.text);
		var avatar = Find<LobbyUI>().uiTopPanel.avatar;
		var picture = avatar.texture;
		if (!bad)
		{
			// The player picks an avatar: its button shows the avatar's sprite.
			var button = new GameObject("AvatarButton");
			button.AddComponent<UnityEngine.UI.Image>().sprite = Sprite.Create(null, default, default);
			// The sprite's name is what the selection reads. "Avatars_M1" is sent as the
			// man_glassed.png picture URL, as asserted below.
			button.GetComponent<UnityEngine.UI.Image>().sprite.name = "Avatars_M1";
			setup.avatarSelection.OnAvatarSelected(button);
			setup.avatarSelection.OnAvatarSelectionDone();
			setup.OnAvatarChanged();
		}
		setup.OnAccept();
		// A destroyed Unity object compares equal to null, so this waits for the dialog to be
		// destroyed.
		Assert.True(Run(() => setup == null), "the dialog closes");
		if (bad)
		{
			Run(() => false, 0.5f);
			Assert.Empty(Since(mark, "configuration/player"));
		}
		else
		{
			Assert.Equal(name, Since(mark, "configuration/player").Single().Fields["first_name"]);
			Assert.EndsWith("assets/avatars/HD/man_glassed.png", Since(mark, "configuration/player").Single().Fields["picture_url"]);
			Assert.True(Run(() => APIData.GetInstance().CurrentPlayer.first_name == name), "the player has the new name");
			// The new avatar is downloaded once and replaces the top panel's texture.
			Assert.True(Run(() => Since(mark, "avatars/HD/man_glassed.png").Length == 1 && avatar.texture is Texture2D && avatar.texture != picture), "the avatar is shown");
			setup = OpenProfile();
			setup.inputField.text = current;
			setup.OnNameChanged();
			// The server refuses the change: the dialog stays open with the edit, and accepting again sends it.
			Server.InjectError("configuration/player", 400, times: 2);
			setup.OnAccept();
			Assert.True(Run(() => Since(mark, "configuration/player").Length == 3), "the refused change and its retry");
			Run(() => false, 0.5f);
			Assert.True(setup != null && !setup.loadingIndicator.activeSelf, "the dialog stays open");
			Assert.Equal(current, setup.inputField.text);
			Assert.Equal(name, APIData.GetInstance().CurrentPlayer.first_name);
			setup.OnAccept();
			// Accepting again sends the old name, which the server now takes, so later tests find
			// the name unchanged.
			Assert.True(Run(() => APIData.GetInstance().CurrentPlayer.first_name == current && setup == null), "the name is back for later tests");
		}
	}

	[Fact]
	public void B8_LeaderboardFetchesEachPageOnceAndShowsRows()
	{
		LaunchToCards();
		// The test fetches today's page itself, with the game's client token, to learn the top
		// three names. The mark is taken after this fetch, so it is not counted.
		var ask = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, Server.BaseUrl + "leaderboard?page=today");
		ask.Headers.Add("X-Client-Token", APIData.GetInstance().ClientToken);
		var answer = new System.Net.Http.HttpClient().Send(ask).Content.ReadAsStream();
		var today = Newtonsoft.Json.Linq.JObject.Parse(new System.IO.StreamReader(answer).ReadToEnd());
		var topNames = today["players"].Take(3).Select(p => (string)p["player"]["first_name"]).ToArray();
		int mark = Server.Requests.Count;
		var board = Show<Popup_Leaderboard>("Popup_Leaderboard");
		System.Func<LeaderboardRow[]> rows = () => board.leaderboardList.GetComponentsInChildren<LeaderboardRow>();
		// Opening the board fetches four pages.
		Assert.True(Run(() => Since(mark, "leaderboard").Length == 4 && rows().Length > 0), "pages fetched and rows shown");
		Assert.True(Run(() => board.topPlayers.All(v => v.gameObject.activeSelf) && board.topPlayers.Select(v => v.nameText.text).SequenceEqual(topNames)),
			"today's top players are shown");
		// The pages are sorted before comparing, so the order of fetching does not matter.
		Assert.Equal(new[] { "all_time", "today", "weekly", "yesterday" }, Since(mark, "leaderboard").Select(r => r.Fields["page"]).OrderBy(p => p));
		board.RequestPage("weekly");
		Assert.True(Run(() => rows().Length > 0), "weekly rows shown from the cache");
		Run(() => false, 0.3f);
		// Showing the weekly page again sends no request: still four.
		Assert.Equal(4, Since(mark, "leaderboard").Length);
	}

	[Fact]
	public void B9_PictureDownloadedOnceThenTakenFromMemory()
	{
		LaunchToCards();
		var avatar = Find<LobbyUI>().uiTopPanel.avatar;
		// Only the path is kept, as the recorded requests hold paths without the host.
		string picture = new System.Uri(APIData.GetInstance().CurrentPlayer.picture_url).AbsolutePath;
		Assert.True(Run(() => avatar.texture is Texture2D), "the avatar texture is set");
		int downloads = Server.Requests.Count(r => r.Path == picture);
		var settings = Show<Popup_Settings>("Popup_Settings");
		// The settings panel gets the very same texture object, not a second download.
		Assert.Same(avatar.texture, settings.avatarImage.texture);
		Run(() => false, 0.3f);
		Assert.Equal(downloads, Server.Requests.Count(r => r.Path == picture));

		// A picture asked for with no place to show it is still kept in memory, and its caller told.
		string unplaced = Server.BaseUrl + "pictures/unplaced.png";
		bool told = false;
		// No RawImage is given. The callback alone shows the download ended.
		NetworkManager.GetInstance().GetTextureFromRuntimeOrDownloadTexture(unplaced, (UnityEngine.UI.RawImage)null, false, image => told = true);
		Assert.True(Run(() => told), "the caller is told of the download");
		NetworkManager.GetInstance().GetTextureFromRuntimeOrDownloadTexture(unplaced, settings.avatarImage);
		// Checked with no frame run, so the texture must come from memory straight away.
		Assert.True(settings.avatarImage.texture is Texture2D, "the picture comes from memory");
		Run(() => false, 0.3f);
		Assert.Single(Server.Requests, r => r.Path.EndsWith("pictures/unplaced.png"));
	}

	static bool Playing(string clip)
	{
		// A clip counts only if a source under MainAudioPlayer holds it and is playing.
		return GameObject.Find("MainAudioPlayer").GetComponentsInChildren<AudioSource>().Any(a => a.clip != null && a.clip.name == clip && a.isPlaying);
	}

	[Fact]
	public void B10_TableSoundsPlayAndLobbyMusicStopsForTheWaitAndReturns()
	{
		try
		{
			LaunchToCards();
			Assert.True(Playing("LobbyMusic"));
			// The delays are raised after the launch, so the wait for the lobby runs at normal
			// speed.
			Server.MatchDelaySeconds = 600;
			Server.RecoupleAfterSeconds = 600;
			Card("tablewildwest").OnRoomSelected();
			Assert.True(Run(() => Find<Popup_FindOpponent>() != null && !Playing("LobbyMusic")), "the lobby music stops");
			Assert.True(Find<GameAudioPlayer>().GetComponentsInChildren<AudioSource>().Any(a => a.clip != null && a.clip.name == "MainGame" && a.isPlaying), "the table music plays");
			Find<Popup_FindOpponent>().MarkCancelSelected();
			Assert.True(Playing("Cancel"));
			Assert.True(Run(() => Find<GameStateLobby>() != null && Playing("LobbyMusic")), "the lobby music plays again");

			// The lobby asked for again (a popup's lobby button) starts its music anew; none is left at the table.
			var lobby = Find<GameStateLobby>();
			NetworkManager.GetInstance().Request(NetworkRequest.GameLobby);
			// A new GameStateLobby must replace the old one and start the music again.
			Assert.True(Run(() => Find<GameStateLobby>() != null && Find<GameStateLobby>() != lobby && Playing("LobbyMusic")), "the lobby is shown again");

			Server.MatchDelaySeconds = 0.2;
			Card("tablewildwest").OnRoomSelected();
			Assert.True(Run(() => Find<CardsDealer>() != null && Playing("CardDeal")), "the cards are dealt with their sound");
			// Within five seconds no lobby music may be playing at the table.
			Assert.True(Run(() => !Playing("LobbyMusic"), 5), "no lobby music at the table");

			// A clip whose pooled source has gone on to other clips plays again when asked without a restart.
			var sounds = AudioPlayer.MainAudio;
			sounds.PlayClip("OK");
			// As many "Cancel" plays follow as the pool has sources, so the source that played
			// "OK" can have been given a "Cancel".
			for (int i = 0; i < sounds.fxAudioSourcesPoolSize; i++)
				sounds.PlayClip("Cancel");
			sounds.PlayClip("OK", false);
			Assert.True(Playing("OK"), "the clip plays again");
		}
		finally
		{
			Server.MatchDelaySeconds = 0.2;
			Server.RecoupleAfterSeconds = 3;
		}
	}

	/// <summary>The terms the code names: in Get / GetTermTranslation calls, LocalizationTerms and the dealer's bet terms.</summary>
	static string[] NamedTerms([System.Runtime.CompilerServices.CallerFilePath] string here = "")
	{
		// CallerFilePath gives this file's path at compile time. The sources are read from the
		// "src" folder beside the tests folder.
		var src = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(here), "..", "src");
		var patterns = new[] { @"(?:ScriptLocalization\.Get|GetTermTranslation)\(\s*""([^""]+)""", @"const string \w+ = ""([^""]+)""", @"new AssetsName\(\s*""([^""]+)""" };
		// Every file is searched only with the first pattern, the Get and GetTermTranslation
		// calls. LocalizationTerms.cs and DealerChat.cs also use the const-string and AssetsName
		// patterns. Group 1 of each match is the term, and duplicates are dropped.
		return System.IO.Directory.GetFiles(src, "*.cs", System.IO.SearchOption.AllDirectories)
			.SelectMany(f => patterns.Take(f.EndsWith("LocalizationTerms.cs") || f.EndsWith("DealerChat.cs") ? 3 : 1)
				.SelectMany(p => System.Text.RegularExpressions.Regex.Matches(System.IO.File.ReadAllText(f), p).Select(m => m.Groups[1].Value)))
			.Distinct().ToArray();
	}

	[Fact]
	public void B11_EveryTermTheCodeNamesHasItsText()
	{
		var terms = NamedTerms();
		// More than 40 terms shows that the patterns found the code's terms at all. An empty list
		// would pass the next assert vacuously.
		Assert.True(terms.Length > 40, "terms found in the code");
		// A term fails if its text is empty or is the term itself, which is what Get gives for an
		// untranslated term.
		Assert.DoesNotContain(terms, t => string.IsNullOrEmpty(I2.Loc.ScriptLocalization.Get(t)) || I2.Loc.ScriptLocalization.Get(t) == t);
	}
}
