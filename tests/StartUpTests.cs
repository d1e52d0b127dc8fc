/*
 * Launches the client and checks start-up: it reaches the lobby with configuration, player, one
 * login, the bundle list fetched and the lobby prefab loaded. It also checks that preloading gets
 * past a bundle the server lacks and a prefab a bundle lacks.
 */
using System.Linq;
using Xunit;
using static GameSession;

[Collection("game")]
public class StartUpTests
{
	[Fact]
	public void A1_StartReachesLobbyWithConfigurationAndPlayer()
	{
		// Requests recorded before this launch are skipped below, so matches and the single login
		// count only see what this launch sent.
		int mark = Server.Requests.Count;
		var lobby = LaunchToLobby();
		var api = APIData.GetInstance();
		Assert.NotNull(api.configuration);
		Assert.NotNull(api.CurrentPlayer);
		Assert.True(Run(() => Loading() == null), "the loading state ends");
		var requests = Server.Requests.Skip(mark).Select(r => r.Path).ToList();
		Assert.Contains(requests, p => p.EndsWith("assets/AssetBundles_1/Production/AssetBundleInfo_Android.json"));
		Assert.NotNull(AssetsLoader.GetPrefabAsset("LobbyCanvas"));
		Assert.Single(requests, p => p.EndsWith("session/login"));
		Assert.Equal(-2, UnityEngine.Screen.sleepTimeout);   // SleepTimeout.SystemSetting once logged in
	}

	[Fact]
	public void A1_PreloadedBundleThatFailsToDownloadOrLoadIsSkipped()
	{
		Launch();
		// The build's preload list also names a bundle the server's list lacks, and a prefab a
		// table bundle lacks.
		var assets = Loading().preloadingAssets.assetsToLoad.ToList();
		// Inserted at positions 1 and 2, between the first listed asset and the rest, so loading
		// must continue past both bad entries to reach the later bundles.
		assets.Insert(1, new GameStateLoading.PreloadingAsset { assetBundleName = "tablenowhere", prefabsNames = new[] { "GameUI" } });
		assets.Insert(2, new GameStateLoading.PreloadingAsset { assetBundleName = "tablewildwest", prefabsNames = new[] { "NoSuchPrefab" } });
		Loading().preloadingAssets = new GameStateLoading.PreloadingAssets { assetsToLoad = assets.ToArray() };
		Assert.True(Run(() => Loading().welcomeScreen.gameObject.activeSelf), "loading goes on to the welcome screen");
		Assert.NotNull(AssetsLoader.GetPrefabAsset("LobbyCanvas"));
		Assert.NotNull(AssetsLoader.GetPrefabAsset("CardsCanvas"));
		// A null delegate means no listeners at all; otherwise none of the remaining listeners may
		// belong to a GameStateLoading instance.
		Assert.True(AssetBundleManager.onAssetBundleDownloadingFailed == null
			|| !AssetBundleManager.onAssetBundleDownloadingFailed.GetInvocationList().Any(d => d.Target is GameStateLoading), "the loading state's listeners are removed");
	}
}
