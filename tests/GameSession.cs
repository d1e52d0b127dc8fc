using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Linq;
using System.Reflection;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One game-server stand-in for the run, and the game started from its start-up scene in the
/// engine stand-in's frame loop, as the example starts it.
/// </summary>
public sealed class GameSession : IDisposable
{
	public static GameServer Server { get; private set; }

	public GameSession()
	{
		if (Server == null)
		{
			var log = Environment.GetEnvironmentVariable("GAME_TEST_LOG");
			if (!string.IsNullOrEmpty(log))
				Console.SetOut(new StreamWriter(log) { AutoFlush = true });
			Server = new GameServer();
			Server.Start();
		}
		Server.OpponentDelaySeconds = 0.2;
		Server.MatchDelaySeconds = 0.2;
		StartUpScene.serverURL = Server.BaseUrl;
		// The process's first launch runs its first frames cold (slow), which at four times real
		// speed passes the game's request retry wait; one launch up to the welcome screen warms it.
		Launch();
		Run(() => Loading() != null && Loading().welcomeScreen.gameObject.activeSelf, 10);
	}

	/// <summary>Starts the game as a new process would: nothing left of the previous run.</summary>
	public static void Launch(bool firstLaunch = true)
	{
		NewProcess();
		Server.Reset();   // the stand-in's injected errors and undelivered popups of an earlier test do not reach this one
		EngineLoop.Reset();
		APIData.ResetAPI();
		if (firstLaunch)
		{
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
			// A new install has no asset bundle in its download cache.
			((System.Collections.IDictionary)typeof(Caching).GetField("entries", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
		}
		SceneManager.LoadScene((int)Scenes.Loading);
		EngineLoop.Frame();
	}

	/// <summary>
	/// A test run is one process: the flags a new process starts with are set back, the ones that
	/// outlive a scene reload in the game.
	/// </summary>
	static void NewProcess()
	{
		var statics = BindingFlags.Static | BindingFlags.NonPublic;
		typeof(NetworkManager).GetField("_isLoggedIn", statics).SetValue(null, false);
		typeof(SocialConnection).GetField("localFBisInit", statics).SetValue(null, false);
		typeof(SocialConnection).GetField("localFBisLoggedIn", statics).SetValue(null, false);
		// The analytics log creator holds the APIData and NetworkManager it first met.
		typeof(AnalyticLogs.AnalyticLogCreator).GetField("_instance", statics).SetValue(null, null);
		// No table bundle is loaded and no card is in memory yet.
		typeof(AssetsLoader).GetField("existingPrefab", statics).SetValue(null, new System.Collections.Generic.Dictionary<string, LoadedPrefabAssets>());
		typeof(AssetBundleManager).GetField("dictAssetBundleRefs", statics).SetValue(null, new System.Collections.Generic.Dictionary<string, AssetBundleRef>());
		CardsDealer.ClearGameCardsMemory();
		AssetBundleManager.onAssetBundleDownloadingDone = null;
		AssetBundleManager.onAssetBundleDownloadingFailed = null;
		AssetBundleManager.onAssetBundleLoadingDone = null;
		AssetBundleManager.onAssetBundleLoadingFailed = null;
		AssetBundleManager.onProgressUpdated = null;
	}

	/// <summary>Starts the game and goes through welcome and sign-in as a guest, to the lobby.</summary>
	public static GameStateLobby LaunchToLobby()
	{
		Launch();
		Assert.True(Run(() => Loading().welcomeScreen.gameObject.activeSelf), "the welcome screen is shown");
		Loading().DoneWithWelcome();
		Assert.True(Run(() => Facebook().activeSelf), "the sign-in screen is shown");
		Loading().ContinueToLobby();
		Assert.True(Run(() => Find<GameStateLobby>() != null && APIData.GetInstance().CurrentPlayer != null), "the lobby state runs");
		return Find<GameStateLobby>();
	}

	/// <summary>Runs frames until the condition holds or the real seconds are spent; game time runs
	/// four times faster than real time.</summary>
	public static bool Run(Func<bool> until, float seconds = 20f)
	{
		var clock = Stopwatch.StartNew();
		var last = clock.Elapsed;
		while (!until())
		{
			if (clock.Elapsed.TotalSeconds > seconds)
				return false;
			Thread.Sleep(2);
			var now = clock.Elapsed;
			EngineLoop.Frame((float)(now - last).TotalSeconds * 4f);
			last = now;
		}
		return true;
	}

	public static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

	public static GameStateLoading Loading() { return Find<GameStateLoading>(); }

	static GameObject Facebook() { return Loading().facebookConnectScreen.gameObject; }

	/// <summary>The lobby's table cards drawn by RoomList.</summary>
	public static RoomSelector[] Cards()
	{
		return UnityEngine.Object.FindObjectsOfType<RoomSelector>().Where(r => r.tableInfo != null && r.transform.parent != null).ToArray();
	}

	public static RoomSelector Card(string asset) { return Cards().FirstOrDefault(r => r.tableInfo.asset_id == asset); }

	/// <summary>Requests on a path since the given count of all requests (the server keeps those of every test).</summary>
	public static RecordedRequest[] Since(int mark, string path)
	{
		return Server.Requests.Skip(mark).Where(r => r.Path.EndsWith(path)).ToArray();
	}

	/// <summary>Requests the server got on a path, e.g. "session/login".</summary>
	public static RecordedRequest[] Requests(string path)
	{
		return Server.Requests.Where(r => r.Path.EndsWith(path)).ToArray();
	}

	public void Dispose() { EngineLoop.Reset(); }
}

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<GameSession> { }
