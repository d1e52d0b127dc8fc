// Stand-in for the game's server: HTTP plumbing on 127.0.0.1 (HttpListener), request recording, error
// answers, the X-TIME header, asset bundles, pictures, the live-message channel and the test hooks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
	public sealed partial class GameServer : IDisposable
	{
		public const int RefillPeriodSeconds = 4 * 60 * 60;
		const string Prefix = "/api/v1/";
		static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

		readonly HttpListener listener = new HttpListener();
		readonly object sync = new object();
		readonly List<RecordedRequest> requests = new List<RecordedRequest>();
		readonly Dictionary<string, (int Status, string Message, int Times)> injected = new Dictionary<string, (int, string, int)>();
		readonly Dictionary<string, byte[]> bundles = new Dictionary<string, byte[]>();
		Timer ticker;
		Thread loop;

		public int Port { get; }
		public string BaseUrl => "http://127.0.0.1:" + Port + Prefix;

		// Stand-in only: timing of the robot opponent and matching (seconds; 0 = at once, inside the same answer).
		public double OpponentDelaySeconds { get; set; } = 1.0;
		public double MatchDelaySeconds { get; set; } = 1.0;
		public double RecoupleAfterSeconds { get; set; } = 3.0;
		public double RobotRematchSeconds { get; set; } = 2.0;
		public double RobotLeavesAfterSeconds { get; set; } = 120.0;
		public string MinimumClientVersion { get; set; } = "2.0.0";
		public string[] ClientVersions { get; set; } = Enumerable.Range(0, 10).Select(i => "2.0." + i).ToArray();

		public GameServer(int port = 0)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			CreateRobots();
			BuildBundles();
		}

		/// <summary>Stand-in only: the last exception met while answering (also answered as 500) or while ticking.</summary>
		public Exception LastError { get; private set; }

		public IReadOnlyList<RecordedRequest> Requests { get { lock (requests) return requests.ToArray(); } }

		public void Start()
		{
			listener.Start();
			loop = new Thread(Loop) { IsBackground = true, Name = "GameServerStandIn" };
			loop.Start();
			ticker = new Timer(_ =>
			{
				try { lock (sync) Tick(); }
				catch (Exception e) { LastError = e; }
			}, null, 100, 100);
		}

		public void Stop()
		{
			ticker?.Dispose();
			ticker = null;
			if (listener.IsListening) listener.Stop();
			lock (sync) Monitor.PulseAll(sync);
		}

		public void Dispose()
		{
			Stop();
			listener.Close();
		}

		#region Stand-in only hooks
		/// <summary>Stand-in only: the next `times` requests to `path` (e.g. "game/state") answer `status` with an error body.</summary>
		public void InjectError(string path, int status, string message = null, int times = 1)
		{
			lock (sync) injected[path.Trim('/')] = (status, message ?? "Injected error " + status, times);
		}

		/// <summary>Stand-in only: queues a popup/info message (e.g. {"type":"Info_Disconnect","kind":"info","info":"disconnect","reason":"maintenance"})
		/// for the player's next game answer and publishes it on the live channel. uid null = the last player who logged in.</summary>
		public void PushMessage(string json, string uid = null)
		{
			lock (sync) Emit(Find(uid), JObject.Parse(json));
		}

		/// <summary>Stand-in only: publishes a raw payload (already base64url+zlib, or any text) on the player's live channel.</summary>
		public void PublishRaw(string payload, string uid = null)
		{
			lock (sync)
			{
				var ch = ChannelOf(Find(uid).Channel);
				ch.Groups.Add((++ch.Last, new List<Envelope> { new Envelope { Msg = new JObject { ["raw"] = payload } } }));
				Monitor.PulseAll(sync);
			}
		}

		public void SetChips(int chips, string uid = null) { lock (sync) Find(uid).Chips = chips; }

		/// <summary>Stand-in only: sets level and xp; a later game's xp may then pass the level (Popup_Level).</summary>
		public void SetLevel(int level, int xp = 0, string uid = null) { lock (sync) { var p = Find(uid); p.Level = level; p.Xp = xp; } }

		public int GetChips(string uid = null) { lock (sync) return Find(uid).Chips; }

		public void AddPromotion(string code, int chips, bool expired = false) { lock (sync) promotions[code] = (chips, expired); }

		/// <summary>Stand-in only: names the player a sign-in token belongs to (else the token's hash names it).</summary>
		public void SetFacebookUser(string token, string facebookUid, string firstName, string lastName = "")
		{
			lock (sync) facebookUsers[token] = (facebookUid, firstName, lastName);
		}

		/// <summary>Stand-in only: a login with this token answers 401 with Facebook error 190.</summary>
		public void ExpireFacebookToken(string token) { lock (sync) expiredTokens.Add(token); }

		/// <summary>Stand-in only: the robot opponent leaves the finished game now (State_WaitCancelled).</summary>
		public void OpponentLeaves(string uid = null) { lock (sync) { var p = Find(uid); Emit(p, RobotLeaves(p)); } }

		/// <summary>Stand-in only: replaces a bundle's content ({assetName: [component type names]}).</summary>
		public void SetBundle(string name, IDictionary<string, string[]> assets)
		{
			lock (sync) bundles[name] = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { assets }));
		}

		/// <summary>Stand-in only: drops injected errors and undelivered popups/infos left by an earlier run.</summary>
		public void Reset()
		{
			lock (sync)
			{
				injected.Clear();
				foreach (var e in channels.Values.SelectMany(c => c.Groups).SelectMany(g => g.Items).Concat(players.Values.SelectMany(x => x.Outbox))) e.Delivered = true;
				foreach (var x in players.Values) x.Outbox.Clear();
			}
		}

		/// <summary>Stand-in only: the player's latest state message (JSON), without marking anything delivered.</summary>
		public string PeekState(string uid = null) { lock (sync) return Find(uid).LastState?.ToString(Formatting.None); }
		#endregion

		void Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = listener.GetContext(); }
				catch (Exception) { break; }
				// Own thread: long-polls wait up to 5 s and would starve the small thread pool (slow answers, client retries).
				new Thread(() => Serve(ctx)) { IsBackground = true }.Start();
			}
		}

		sealed class Reply
		{
			public int Status = 200;
			public byte[] Body;
			public string Type = "application/json; charset=utf-8";
		}

		static Reply Json(object o, int status = 200) =>
			new Reply { Status = status, Body = Encoding.UTF8.GetBytes(o is JToken t ? t.ToString(Formatting.None) : JsonConvert.SerializeObject(o)) };

		static Reply Error(int status, string message, object extra = null)
		{
			var o = JObject.FromObject(extra ?? new object());
			o["error"] = new JObject { ["message"] = message };
			return Json(o, status);
		}

		void Serve(HttpListenerContext ctx)
		{
			Reply reply;
			try
			{
				var req = ctx.Request;
				string body;
				using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
				var fields = ParseFields(body, req.ContentType);
				string query = req.Url.Query.TrimStart('?');
				foreach (var kv in ParseUrlEncoded(query)) fields[kv.Key] = kv.Value;
				lock (requests) requests.Add(new RecordedRequest { Method = req.HttpMethod, Path = req.Url.AbsolutePath, Query = query, Body = body, Fields = fields, Time = DateTime.Now });
				reply = Route(req.HttpMethod, req.Url.AbsolutePath, fields, req.Headers["X-Client-Token"]);
			}
			catch (Exception e)
			{
				LastError = e;
				reply = Error(500, e.GetType().Name + ": " + e.Message);
			}
			try
			{
				var res = ctx.Response;
				res.StatusCode = reply.Status;
				res.ContentType = reply.Type;
				// The server's time as NetworkManager's sample shows it: "2015-11-05 01:29:30 UTC".
				res.Headers["X-TIME"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture);
				res.Headers["X-Request-Id"] = Guid.NewGuid().ToString("N");
				res.ContentLength64 = reply.Body.Length;
				res.OutputStream.Write(reply.Body, 0, reply.Body.Length);
				res.Close();
			}
			catch (Exception) { }
		}

		static Dictionary<string, string> ParseUrlEncoded(string s)
		{
			var d = new Dictionary<string, string>();
			foreach (var pair in s.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int i = pair.IndexOf('=');
				d[WebUtility.UrlDecode(i < 0 ? pair : pair.Substring(0, i))] = i < 0 ? "" : WebUtility.UrlDecode(pair.Substring(i + 1));
			}
			return d;
		}

		/// <summary>Request fields from a JSON object, a multipart form or a url-encoded form, whatever the Content-Type says.</summary>
		static Dictionary<string, string> ParseFields(string body, string contentType)
		{
			var t = body.Trim();
			if (t.Length == 0) return new Dictionary<string, string>();
			if (t.StartsWith("{"))
				return JObject.Parse(t).Properties().ToDictionary(p => p.Name, p => p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None));
			if (t.StartsWith("--") || (contentType ?? "").Contains("multipart"))
			{
				var d = new Dictionary<string, string>();
				string boundary = t.Substring(0, t.IndexOfAny(new[] { '\r', '\n' }));
				foreach (var part in body.Split(boundary))
				{
					int n = part.IndexOf(" name=", StringComparison.Ordinal), sep = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
					if (n < 0 || sep < 0) continue;
					string name = part.Substring(n + 6, part.IndexOfAny(new[] { ';', '\r' }, n + 6) - n - 6).Trim('"');
					d[name] = part.Substring(sep + 4).TrimEnd('\r', '\n', '-');
				}
				return d;
			}
			return ParseUrlEncoded(t);
		}

		Reply Route(string method, string path, Dictionary<string, string> f, string token)
		{
			if (path.EndsWith("/log") || path.EndsWith("client_log") || path.EndsWith("player_log") || path.EndsWith("/analytics")) return Json(new { status = "recorded" });
			if (!path.StartsWith(Prefix)) return Error(404, "Not found: " + path);
			string p = path.Substring(Prefix.Length).Trim('/');
			if (p.StartsWith("pictures/") || p.StartsWith("assets/avatars/")) return new Reply { Body = Png, Type = "image/png" };
			if (p.StartsWith("assets/")) return Asset(p);
			if (p == "pubnub/subscribe") return Subscribe(f);
			lock (sync)
			{
				if (injected.TryGetValue(p, out var inj) && inj.Times > 0)
				{
					injected[p] = (inj.Status, inj.Message, inj.Times - 1);
					return Error(inj.Status, inj.Message);
				}
				if (!Methods.TryGetValue(p, out var expected)) return Error(404, "Unknown request: " + p);
				if (expected != method) return Error(400, "Use " + expected + " for " + p);
				if (p == "configuration") return Json(Config());
				if (p == "session/login") return Login(f);
				var player = token != null && tokens.TryGetValue(token, out var found) ? found : null;
				if (player == null) return Error(401, "Client token required");
				return Handle(p, player, f);
			}
		}

		static readonly Dictionary<string, string> Methods = new Dictionary<string, string>
		{
			["configuration"] = "GET", ["configuration/push_notifications"] = "PUT", ["configuration/player"] = "PUT",
			["session/login"] = "POST", ["session/logout"] = "POST", ["session/logout_from_device"] = "POST", ["session/keepalive"] = "POST",
			["stores/google/chips"] = "GET", ["stores/google/claim_receipt"] = "POST", ["leaderboard"] = "GET",
			["gifts"] = "GET", ["friends"] = "GET", ["gifts/sent"] = "POST", ["gifts/fetch"] = "POST"
		};

		static GameServer()
		{
			foreach (var g in new[] { "invite_random", "sync_with_opponent", "make_move", "forfeit", "forfeit_and_lobby", "make_bet",
				"player_timeout", "rematch", "lobby", "refill", "collect_bonus", "bonus", "claim_promotion", "recouple_random",
				"activate_offer", "state", "debug_set_chips", "debug_set_robot", "debug_set_refill_timer", "debug_make_random_moves",
				"debug_set_level", "debug_set_mission", "debug_expire_offer", "debug_chips_payment" })
				Methods["game/" + g] = "POST";
		}

		#region Live messages
		Channel ChannelOf(string name)
		{
			if (!channels.TryGetValue(name ?? "", out var ch)) channels[name ?? ""] = ch = new Channel();
			return ch;
		}

		void Publish(PlayerState p, List<Envelope> items)
		{
			var ch = ChannelOf(p.Channel);
			ch.Groups.Add((++ch.Last, items));
			if (ch.Groups.Count > 200) ch.Groups.RemoveAt(0);
			Monitor.PulseAll(sync);
		}

		/// <summary>GET pubnub/subscribe?channel=&amp;since=: long-polls up to 5 s; since=0 answers the current position at once,
		/// with the popups/infos not yet delivered. A popup/info handed to a poll counts as delivered once the next poll
		/// asks from past it (the client read it); a newer poll on the channel ends an older one empty (a subscriber gone).</summary>
		Reply Subscribe(Dictionary<string, string> f)
		{
			f.TryGetValue("channel", out var name);
			int.TryParse(f.TryGetValue("since", out var s) ? s : "0", out int since);
			var messages = new List<string>();
			lock (sync)
			{
				var ch = ChannelOf(name);
				int poll = ++ch.Polls;
				Monitor.PulseAll(sync);
				foreach (var e in ch.Groups.Where(g => g.Seq <= since).SelectMany(g => g.Items)) e.Delivered |= e.Handed;
				if (since == 0)
				{
					var again = ch.Groups.SelectMany(g => g.Items).Where(e => !e.State && !e.Delivered && e.Msg["raw"] == null).ToList();
					again.ForEach(e => e.Handed = true);
					if (again.Count > 0) messages.Add(Encode(GameJson(again.Select(e => e.Msg)).ToString(Formatting.None)));
				}
				else if (since <= ch.Last)
				{
					var deadline = DateTime.UtcNow.AddSeconds(5);
					while (ch.Last <= since && ch.Polls == poll && listener.IsListening)
					{
						var left = deadline - DateTime.UtcNow;
						if (left <= TimeSpan.Zero) break;
						Monitor.Wait(sync, left);
					}
					foreach (var (seq, items) in ch.Groups.Where(g => g.Seq > since && ch.Polls == poll))
					{
						if (items.Count == 1 && items[0].Msg["raw"] != null) { messages.Add((string)items[0].Msg["raw"]); continue; }
						var send = items.Where(e => e.State || (!e.Delivered && !e.Handed)).ToList();
						if (send.Count == 0) continue;
						send.ForEach(e => e.Handed = true);
						messages.Add(Encode(GameJson(send.Select(e => e.Msg)).ToString(Formatting.None)));
					}
				}
				return Json(new { since = ch.Polls == poll ? ch.Last : since, messages });
			}
		}

		/// <summary>base64url (with padding) of the zlib-compressed text.</summary>
		public static string Encode(string json)
		{
			var ms = new MemoryStream();
			using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true))
			{
				var bytes = Encoding.UTF8.GetBytes(json);
				z.Write(bytes, 0, bytes.Length);
			}
			return Convert.ToBase64String(ms.ToArray()).Replace('+', '-').Replace('/', '_');
		}
		#endregion

		#region Asset bundles
		/// <summary>Bundle files: {"assets": {"assetName": ["Component type name", ...]}}; each prefab also under "name_SD" (the SD variant the client loads on small screens).
		/// The tutorial's table also carries its card ("Card", with the tutorial's card handler).</summary>
		void BuildBundles()
		{
			Dictionary<string, string[]> Table(string ui, string dealer) => new Dictionary<string, string[]>
			{
				["GameAudioPlayer"] = new[] { "GameAudioPlayer" },
				["GameBackground"] = new[] { "UnityEngine.Animator", "GameBackground" },
				["GameUI"] = new[] { "UnityEngine.RectTransform", "UnityEngine.UI.GraphicRaycaster", ui },
				["CardsCanvas"] = new[] { "UnityEngine.RectTransform", "UnityEngine.UI.CanvasScaler", dealer }
			};
			foreach (var t in TableDef.All) SetBundle(t.Asset, WithSd(Table("GameUI", "CardsDealer")));
			var tutorial = Table("TutorialGameUI", "TutorialCardsDealer");
			tutorial["Card"] = new[] { "UnityEngine.RectTransform", "TutorialCardHandler" };
			SetBundle("tabletutorial", WithSd(tutorial));
			SetBundle("lobby", WithSd(new Dictionary<string, string[]> { ["LobbyCanvas"] = new[] { "UnityEngine.RectTransform", "LobbyUI" } }));
		}

		static Dictionary<string, string[]> WithSd(Dictionary<string, string[]> assets)
		{
			foreach (var k in assets.Keys.ToList()) assets[k + "_SD"] = assets[k];
			return assets;
		}

		/// <summary>assets/AssetBundles_1/Production/AssetBundleInfo_{platform}.json and .../Android_Assets/{name}.unity3d.{sd|hd}.</summary>
		Reply Asset(string p)
		{
			string file = p.Substring(p.LastIndexOf('/') + 1);
			lock (sync)
			{
				if (file.StartsWith("AssetBundleInfo_"))
					return Json(new
					{
						platformName = file.Substring(16).Replace(".json", ""),
						bundleDefinitions = bundles.Select(b => new
						{
							name = b.Key,
							variantData = new[] { "sd", "hd" }.Select(ext => new { extension = ext, crc = Crc32(b.Value).ToString(), hash = Convert.ToHexString(MD5.HashData(b.Value)).ToLowerInvariant() })
						})
					});
				int dot = file.IndexOf(".unity3d", StringComparison.Ordinal);
				if (dot > 0 && bundles.TryGetValue(file.Substring(0, dot), out var data)) return new Reply { Body = data, Type = "application/octet-stream" };
			}
			return Error(404, "No such asset: " + p);
		}

		static uint Crc32(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return ~crc;
		}
		#endregion
	}
}
