using System.Linq;
using Xunit;
using static GameSession;

[Collection("game")]
public class StartUpTests
{
	[Fact]
	public void A1_StartReachesLobbyWithConfigurationAndPlayer()
	{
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
	}
}
