// Stand-in for the game's server: the game/* requests (waiting, matching a robot opponent, moves, bets,
// the end of a game, rematch, bonuses, promotions, offers) and the robot's own timed actions.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
	public sealed partial class GameServer
	{
		List<JObject> GameAction(string action, PlayerState p, Dictionary<string, string> f, out Reply error)
		{
			error = null;
			string F(string k) => f.TryGetValue(k, out var v) ? v : null;
			int I(string k, int d) => int.TryParse(F(k), out var v) ? v : d;
			var g = p.Game;
			bool stale = g != null && f.ContainsKey("step_no") && I("step_no", -1) != g.Step;
			var none = new List<JObject>();
			switch (action)
			{
				case "state":
				case "sync_with_opponent":
					return none;
				case "lobby":
				case "forfeit_and_lobby":
					Leave(p);
					return ToLobby(p).ToList();
				case "forfeit":
					if (p.Mode != "game") return none;
					Forfeit(p);
					return EndGame(p);
				case "invite_random":
				{
					var table = TableDef.All.FirstOrDefault(t => t.Name == F("table"))
						?? TableDef.All.LastOrDefault(t => t.MinChips <= I("stake", 0)) ?? TableDef.All[0];
					if (p.Level < table.MinLevel)
					{
						error = Error(400, "Table " + table.Name + " is locked until level " + table.MinLevel);
						return none;
					}
					Leave(p);
					if (p.Chips < table.MinChips)
						return ToLobby(p).Append(Popup(p, "Popup_NotEnoughChips", new { table = table.Name, minimum_chips = table.MinChips })).ToList();
					p.Mode = "wait";
					p.WaitTable = table;
					p.MatchAt = DateTime.Now.AddSeconds(MatchDelaySeconds);
					return new List<JObject> { WaitState(p) };
				}
				case "recouple_random":
					if (p.Mode == "wait") return new List<JObject> { StartGame(p, p.WaitTable, null) };
					return none;
				case "make_move":
					if (p.Mode != "game" || stale) return none;
					if (!g.Move(0, I("move", -1)))
					{
						error = Error(400, "Invalid move " + F("move") + " at step " + g.Step);
						return none;
					}
					return AfterPlayer(p);
				case "make_bet":
					if (p.Mode != "game" || stale) return none;
					if (!g.Bet(0, Math.Max(0, I("bet", 0))))
					{
						error = Error(400, "No bet expected at step " + g.Step);
						return none;
					}
					return AfterPlayer(p);
				case "player_timeout":
					if (p.Mode != "game" || stale || !g.PlayerToAct) return none;
					if (g.Betting) g.Bet(0, 0);
					else g.Move(0, g.ValidMoves(0)[0]);
					return AfterPlayer(p);
				case "rematch":
					if (p.Mode != "finished" || g == null) return none;
					if (!g.OpponentPresent) return new List<JObject> { Popup(p, "Popup_OpponentOffline") };
					if (p.Chips <= 0) return new List<JObject> { Popup(p, "Popup_NoChips") };
					int ratio = I("ratio", 1);
					return new List<JObject> { StartGame(p, g.Table, ratio > 0 ? ratio : g.SuggestedRatio ?? 1, g.P[1]) };
				case "refill":
					if (DateTime.Now < p.RefillAt) return none;
					if (p.Mode == "lobby") return ToLobby(p).ToList();
					p.Chips += RefillAmount(p.Level);
					p.RefillAt = DateTime.Now.AddSeconds(RefillPeriodSeconds);
					return new List<JObject> { Refresh(p), Popup(p, "Popup_Refill", new { chips = RefillAmount(p.Level) }) };
				case "collect_bonus":
				{
					int id = I("bonus_id", -1);
					if (!p.Bonuses.Remove(id, out int chips)) return none;
					p.Chips += chips;
					p.Gifts.RemoveAll(x => x.BonusId == id);
					return new List<JObject> { Refresh(p) };
				}
				case "bonus":
					if (F("kind") != "review" || p.Reviewed) return none;
					p.Reviewed = true;
					p.Chips += 1000;
					return new List<JObject> { Refresh(p), Popup(p, "Popup_Refill", new { chips = 1000, reason = "review" }) };
				case "claim_promotion":
				{
					string code = F("code") ?? "", kind;
					int chips = 0;
					if (!promotions.TryGetValue(code, out var promo)) kind = "not_found";
					else if (promo.Expired) kind = "expired";
					else if (!p.Promos.Add(code)) kind = "already_claimed";
					else { kind = "claimed"; chips = promo.Chips; p.Chips += chips; }
					return new List<JObject> { Refresh(p), Popup(p, "Popup_Promotion", new { message_kind = kind, chips, code }) };
				}
				case "activate_offer":
					if (p.Offer == null || (DateTime)p.Offer["expires_at"] < DateTime.Now || F("force") == "true" || F("force") == "1")
						p.Offer = JObject.FromObject(new
						{
							chips = 20000 + 5000 * p.Level, price_usd = 4.99, expires_at = DateTime.Now.AddHours(1), image = BaseUrl + "pictures/offer.png",
							product_id = "offer_chips", hd_product_id = "offer_chips_hd"
						});
					return new List<JObject> { Refresh(p), Popup(p, "Popup_Offer", new { chips = (int)p.Offer["chips"], offer = p.Offer }) };
				case "debug_set_chips": p.Chips = I("chips", p.Chips); break;
				case "debug_chips_payment": p.Chips += I("chips", 10000); break;
				case "debug_set_level": p.Level = Math.Max(1, I("level", p.Level)); p.Xp = 0; break;
				case "debug_set_refill_timer": p.RefillAt = DateTime.Now.AddSeconds(I("seconds", 0)); break;
				case "debug_expire_offer": if (p.Offer != null) p.Offer["expires_at"] = DateTime.Now.AddSeconds(-1); break;
				case "debug_make_random_moves":
				{
					if (p.Mode != "game") return none;
					while (!g.Finished)
					{
						if (g.BotToAct) g.BotAct();
						else if (g.Betting) g.Bet(0, 0);
						else g.Move(0, g.ValidMoves(0)[rng.Next(g.ValidMoves(0).Length)]);
					}
					return EndGame(p);
				}
			}
			return new List<JObject> { Refresh(p) };
		}

		PlayerState PickRobot(PlayerState p) => robots.Where(r => r.Id != p.LastOpponent).OrderBy(_ => rng.Next()).First();

		JObject StartGame(PlayerState p, TableDef table, int? ratio, PlayerState robot = null)
		{
			robot ??= PickRobot(p);
			int stake = Math.Max(0, Math.Min(table.Stake * (ratio ?? 1), p.Chips));
			if (robot.Chips < stake * 4) robot.Chips += 100000;
			int first = p.Game == null ? 0 : 1 - p.Game.FirstToMove;
			p.Game = new GameTable(table, stake, p, robot, first, rng, ratio);
			p.Mode = "game";
			p.WaitTable = null;
			p.LastOpponent = robot.Id;
			ScheduleRobot(p);
			return GameOn(p);
		}

		void ScheduleRobot(PlayerState p) => p.Game.BotAt = p.Game.BotToAct ? DateTime.Now.AddSeconds(OpponentDelaySeconds) : (DateTime?)null;

		List<JObject> AfterPlayer(PlayerState p)
		{
			if (p.Game.Finished) return EndGame(p);
			ScheduleRobot(p);
			return new List<JObject> { GameOn(p) };
		}

		/// <summary>What happens by itself: the match after waiting, the robot's moves and bets when due (or at once
		/// with force), its rematch suggestion and its leaving a finished table.</summary>
		List<JObject> Advance(PlayerState p, bool force)
		{
			var msgs = new List<JObject>();
			if (p.Bot) return msgs;
			if (p.Mode == "wait" && (force || DateTime.Now >= p.MatchAt)) msgs.Add(StartGame(p, p.WaitTable, null));
			var g = p.Game;
			while (p.Mode == "game" && g.BotToAct && (force || Due(g.BotAt)))
			{
				g.BotAct();
				if (g.Finished) msgs.AddRange(EndGame(p));
				else { ScheduleRobot(p); msgs.Add(GameOn(p)); }
			}
			if (p.Mode == "finished" && g.OpponentPresent)
			{
				if (g.SuggestedRatio == null && Due(g.BotSuggestAt) && p.Chips >= g.Table.Stake)
				{
					g.SuggestedRatio = 1;
					msgs.Add(Finished(p));
				}
				if (Due(g.BotLeaveAt)) msgs.AddRange(RobotLeaves(p));
			}
			return msgs;
		}

		void Tick()
		{
			foreach (var p in players.Values.ToList())
				if (!p.Bot && p.Token != null) Emit(p, Advance(p, false).ToArray());
		}

		JObject[] RobotLeaves(PlayerState p)
		{
			var g = p.Game;
			if (g == null || !g.Finished || !g.OpponentPresent) return new JObject[0];
			g.OpponentPresent = false;
			return new[] { Message(p, "State_WaitCancelled", "state", new { state = "wait_cancelled", opponent = PlayerJson(g.P[1]) }) };
		}

		void Forfeit(PlayerState p)
		{
			var g = p.Game;
			if (g.Betting) g.ClosedBets = new JObject { ["is_your_bet"] = null, ["last_action"] = "fold", ["last_bet"] = 0, ["call_amount"] = 0, ["raise_amounts"] = new JArray() };
			g.Finish(0);
		}

		/// <summary>Leaving a running game forfeits it; leaving a wait cancels it.</summary>
		void Leave(PlayerState p)
		{
			if (p.Mode == "game")
			{
				Forfeit(p);
				EndGame(p);
			}
			if (p.Mode == "wait") p.Mode = "lobby";
		}

		/// <summary>Stats, xp (a win 25, a loss 10, a forfeit 0), level-ups (Popup_Level with a bonus to collect),
		/// every fifth win, the leaderboard's chips won; then State_GameFinished and its popups.</summary>
		List<JObject> EndGame(PlayerState p)
		{
			var g = p.Game;
			var bot = g.P[1];
			p.Mode = "finished";
			g.BotSuggestAt = DateTime.Now.AddSeconds(RobotRematchSeconds);
			g.BotLeaveAt = DateTime.Now.AddSeconds(RobotLeavesAfterSeconds);
			var popups = new List<JObject>();
			int[] net = new int[2];
			for (int i = 0; i < 2; i++)
				net[i] = (g.Winner == i ? g.Pot : g.Winner < 0 ? (i == 0 ? g.Pot - g.Pot / 2 : g.Pot / 2) : 0) - g.Stake - g.Bets[i];
			foreach (var (who, n) in new[] { (p, net[0]), (bot, net[1]) })
				if (n > 0) who.WonByDay[DateTime.Today] = who.WonByDay.GetValueOrDefault(DateTime.Today) + n;
			if (g.Winner == 0)
			{
				p.Won++; bot.Lost++; p.MissionProgress++;
				if (g.WinningStacks.Length == 5 && !g.Forfeit) { p.SweepsWon++; bot.SweepsLost++; }
				if (++p.WinsSinceBonus >= 5)
				{
					p.WinsSinceBonus = 0;
					p.Chips += 250;
					popups.Add(Popup(p, "Popup_EveryXWins", new { chips = 250, wins = 5 }));
				}
			}
			else if (g.Winner == 1)
			{
				p.Lost++; bot.Won++;
				if (g.WinningStacks.Length == 0 && !g.Forfeit) { p.SweepsLost++; bot.SweepsWon++; }
			}
			if (p.MissionProgress >= 3) { p.MissionProgress = 0; p.Chips += 400; }
			p.Xp += g.Winner == 0 ? 25 : g.Forfeit ? 0 : 10;
			while (p.Xp >= LevelXp(p.Level))
			{
				p.Xp -= LevelXp(p.Level);
				p.Level++;
				int id = nextBonusId++, chips = LevelBonus(p.Level);
				p.Bonuses[id] = chips;
				popups.Add(Popup(p, "Popup_Level", new
				{
					level_no = p.Level, chips, bonus_id = id, refill_amount = RefillAmount(p.Level),
					max_table_stake = TableDef.All.Where(t => t.MinLevel <= p.Level).Max(t => t.Stake),
					unlocked_tables = TableDef.All.Where(t => t.MinLevel == p.Level).Select(t => TableJson(t, p))
				}));
			}
			if (p.Chips < TableDef.All[0].MinChips) popups.Add(Popup(p, "Popup_NoChips"));
			popups.Insert(0, Finished(p));
			return popups;
		}
	}
}
