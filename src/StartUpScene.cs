using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Builds the start-up (Loading) scene each time it loads: the managers that the scene file held,
/// and the StateProcessor with its node tables. Each node's prefab is a blank placeholder carrying
/// the class that handles it; its art is not part of the code.
/// </summary>
public static class StartUpScene
{
	/// <summary>
	/// Setting GAME_SERVER_URL (or this field) points the client at another game server.
	/// </summary>
	public static string serverURL = Environment.GetEnvironmentVariable("GAME_SERVER_URL");

	// Node name and the class of its prefab; the first state node is the local start-up node.
	static readonly string[,] stateNodes = {
		{ "State_Loading", "GameStateLoading" }, { "State_Lobby", "GameStateLobby" },
		{ "State_Wait", "GameStateWait" }, { "State_WaitCancelled", "GameStateWaitCancelled" },
		{ "State_GameOn", "GameStateGameOn" }, { "State_GameFinished", "GameStateGameFinished" },
		{ "State_Tutorial", "TutorialStateGameOn" } };

	static readonly string[,] popupNodes = {
		{ "Popup_Level", "Popup_LevelUp" }, { "Popup_NewGameUnlocked", "Popup_NewGame" }, { "Popup_NewGame", "Popup_NewGame" },
		{ "Popup_Refill", "Popup_AnimationRunner" }, { "Popup_EveryXWins", "Popup_AnimationRunner" },
		{ "Popup_NoChips", "Popup_NoMoreChips" }, { "Popup_NotEnoughChips", "Popup_NoMoreChips" },
		{ "Popup_OpponentNotEnoughChips", "PopupPainter" }, { "Popup_OpponentOffline", "PopupPainter" },
		{ "Popup_ConnectWithFacebook", "PopupPainter" },
		{ "Popup_PersonalMessage", "Popup_Personal" }, { "Popup_Promotion", "Popup_PromotionDialog" },
		{ "Popup_Offer", "Popup_SpecialOffer" }, { "Popup_GeneralMessage", "Popup_GeneralMessage" },
		{ "Popup_ShowError", "PopupPainter" }, { "Popup_PleaseWait", "Popup_PleaseWait" },
		{ "Popup_InternetConnection_Retry", "PopupPainter" }, { "Popup_InternetConnection_Refresh", "PopupPainter" },
		{ "Popup_Maintenance", "PopupPainter" }, { "Popup_Inactivity", "PopupPainter" }, { "Popup_Update", "PopupPainter" },
		{ "Popup_ExitGame", "Popup_ExitFromGame" }, { "Popup_ExitApp", "Popup_ExitApp" },
		{ "Popup_FindOpponent", "Popup_FindOpponent" }, { "Popup_Win", "Popup_Win" }, { "Popup_Store", "Popup_Store" },
		{ "Popup_Gifts", "Popup_Gifts" }, { "Popup_Settings", "Popup_Settings" }, { "Popup_Languages", "Popup_Languages" },
		{ "Popup_Leaderboard", "Popup_Leaderboard" }, { "Popup_RateGame", "Popup_RateGame" }, { "Popup_About", "Popup_About" } };

	static readonly string[,] infoNodes = { { "Info_Disconnect", "InfoPainter" }, { "Info_Ads", "Info_AdsPopup" } };

	// The prefabs of a table's bundle; the tutorial's table is loaded at start-up among the general prefabs.
	static readonly string[] tablePrefabs = { "GameAudioPlayer", "GameBackground", "GameUI", "CardsCanvas" };

	// The tables whose images the scene holds (AssetBundlesTextureManager.gameAssetsList, by asset id).
	static readonly string[] tableAssets = { "tablewildwest", "tablepirates", "tableprison", "tabledisco", "tablemafia",
		"tablebeach", "tabledictators", "tablevegas", "tablepokerlegends" };

	[RuntimeInitializeOnLoadMethod]
	static void Register()
	{
		SceneManager.sceneLoaded += (scene, mode) => {
			if (scene.buildIndex == (int)Scenes.Loading)
				Build();
		};
	}

	/// <summary>
	/// The art of a table bundle that the code counts on: the dealer's card sprites (suit by suit,
	/// rank by rank), one panel per card row of each player, the bundle's own card (the tutorial's)
	/// with its deal and flip sounds and the card flipper's render textures, GameUI's two seats and
	/// its one raise scrollbar (the betting dialog's), and the table music's playlist.
	/// </summary>
	static void WireTable(AssetBundleRef bundle)
	{
		foreach (var name in new[] { "CardsCanvas", "CardsCanvas_SD", "GameUI", "GameUI_SD", "GameAudioPlayer", "GameAudioPlayer_SD" })
		{
			var prefab = bundle == null || bundle.assetBundle == null ? null : bundle.assetBundle.LoadAsset<GameObject>(name);
			var dealer = prefab == null ? null : prefab.GetComponent<CardsDealer>();
			if (dealer != null && dealer.sprites.Length == 0)
			{
				dealer.cardPrefab = bundle.assetBundle.LoadAsset<CardHandler>("Card") ?? dealer.cardPrefab;
				dealer.sprites = Enumerable.Range(0, dealer.cardsInDeck).Select(i => Sprite.Create(null, default, default)).ToArray();
				dealer.topRowPanels = Enumerable.Range(0, dealer.cardsPerHand).Select(i => Part<RectTransform>(prefab, "TopRow" + i)).ToArray();
				dealer.bottomRowPanels = Enumerable.Range(0, dealer.cardsPerHand).Select(i => Part<RectTransform>(prefab, "BottomRow" + i)).ToArray();
				dealer.cardPrefab.cardToFlipPrefab.renderTextures = new[] { new RenderTexture(256, 256, 16), new RenderTexture(256, 256, 16) };
				dealer.cardPrefab.cardDealSounds = new[] { "CardDeal" };
				dealer.cardPrefab.cardFlipSounds = new[] { "CardFlip" };
			}
			var ui = prefab == null ? null : prefab.GetComponent<GameUI>();
			if (ui != null && ui.playersUI.Length == 0)
			{
				ui.playersUI = Enumerable.Range(0, 2).Select(i => new PlayerUI {
					progress = Part<UnityEngine.UI.Image>(prefab, "Progress" + i), avatar = Part<UnityEngine.UI.RawImage>(prefab, "Avatar" + i),
					name = Part<UnityEngine.UI.Text>(prefab, "Name" + i), chips = Part<TMPro.TextMeshProUGUI>(prefab, "Chips" + i),
					level = Part<TMPro.TextMeshProUGUI>(prefab, "Level" + i), chipsWonBasePosition = Part<RectTransform>(prefab, "ChipsWon" + i) }).ToArray();
				ui.betting.raiseScrollBar = ui.betting.bettingDialog.scrollBar;
			}
			var music = prefab == null ? null : prefab.GetComponent<GameAudioPlayer>();
			if (music != null && music.playLists.Length == 0)
			{
				music.clipList = new[] { new AudioClipDef { name = "MainGame", clip = AudioClip.Create("MainGame", 1, 1, 44100, false), isFX = false, isLoop = true } };
				music.playLists = new[] { new AudioPlayer.PlayList { name = "MainGame", clipsTpPlay = new[] { "MainGame" } } };
			}
		}
	}

	static T Part<T>(GameObject owner, string name) where T : Component
	{
		var go = new GameObject(name);
		go.transform.SetParent(owner.transform, false);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	static void Build()
	{
		var nodes = LoadNodePrefabs();
		AssetBundleManager.onAssetBundleLoadingDone -= WireTable;
		AssetBundleManager.onAssetBundleLoadingDone += WireTable;

		var service = Inactive("Service");
		service.AddComponent<SingleDontDestory>();
		var network = service.AddComponent<NetworkManager>();
		if (!string.IsNullOrEmpty(serverURL))
			network.gameURL = serverURL;
		var processor = service.AddComponent<StateProcessor>();
		processor.stateNodesQueue = new StateNodeQueue { nodesData = NodeData(stateNodes, nodes) };
		processor.popupNodesQueue = new PopupNodeQueue { nodesData = NodeData(popupNodes, nodes) };
		processor.infoNodesQueue = new InfoNodeQueue { nodesData = NodeData(infoNodes, nodes) };
		processor.stateNodesQueue.nodesData[0].isLocalNode = true;
		processor.stateNodesQueue.nodesData[0].isStartUpNode = true;
		// The lobby state's prefab outlives its screen refresh, to silence the music and leave the lobby on the next state.
		((GameState)processor.stateNodesQueue.nodesData[1].prefab).isSelfKilledWhenDone = false;
		var loading = (GameStateLoading)processor.stateNodesQueue.nodesData[0].prefab;
		loading.welcomeScreen.gameObject.SetActive(false);
		loading.facebookConnectScreen.gameObject.SetActive(false);
		loading.preloadingAssets = new GameStateLoading.PreloadingAssets {
			assetsToLoad = new[] { new GameStateLoading.PreloadingAsset {
				assetBundleName = "lobby", prefabsNames = new[] { "LobbyCanvas" }, setInGeneralNamedPrefabList = true },
				new GameStateLoading.PreloadingAsset { assetBundleName = "tabletutorial", prefabsNames = tablePrefabs, setInGeneralNamedPrefabList = true } } };
		// The find-opponent popup's prefab lets the states run while it shows.
		typeof(PanelPainter).GetField("nodeDoesNotMakeStatesWaitForIt", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.SetValue(processor.popupNodesQueue.nodesData.First(n => n.nodeName == "Popup_FindOpponent").prefab, true);
		WireGifts((Popup_Gifts)processor.popupNodesQueue.nodesData.First(n => n.nodeName == "Popup_Gifts").prefab);
		WireWin((Popup_Win)processor.popupNodesQueue.nodesData.First(n => n.nodeName == "Popup_Win").prefab);
		// The leaderboard's views of ranks 1 to 3, and the server's refill popups animate the lobby's chips.
		var leaderboard = (Popup_Leaderboard)processor.popupNodesQueue.nodesData.First(n => n.nodeName == "Popup_Leaderboard").prefab;
		leaderboard.topPlayers = Enumerable.Range(1, 3).Select(i => Part<TopPlayerView>(leaderboard.gameObject, "TopPlayer" + i)).ToArray();
		foreach (var refill in processor.popupNodesQueue.nodesData.Select(n => n.prefab).OfType<Popup_AnimationRunner>())
			refill.refillAnimationType = RefillAnimations.ChipsCollected;

		var bundles = service.AddComponent<AssetBundleManager>();
		bundles.assetBundlesPrefabNames = new[] {
			new AssetBundlePrefabNames { bundleTypeName = "Tables", names = tablePrefabs } };
		var loader = service.AddComponent<AssetsLoader>();
		loader.usePreBuiltAssetsIfExisting = true;
		loader.generalNamedPrefabs = new[] { "LobbyCanvas" }.Concat(tablePrefabs).Select(n => new NamedPrefab { name = n }).ToArray();
		service.AddComponent<SocialConnection>();
		service.AddComponent<AnalyticsLogger>();
		var receipts = service.AddComponent<ReceiptManager>();
		if (!string.IsNullOrEmpty(serverURL))
			receipts.logServerURL = new Uri(new Uri(serverURL), "/logs/client_log").ToString();
		service.AddComponent<ProductPaymentsSoomla>();
		service.AddComponent<ProductManager>();
		service.AddComponent<PushNotificator>().networkManager = network;
		service.AddComponent<AppsFlyerManager>();
		service.AddComponent<LobbyHolder>();
		service.AddComponent<GameSceneManager>();
		service.AddComponent<ExitApp>();
		service.AddComponent<AdsController>();
		service.AddComponent<ImageCache>();
		service.AddComponent<TipManager>();
		service.AddComponent<FontManager>();
		service.AddComponent<GeneralAssetsHolder>().materials = new[] { new Material { name = "MaterialGray" } };

		var audio = Inactive("MainAudioPlayer");
		// The main audio's clips that the code plays by name (the card prefab's sounds among them); the lobby music loops.
		audio.AddComponent<AudioPlayer>().clipList = new[] { "LobbyMusic", "Cancel", "OK", "LevelUp", "NewTable", "OpponentFound", "WinHand", "CardDeal", "CardFlip" }
			.Select(n => new AudioClipDef { name = n, clip = AudioClip.Create(n, 1, 1, 44100, false), isFX = n != "LobbyMusic", isLoop = n == "LobbyMusic" }).ToArray();
		var appsFlyer = Inactive("AppsFlyerTrackerCallbacks");
		appsFlyer.AddComponent<AppsFlyerTrackerCallbacks>();
		// Scene objects, not kept on reload: the live messages (the newest manager takes over) and the
		// table textures (killed with the assets on a reset).
		var pubnub = Inactive("PubnubManager");
		pubnub.AddComponent<PubnubManager>();
		var textures = Inactive("AssetBundlesTextureManager");
		textures.AddComponent<AssetBundlesTextureManager>().gameAssetsList = tableAssets.Select(n => new GameAssets { name = n }).ToArray();
		var badWords = Inactive("BWF");
		badWords.AddComponent<BWFDontDestoryOnLoad>();
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();

		foreach (var go in new[] { service, audio, appsFlyer, pubnub, textures, badWords })
			go.SetActive(true);

		// The lobby's background, hidden while a table is shown.
		new GameObject("MainBackgroundCanvas");

		// The chip animations the table plays: each prefab carries its path animator.
		new GameObject("PrefabsHolder").AddComponent<PrefabsHolder>();
		foreach (var chips in new[] { PrefabsHolder.OpponentPotChipsAnimator, PrefabsHolder.PlayerPotChipsAnimator,
			PrefabsHolder.PotToPlayerChipsAnimator, PrefabsHolder.PotToOpponentChipsAnimator })
			if (chips.GetComponent<ItemPathAnimator>() == null)
				chips.AddComponent<ItemPathAnimator>().killWhenDone = true;
	}

	/// <summary>
	/// The gifts popup's tabs, one per GiftingTab: friends to invite on the Facebook send tabs, gifts
	/// to collect on the collect tabs; each list with a vertical scroll view, a search field and a row
	/// showing name and chips, a select toggle and the collect and gift-back buttons.
	/// </summary>
	static void WireGifts(Popup_Gifts popup)
	{
		popup.giftTabs = ((GiftingTab[])Enum.GetValues(typeof(GiftingTab))).Select(type => {
			var tab = Part<GiftDialogTab>(popup.gameObject, type.ToString());
			tab.tabType = type;
			tab.gameObject.SetActive(false);
			UIListItemManager list = type == GiftingTab.FacebookCollect || type == GiftingTab.GuestCollectSystemPrize ? Part<RectTransform>(tab.gameObject, "Gifts").gameObject.AddComponent<CollectableGifts>()
				: type == GiftingTab.FacebookSendCollect || type == GiftingTab.FacebookSendCollectNone || type == GiftingTab.FacebookInvite ? Part<RectTransform>(tab.gameObject, "Friends").gameObject.AddComponent<FacebookFriends>()
				: null;
			if (list != null)
			{
				// The gifts list is not paged: its page counter is unassigned, which the engine shows as a
				// destroyed (null-comparing) object rather than a placeholder.
				if (list is CollectableGifts)
				{
					list.pageCount = new GameObject("Unassigned").AddComponent<TMPro.TextMeshProUGUI>();
					UnityEngine.Object.Destroy(list.pageCount.gameObject);
				}
				list.itemPrefab.myRectTransform = (RectTransform)list.itemPrefab.transform;
				list.scrollView.horizontal = false;
				list.scrollView.verticalNormalizedPosition = 1f;
				Part<UnityEngine.UI.InputField>(list.gameObject, "Search");
				var row = list.itemPrefab.gameObject;
				list.itemPrefab.textsWithData = new[] { new TextWithData { textObject = Part<UnityEngine.UI.Text>(row, "Name") },
					new TextWithData { textObject = Part<UnityEngine.UI.Text>(row, "Chips") } };
				list.itemPrefab.selectors = new[] { Part<UnityEngine.UI.Toggle>(row, "Select") };
				list.itemPrefab.buttons = new[] { Part<UnityEngine.UI.Button>(row, "Collect"), Part<UnityEngine.UI.Button>(row, "GiftBack") };
			}
			return tab; }).ToArray();
	}

	/// <summary>
	/// The win popup's two players and its items: the rematch choices (two of them with a rematch
	/// panel), the opponent-left note, the chips and the winner's cup.
	/// </summary>
	static void WireWin(Popup_Win popup)
	{
		popup.playersUI = new[] { Part<WinPlayerUI>(popup.gameObject, "LeftPlayer"), Part<WinPlayerUI>(popup.gameObject, "RightPlayer") };
		UIPanelElements Items(string name, bool rematchPanel = false)
		{
			var item = Part<RectTransform>(popup.gameObject, name).gameObject;
			if (rematchPanel)
				Part<RematchPanel>(item, "RematchPanel");
			return new UIPanelElements { switchName = name, referrences = new[] { item } };
		}
		var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
		typeof(PanelPainter).GetField("itemsToSwitchBetween", flags).SetValue(popup, new[] { Items("PlayerMayRematch", true),
			Items("OpponentWantsRematch", true), Items("PlayerRematch"), Items("Rematching"), Items("OpponentLeft") });
		typeof(PanelPainter).GetField("itemsToDisplay", flags).SetValue(popup, new[] { Items("Chips"), Items("LeftCup"), Items("RightCup") });
	}

	static GameObject Inactive(string name)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// The node prefabs come as one scene-local bundle: node name to the class that handles it.
	/// </summary>
	static AssetBundle LoadNodePrefabs()
	{
		var json = new StringBuilder("{\"assets\":{");
		foreach (var table in new[] { stateNodes, popupNodes, infoNodes })
			for (int i = 0; i < table.GetLength(0); i++)
				json.AppendFormat("\"{0}\":[\"UnityEngine.RectTransform\",\"{1}\"],", table[i, 0], table[i, 1]);
		json.Length--;
		json.Append("}}");
		return AssetBundle.LoadFromMemory(Encoding.UTF8.GetBytes(json.ToString()));
	}

	static APINodeData[] NodeData(string[,] table, AssetBundle nodes)
	{
		return Enumerable.Range(0, table.GetLength(0)).Select(i => new APINodeData {
			nodeName = table[i, 0],
			prefab = nodes.LoadAsset<GameObject>(table[i, 0]).GetComponent<APINodeObject>() }).ToArray();
	}
}
