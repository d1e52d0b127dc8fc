using Xunit;
using static GameSession;

[Collection("game")]
public class StartUpTests
{
	[Fact]
	public void A1_StartReachesLobbyWithConfigurationAndPlayer()
	{
		var lobby = LaunchToLobby();
		var api = APIData.GetInstance();
		Assert.NotNull(api.configuration);
		Assert.NotNull(api.CurrentPlayer);
		Assert.True(Run(() => Loading() == null), "the loading state ends");
		Assert.NotEmpty(Requests("assets/AssetBundles_1/Production/Android_Assets/lobby.unity3d.hd"));
		Assert.Single(Requests("session/login"));
	}
}
