// The engine's part and no more: points the client at the game server (the stand-in on loopback
// when no address is given), loads the start-up scene, which runs the game's start class, and runs
// the frame loop in real time.
// Usage: dotnet run --project example -- [server url] [--seconds N]
using System;
using System.Diagnostics;
using System.Threading;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

var seconds = double.MaxValue;
string url = null;
for (int i = 0; i < args.Length; i++)
{
	if (args[i] == "--seconds") seconds = double.Parse(args[++i]);
	else url = args[i];
}

GameServer server = null;
if (url == null)
{
	server = new GameServer();
	server.Start();
	url = server.BaseUrl;
}
Console.WriteLine("Game server: " + url);
StartUpScene.serverURL = url;

SceneManager.LoadScene((int)Scenes.Loading);
var clock = Stopwatch.StartNew();
var last = 0.0;
while (clock.Elapsed.TotalSeconds < seconds)
{
	var now = clock.Elapsed.TotalSeconds;
	EngineLoop.Frame((float)(now - last));
	last = now;
	Thread.Sleep(16);
}
EngineLoop.Quit();
server?.Stop();
