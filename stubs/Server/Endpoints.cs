// Stand-in for the game's server: the endpoints of the client's request table and the JSON it reads
// (configuration, session, State_* / Popup_* / Info_* messages, store, leaderboard, gifts, friends).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
	public sealed partial class GameServer
	{
		const int KeepAlive = 40, MoveSeconds = 30;
		readonly Dictionary<string, PlayerState> players = new Dictionary<string, PlayerState>();
		readonly Dictionary<string, PlayerState> tokens = new Dictionary<string, PlayerState>();
		readonly Dictionary<string, Channel> channels = new Dictionary<string, Channel>();
		readonly Dictionary<string, (int Chips, bool Expired)> promotions = new Dictionary<string, (int, bool)>();
		readonly Dictionary<string, (string Uid, string First, string Last)> facebookUsers = new Dictionary<string, (string, string, string)>();
		readonly HashSet<string> expiredTokens = new HashSet<string>();
		readonly List<PlayerState> robots = new List<PlayerState>();
		readonly Random rng = new Random();
		PlayerState lastLogin;
		int nextPlayerId = 100, nextBonusId = 1;

		static int LevelXp(int level) => 100 * level;
		static int LevelBonus(int level) => 500 * level;
		static int RefillAmount(int level) => 1000 + 250 * (level - 1);
		static string NewId() => Guid.NewGuid().ToString("N");
		static bool Due(DateTime? at) => at != null && DateTime.Now >= at.Value;
		static DateTime WeekStart(DateTime d) => d.Date.AddDays(-(((int)d.DayOfWeek + 6) % 7));

		void CreateRobots()
		{
			string[] names = { "Maya", "Noam", "Lior", "Tamar", "Omer", "Yael", "Eitan", "Shira" };
			for (int i = 0; i < names.Length; i++)
			{
				var r = new PlayerState { Id = i + 1, Bot = true, Key = "robot:" + (i + 1), FirstName = names[i], LastName = "Robot",
					FacebookUid = "fb_robot_" + (i + 1), Chips = 50000 * (i + 1), Level = 2 + 3 * i, Won = 40 + 7 * i, Lost = 35 + 5 * i };
				for (int d = 0; d <= 14; d++)
				{
					var day = DateTime.Today.AddDays(-d);
					r.WonByDay[day] = (r.Id * 7919 + day.DayOfYear * 104729) % 4000 + 100;
				}
				players[r.Key] = r;
				robots.Add(r);
			}
		}

		PlayerState Find(string uid)
		{
			var p = uid == null ? lastLogin : players.Values.FirstOrDefault(x => x.DeviceUid == uid || x.Key == uid || x.FacebookUid == uid);
			return p ?? throw new InvalidOperationException("No player " + (uid ?? "has logged in"));
		}

		#region Message plumbing
		void Emit(PlayerState p, params JObject[] msgs)
		{
			if (msgs.Length == 0) return;
			var items = new List<Envelope>();
			foreach (var m in msgs)
			{
				var e = new Envelope { Msg = m, State = (string)m["kind"] == "state" };
				if (e.State) p.LastState = m;
				p.Outbox.Add(e);
				items.Add(e);
			}
			Publish(p, items);
		}

		static JObject GameJson(IEnumerable<JObject> msgs) => new JObject { ["data"] = new JArray(msgs), ["keepalive"] = KeepAlive };

		/// <summary>The Game answer: every message not yet delivered (the latest state when none of them is a state).</summary>
		JObject GameResponse(PlayerState p)
		{
			var send = p.Outbox.Where(e => !e.Delivered && !e.Handed).ToList();
			p.Outbox.Clear();
			send.ForEach(e => e.Delivered = true);
			var msgs = send.Select(e => e.Msg).ToList();
			if (!send.Any(e => e.State) && p.LastState != null) msgs.Insert(0, p.LastState);
			return GameJson(msgs);
		}

		JObject Message(PlayerState p, string type, string kind, object fields = null)
		{
			var o = new JObject { ["type"] = type, ["kind"] = kind };
			if (kind == "state")
			{
				o["state_no"] = ++p.StateNo;
				o["player"] = PlayerJson(p);
				o["offer"] = p.Offer?.DeepClone();
			}
			if (fields != null) o.Merge(JObject.FromObject(fields));
			return o;
		}

		JObject Popup(PlayerState p, string type, object fields = null)
		{
			var o = Message(p, type, "popup", fields);
			o["popup"] = type;
			return o;
		}
		#endregion

		#region JSON shapes
		JObject PlayerJson(PlayerState p) => JObject.FromObject(new
		{
			id = p.Id, name = (p.FirstName + " " + p.LastName).Trim(), first_name = p.FirstName, last_name = p.LastName,
			picture_url = p.PictureUrl ?? BaseUrl + "pictures/" + p.Id + ".png", facebook_uid = p.FacebookUid,
			chips = p.Chips, games_won = p.Won, games_lost = p.Lost, hands_sweeps_won = p.SweepsWon, hands_sweeps_lost = p.SweepsLost,
			position = 1 + players.Values.Count(x => x.Chips > p.Chips), gifts_count = p.Gifts.Count, credits_paid = 0, payments_count = 0,
			level = new { level_no = p.Level, xp = p.Xp, level_xp = LevelXp(p.Level), bonus = LevelBonus(p.Level + 1) },
			mission = new { kind = "win_games", param = "3", target = 3, bonus = 400, progress = p.MissionProgress }
		});

		static object TableJson(TableDef t, PlayerState p)
		{
			bool level = p.Level < t.MinLevel, chips = p.Chips < t.MinChips;
			return new
			{
				table_no = t.No, name = t.Name, asset_id = t.Asset, stake = t.Stake, minimum_chips = t.MinChips, minimum_level_no = t.MinLevel,
				enabled = !level && !chips, locked = level, not_enabled_because = level ? "level" : chips ? "chips" : null, betting = t.Betting, turbo = t.Turbo
			};
		}

		JObject Config() => JObject.FromObject(new
		{
			analytics = new { url = BaseUrl + "analytics" },
			log = new { url = BaseUrl + "log" },
			facebook = new { app_id = "stand-in-app", initial_permissions = new[] { "public_profile", "email", "user_friends" } },
			pubnub = new { sub_key = BaseUrl + "pubnub" },
			game = new { request_timeout = 10, action_retry_timeout = 4, auto_move_timeout = 2 },
			game_timers = new { alarm = MoveSeconds - 10, player = MoveSeconds, ui = MoveSeconds, reload = MoveSeconds + 15 },
			client_version = new { minimum = MinimumClientVersion },
			texts = new
			{
				facebook = new
				{
					app_requests = new { gift = new { title = "Free chips", message = "I have sent you free chips!" } },
					share = new { weekly_contest_result = new { caption = "I finished the weekly contest at %{position} place!", description = "Can you beat me at the table?", picture = BaseUrl + "pictures/share.png" } }
				}
			},
			assets = new
			{
				assets_url = BaseUrl + "assets/",
				configuration2 = new JObject
				{
					["assetBundlesPath"] = "AssetBundles_",
					["clientAssetsVersion"] = new JObject(ClientVersions.Select(v => new JProperty(v, 1))),
					["avatarsPath"] = "avatars/{0}/{1}"
				}.ToString(Newtonsoft.Json.Formatting.None)
			}
		});

		object Contest()
		{
			var start = WeekStart(DateTime.Today);
			var best = players.Values.Select(x => (x, s: x.WonIn(start.AddDays(-7), start))).Where(r => r.s > 0).OrderByDescending(r => r.s).FirstOrDefault();
			return new { ends_at = start.AddDays(7), last_winner_chips = best.s, last_winner = best.x == null ? null : PlayerJson(best.x) };
		}

		JObject Lobby(PlayerState p)
		{
			p.Mode = "lobby";
			p.Game = null;
			p.WaitTable = null;
			return Message(p, "State_Lobby", "state", new
			{
				state = "lobby", sync_interval = (int?)null, refill_at = p.RefillAt, refill_wait_period = RefillPeriodSeconds,
				contest = Contest(), tables = new { ng = TableDef.All.Select(t => TableJson(t, p)) }
			});
		}

		JObject[] ToLobby(PlayerState p)
		{
			JObject refill = null;
			if (DateTime.Now >= p.RefillAt)
			{
				int amount = RefillAmount(p.Level);
				p.Chips += amount;
				p.RefillAt = DateTime.Now.AddSeconds(RefillPeriodSeconds);
				refill = Popup(p, "Popup_Refill", new { chips = amount });
			}
			var lobby = Lobby(p);
			return refill == null ? new[] { lobby } : new[] { lobby, refill };
		}

		JObject WaitState(PlayerState p) => Message(p, "State_Wait", "state", new
		{
			state = "wait", sync_interval = 5, opponent = (object)null, recouple_at = DateTime.Now.AddSeconds(RecoupleAfterSeconds), table = p.WaitTable.Name
		});

		JObject GameOn(PlayerState p)
		{
			var g = p.Game;
			return Message(p, "State_GameOn", "state", new
			{
				state = "game_on", sync_interval = 10, opponent = PlayerJson(g.P[1]), board = g.Board(), bets = g.BetsJson(),
				is_your_action = g.PlayerToAct,
				game_timers = new
				{
					started_at = g.TurnStarted, alarm = MoveSeconds - 10, player = MoveSeconds, ui = MoveSeconds,
					reload = g.PlayerToAct ? MoveSeconds + 15 : (int)Math.Ceiling(OpponentDelaySeconds) + 3
				}
			});
		}

		JObject Finished(PlayerState p)
		{
			var g = p.Game;
			var ratios = new JObject();
			foreach (int r in new[] { 1, 2, 3 })
				if (p.Chips >= g.Table.Stake * r) ratios[r.ToString()] = JObject.FromObject(new { stake = g.Table.Stake * r, all_in = false });
			if (!ratios.HasValues && p.Chips > 0) ratios["1"] = JObject.FromObject(new { stake = p.Chips, all_in = true });
			return Message(p, "State_GameFinished", "state", new
			{
				state = "game_finished", sync_interval = 10, opponent = PlayerJson(g.P[1]), board = g.Board(), bets = g.BetsJson(),
				winning_stacks = g.WinningStacks, is_winner = g.Winner == 0, is_draw = g.Winner < 0, is_forfeit = g.Forfeit,
				opponent_present = g.OpponentPresent, suggested_rematch_ratio = g.SuggestedRatio, rematch_ratios = ratios
			});
		}

		JObject Refresh(PlayerState p) => p.Mode == "game" ? GameOn(p) : p.Mode == "finished" ? Finished(p) : p.Mode == "wait" ? WaitState(p) : Lobby(p);

		static object AdminJson => new { id = 0, name = "Admin", first_name = "Admin", last_name = "", picture_url = "Local://AdminImage" };

		Reply Gifts(PlayerState p)
		{
			if (p.Gifts.Count == 0) return Error(404, "No gifts available");
			object G(Gift g) => new
			{
				bonus_id = g.BonusId, chips = g.Chips, from = g.From == null ? AdminJson : PlayerJson(g.From),
				title = g.From == null ? "Welcome gift" : "Free chips", message = g.From == null ? "Welcome to the tables!" : "A gift from a friend", no_gifts_until = (DateTime?)null
			};
			return Json(new { gifts = p.Gifts.Where(g => g.From != null).Select(G), admin_gifts = p.Gifts.Where(g => g.From == null).Select(G) });
		}

		object Friends(PlayerState p) => new
		{
			friends = p.FacebookUid == null ? new object[0] : players.Values.Where(x => x != p && x.FacebookUid != null).OrderBy(x => x.Id)
				.Select(x => (object)new { player = PlayerJson(x), no_gifts_until = p.NoGiftsUntil.TryGetValue(x.Id, out var t) && t > DateTime.Now ? t : (DateTime?)null }).ToArray()
		};

		JObject Leaderboard(string page)
		{
			var today = DateTime.Today;
			Func<PlayerState, int> score = page == "yesterday" ? x => x.WonIn(today.AddDays(-1), today)
				: page == "weekly" ? x => x.WonIn(WeekStart(today), today.AddDays(1))
				: page == "all_time" ? x => x.Chips : x => x.WonIn(today, today.AddDays(1));
			var rows = players.Values.Select(x => (x, s: score(x))).Where(r => r.s > 0).OrderByDescending(r => r.s).ThenBy(r => r.x.Id).Take(50)
				.Select((r, i) => new { position = i + 1, chips = r.s, player = PlayerJson(r.x) });
			return JObject.FromObject(new { page, ends_at = page == "weekly" ? WeekStart(today).AddDays(7) : today.AddDays(1), players = rows });
		}

		object Store(PlayerState p)
		{
			double[] prices = { 1.99, 4.99, 9.99, 19.99, 49.99, 99.99 };
			return new
			{
				packages = prices.Select((price, i) => new
				{
					product_id = "chips_" + (i + 1), hd_product_id = "chips_hd_" + (i + 1), chips = (int)(price * 2500 * (1 + i * 0.1)) / 100 * 100,
					extra = i * 10, price, reference_price_usd = price, priceWithCurrency = price.ToString("$0.00", CultureInfo.InvariantCulture), product_url = (string)null
				}),
				offer = p.Offer
			};
		}
		#endregion

		#region Session
		Reply Login(Dictionary<string, string> f)
		{
			string F(string k) => f.TryGetValue(k, out var v) ? v : null;
			string uid = F("uid"), version = F("version"), fb = F("facebook_token");
			if (string.IsNullOrEmpty(uid)) return Error(400, "uid required");
			if (Version.TryParse(version, out var v) && Version.TryParse(MinimumClientVersion, out var min) && v < min)
				return Error(400, "Client version too old", new { client_version = "Client version " + version + " does not meet requirement>= " + MinimumClientVersion });
			if (!string.IsNullOrEmpty(fb) && expiredTokens.Contains(fb))
				return Error(401, "Facebook token expired", new { facebook_error = new { message = "Error validating access token: Session has expired", type = "OAuthException", code = 190, error_subcode = "463" } });
			(string Uid, string First, string Last) user = default;
			// The user behind a sign-in token, as the sign-in service would tell: the stand-in's tokens name it before the dot.
			if (!string.IsNullOrEmpty(fb) && !facebookUsers.TryGetValue(fb, out user))
				user = ("fb" + Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(fb.Split('.')[0]))).Substring(0, 12).ToLowerInvariant(), "Facebook", "Player");
			string key = string.IsNullOrEmpty(fb) ? "dev:" + uid : "fb:" + user.Uid;
			if (!players.TryGetValue(key, out var p))
			{
				p = new PlayerState { Id = nextPlayerId++, Key = key, Channel = "ch_" + NewId().Substring(0, 20) };
				if (user.Uid != null) { p.FacebookUid = user.Uid; p.FirstName = user.First; p.LastName = user.Last; }
				AddGift(p, null, 500);
				// A Facebook player's friends include the robots: the first robot has already sent them free chips.
				if (user.Uid != null) { robots[0].NoGiftsUntil[p.Id] = DateTime.Now.AddDays(1); AddGift(p, robots[0], 100); }
				players[key] = p;
			}
			if (p.Token != null)
			{
				tokens.Remove(p.Token);
				// Only the replaced device hears it, on the live channel it polls (not in the outbox this login's answer
				// takes); the new device gets a channel of its own.
				if (p.DeviceUid != uid)
				{
					Publish(p, new List<Envelope> { new Envelope { Msg = Message(p, "Info_Disconnect", "info", new { info = "disconnect", client_id = p.ClientId, reason = "other_client" }) } });
					p.Channel = "ch_" + NewId().Substring(0, 20);
				}
			}
			p.DeviceUid = uid;
			p.Token = NewId();
			p.ClientId = NewId();
			tokens[p.Token] = p;
			lastLogin = p;
			p.ConnectNo++;
			p.ConsecutiveDays = p.LastLogin.Date == DateTime.Today ? Math.Max(1, p.ConsecutiveDays) : p.LastLogin.Date == DateTime.Today.AddDays(-1) ? p.ConsecutiveDays + 1 : 1;
			p.LastLogin = DateTime.Now;
			if (ParseUrlEncoded(F("url_params") ?? "").TryGetValue("campaign_id", out var campaign) || f.TryGetValue("CampaignID", out campaign)) p.Campaign = campaign;
			Leave(p);
			Emit(p, ToLobby(p));
			var session = JObject.FromObject(new
			{
				player_id = p.Id, client_id = p.ClientId, client_token = p.Token, connect_no = p.ConnectNo, consecutive_connect_days = p.ConsecutiveDays,
				pubnub_channel = p.Channel, pubnub_sub_key = BaseUrl + "pubnub", facebook_advertiser_id = (string)null, campaign_id = p.Campaign,
				bonuses = new { sms = new { bonus_chips = 200, bonuses_received = 0, bonuses_left = 0 } },
				ads = new
				{
					offerwall = new { enabled = false },
					interstitials = new { enabled = false, frequency = new { game_finished = 3, table_selected = 3, purchase_cancelled = 0, to_lobby = 0 }, services = new { native = 100 } },
					video = new { enabled = true, frequency = new { to_lobby = 3 }, services = new { unity = 100 } }
				}
			});
			session["game"] = GameResponse(p);
			return Json(session);
		}

		void AddGift(PlayerState to, PlayerState from, int chips)
		{
			int id = nextBonusId++;
			to.Bonuses[id] = chips;
			to.Gifts.Add(new Gift { BonusId = id, Chips = chips, From = from });
		}

		/// <summary>gifts/sent: `to` holds comma-separated facebook uids; a robot friend gifts back at once.</summary>
		int SendGifts(PlayerState p, string to)
		{
			int sent = 0;
			foreach (var uid in (to ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				var friend = players.Values.FirstOrDefault(x => x.FacebookUid == uid);
				if (friend == null || friend == p || (p.NoGiftsUntil.TryGetValue(friend.Id, out var until) && until > DateTime.Now)) continue;
				p.NoGiftsUntil[friend.Id] = DateTime.Now.AddDays(1);
				AddGift(friend, p, 100);
				sent++;
				if (friend.Bot && !(friend.NoGiftsUntil.TryGetValue(p.Id, out var back) && back > DateTime.Now))
				{
					friend.NoGiftsUntil[p.Id] = DateTime.Now.AddDays(1);
					AddGift(p, friend, 100);
				}
			}
			return sent;
		}
		#endregion

		Reply Handle(string path, PlayerState p, Dictionary<string, string> f)
		{
			string F(string k) => f.TryGetValue(k, out var v) ? v : null;
			switch (path)
			{
				case "session/keepalive": return Json(new { keepalive = KeepAlive });
				case "session/logout":
				case "session/logout_from_device":
					tokens.Remove(p.Token);
					p.Token = null;
					if (path.EndsWith("device")) p.DeviceUid = null;
					return Json(new { status = "logged_out" });
				case "configuration/player":
					if (F("first_name") != null)
					{
						if (F("first_name").Trim().Length == 0 || F("first_name").Length > 30) return Error(400, "Invalid first_name");
						p.FirstName = F("first_name").Trim();
					}
					if (F("last_name") != null) p.LastName = F("last_name").Trim();
					if (F("picture_url") != null) p.PictureUrl = F("picture_url");
					if (F("cloudinary_picture_id") != null) p.PictureUrl = BaseUrl + "pictures/cloudinary/" + Uri.EscapeDataString(F("cloudinary_picture_id")) + ".png";
					return Json(new JObject { ["player"] = PlayerJson(p) });
				case "configuration/push_notifications":
					p.PushToken = F("token");
					p.PushId = F("push_id");
					return Json(new { token = p.PushToken, push_id = p.PushId, enabled = !string.IsNullOrEmpty(p.PushToken) });
				case "stores/google/chips": return Json(Store(p));
				case "stores/google/claim_receipt": return Error(422, "Receipt verification failed", new { receipt_valid = false });
				case "leaderboard": return Json(Leaderboard(F("page") ?? "today"));
				case "gifts": return Gifts(p);
				case "friends": return Json(Friends(p));
				case "gifts/sent": return Json(new { sent = SendGifts(p, F("to")) });
				case "gifts/fetch": return Json(new { gifts_count = p.Gifts.Count });
			}
			var msgs = GameAction(path.Substring(5), p, f, out var error);
			if (error != null) return error;
			msgs.AddRange(Advance(p, path == "game/state" || path == "game/sync_with_opponent"));
			Emit(p, msgs.ToArray());
			return Json(GameResponse(p));
		}
	}
}
