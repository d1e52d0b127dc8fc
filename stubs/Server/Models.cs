// Stand-in for the game's server: server-side state (players, tables, gifts, live-message channels).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
	public sealed class RecordedRequest
	{
		public string Method { get; init; }
		public string Path { get; init; }
		public string Query { get; init; }
		public string Body { get; init; }
		public IReadOnlyDictionary<string, string> Fields { get; init; }
		public DateTime Time { get; init; }
		public override string ToString() => Method + " " + Path + (string.IsNullOrEmpty(Query) ? "" : "?" + Query);
	}

	sealed class TableDef
	{
		public int No, Stake, MinLevel;
		public string Name, Asset;
		public bool Betting, Turbo;
		public int MinChips => Stake;

		static TableDef T(int no, string asset, int stake, int level, bool betting = false, bool turbo = false) =>
			new TableDef { No = no, Name = "ng" + (no - 100).ToString("00"), Asset = asset, Stake = stake, MinLevel = level, Betting = betting, Turbo = turbo };

		public static readonly TableDef[] All =
		{
			T(101, "tablewildwest", 100, 1), T(102, "tablepirates", 250, 1, true), T(103, "tableprison", 500, 2),
			T(104, "tabledisco", 1000, 3, true), T(105, "tablemafia", 2500, 4), T(106, "tablebeach", 5000, 5, true),
			T(107, "tabledictators", 10000, 7, false, true), T(108, "tablevegas", 25000, 9, true), T(109, "tablepokerlegends", 50000, 12, true, true)
		};
	}

	sealed class PlayerState
	{
		public int Id;
		public bool Bot;
		public string Key, DeviceUid, FacebookUid, FirstName = "Guest", LastName = "", PictureUrl;
		public int Chips = 2000, Level = 1, Xp, Won, Lost, SweepsWon, SweepsLost, WinsSinceBonus, MissionProgress;
		public string Token, ClientId, Channel, Campaign, PushToken, PushId;
		public int ConnectNo, ConsecutiveDays;
		public DateTime LastLogin;
		public int StateNo;
		public JObject LastState;
		public string Mode = "lobby";
		public readonly List<Envelope> Outbox = new List<Envelope>();
		public readonly Dictionary<int, int> Bonuses = new Dictionary<int, int>();
		public readonly List<Gift> Gifts = new List<Gift>();
		public readonly Dictionary<int, DateTime> NoGiftsUntil = new Dictionary<int, DateTime>();
		public readonly HashSet<string> Promos = new HashSet<string>();
		public readonly Dictionary<DateTime, int> WonByDay = new Dictionary<DateTime, int>();
		public bool Reviewed;
		public GameTable Game;
		public TableDef WaitTable;
		public DateTime MatchAt;
		public int LastOpponent;
		public DateTime RefillAt = DateTime.Now.AddSeconds(GameServer.RefillPeriodSeconds);
		public JObject Offer;

		public int WonIn(DateTime from, DateTime to)
		{
			int sum = 0;
			foreach (var kv in WonByDay) if (kv.Key >= from && kv.Key < to) sum += kv.Value;
			return sum;
		}
	}

	/// <summary>A message for a player: states may be sent again (the client drops repeats by state_no); popups and infos once.
	/// Handed: sent on the live channel, not yet known to be read.</summary>
	sealed class Envelope
	{
		public JObject Msg;
		public bool State, Delivered, Handed;
	}

	sealed class Gift
	{
		public int BonusId, Chips;
		public PlayerState From;
	}

	sealed class Channel
	{
		public int Last = 1, Polls;
		public readonly List<(int Seq, List<Envelope> Items)> Groups = new List<(int, List<Envelope>)>();
	}
}
