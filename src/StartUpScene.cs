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
		{ "Popup_OpponentNotEnoughChips", "Popup_GeneralMessage" }, { "Popup_OpponentOffline", "Popup_GeneralMessage" },
		{ "Popup_ConnectWithFacebook", "Popup_GeneralMessage" },
		{ "Popup_PersonalMessage", "Popup_Personal" }, { "Popup_Promotion", "Popup_PromotionDialog" },
		{ "Popup_Offer", "Popup_SpecialOffer" }, { "Popup_GeneralMessage", "Popup_GeneralMessage" },
		{ "Popup_ShowError", "Popup_GeneralMessage" }, { "Popup_PleaseWait", "Popup_PleaseWait" },
		{ "Popup_InternetConnection_Retry", "PopupPainter" }, { "Popup_InternetConnection_Refresh", "PopupPainter" },
		{ "Popup_Maintenance", "PopupPainter" }, { "Popup_Inactivity", "PopupPainter" }, { "Popup_Update", "PopupPainter" },
		{ "Popup_ExitGame", "Popup_ExitFromGame" }, { "Popup_ExitApp", "Popup_ExitApp" },
		{ "Popup_FindOpponent", "Popup_FindOpponent" }, { "Popup_Win", "Popup_Win" }, { "Popup_Store", "Popup_Store" },
		{ "Popup_Gifts", "Popup_Gifts" }, { "Popup_Settings", "Popup_Settings" }, { "Popup_Languages", "Popup_Languages" },
		{ "Popup_Leaderboard", "Popup_Leaderboard" }, { "Popup_RateGame", "Popup_RateGame" }, { "Popup_About", "Popup_About" } };

	static readonly string[,] infoNodes = { { "Info_Disconnect", "InfoPainter" }, { "Info_Ads", "Info_AdsPopup" } };

	[RuntimeInitializeOnLoadMethod]
	static void Register()
	{
		SceneManager.sceneLoaded += (scene, mode) => {
			if (scene.buildIndex == (int)Scenes.Loading)
				Build();
		};
	}

	static void Build()
	{
		var nodes = LoadNodePrefabs();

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
		var loading = (GameStateLoading)processor.stateNodesQueue.nodesData[0].prefab;
		loading.welcomeScreen.gameObject.SetActive(false);
		loading.facebookConnectScreen.gameObject.SetActive(false);
		loading.preloadingAssets = new GameStateLoading.PreloadingAssets {
			assetsToLoad = new[] { new GameStateLoading.PreloadingAsset {
				assetBundleName = "lobby", prefabsNames = new[] { "LobbyCanvas" }, setInGeneralNamedPrefabList = true } } };

		var bundles = service.AddComponent<AssetBundleManager>();
		bundles.assetBundlesPrefabNames = new[] {
			new AssetBundlePrefabNames { bundleTypeName = "Tables", names = new[] { "GameAudioPlayer", "GameBackground", "GameUI", "CardsCanvas" } } };
		service.AddComponent<AssetsLoader>().generalNamedPrefabs = new[] { new NamedPrefab { name = "LobbyCanvas" } };
		service.AddComponent<AssetBundlesTextureManager>();
		service.AddComponent<SocialConnection>();
		service.AddComponent<AnalyticsLogger>();
		service.AddComponent<ReceiptManager>();
		service.AddComponent<ProductPaymentsSoomla>();
		service.AddComponent<ProductManager>();
		service.AddComponent<PubnubManager>();
		service.AddComponent<PushNotificator>().networkManager = network;
		service.AddComponent<AppsFlyerManager>();
		service.AddComponent<LobbyHolder>();
		service.AddComponent<GameSceneManager>();
		service.AddComponent<ExitApp>();
		service.AddComponent<AdsController>();
		service.AddComponent<ImageCache>();
		service.AddComponent<TipManager>();

		var audio = Inactive("MainAudioPlayer");
		audio.AddComponent<AudioPlayer>();
		var appsFlyer = Inactive("AppsFlyerTrackerCallbacks");
		appsFlyer.AddComponent<AppsFlyerTrackerCallbacks>();
		var badWords = Inactive("BWF");
		badWords.AddComponent<BWFDontDestoryOnLoad>();

		foreach (var go in new[] { service, audio, appsFlyer, badWords })
			go.SetActive(true);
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
