/*
 * Builds canned server responses in memory and serializes them to JSON, keyed by request URL.
 * urlRequestToJsonString matches the exact URL, picks a getter and serializes its object with type
 * names embedded, so the reader can rebuild the concrete classes. Getters and builders create new
 * objects on every call, so times such as expiry and refill moments are relative to the call.
 * Larger payloads are composed from smaller builders: login and the lobby responses reuse Game,
 * LobbyState and Player, and the lobby pulls in the offer, the contest and the ten-table list.
 */
using System;
using System.Collections.Generic;
using Ionic.Zlib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using GamecoreFriendsSTR;


public static class Responses {
    
    static Dictionary<string, int> uj;
    
    //Created this object to keep JsonSerializerSettings so JSON can be deserialized and serialized along with the type
    static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
        TypeNameHandling = TypeNameHandling.All
    };
    
    /// <summary>
    /// Shared by Player, LastWinner and the login result, so all three report the same player id.
    /// </summary>
    static readonly int LOCAL_PLAYER_ID = 859;
    static readonly string LOCAL_CLIENT_ID = "w2uBsg5tQZvvECQ9LjI-sd2tdY-263DNu5ai7ZlvvhsJ";
    
    
    //The response is written as JSON by serializing with the Object.
    public static string urlRequestToJsonString(string url) {
        string responseString = null;
        object responseJsonObjectToSerialize = null;

        // Matching is exact string comparison, so case, query text and any trailing slash must
        // match a case label. All four leaderboard pages return the same board.
        switch (url) {

            case "https://staging.server.example/api/v1/configuration":
                responseJsonObjectToSerialize = config;
                break;
            
            case "https://staging.server.example/api/v1/session/login":
                responseJsonObjectToSerialize = login;
                break;
            
            case "https://staging.server.example/api/v1/game/invite_random":
                responseJsonObjectToSerialize = invite;
                break;

            case "https://staging.server.example/api/v1/game/forfeit_and_lobby":
                responseJsonObjectToSerialize = ForfeitAndLobby;
                break;
            
            case "https://staging.server.example/api/v1/gifts":
                responseJsonObjectToSerialize = GiftsObjects;
                break;

            case "https://staging.server.example/api/v1/leaderboard?page=today":
            case "https://staging.server.example/api/v1/leaderboard?page=yesterday":
            case "https://staging.server.example/api/v1/leaderboard?page=weekly":
            case "https://staging.server.example/api/v1/leaderboard?page=all_time":
                responseJsonObjectToSerialize = Leaderboard;
                break;

            case "https://staging.server.example/api/v1/stores/google/chips":
                responseJsonObjectToSerialize = StoreProductObject;
                break;


            // Unknown URLs leave the object null, which Newtonsoft.Json serializes as the text
            // null instead of throwing.
            default:
                break;
        }
        //settings object added here
        responseString = JsonConvert.SerializeObject(responseJsonObjectToSerialize, settings);

        return responseString;

    }
    
    /// <summary>
    /// A wait state for the local player with no opponent and a sync interval of 10. Its recouple
    /// time is ten seconds after the read, and it is wrapped as the only message of a Game.
    /// </summary>
    public static Game invite {
        get {
            State_Wait state_Wait = new State_Wait();

            // Every state and popup builder sets type to its own class name through typeof, so
            // renaming a class changes this value.
            state_Wait.type = typeof(State_Wait).Name;
            state_Wait.kind = "state";
            state_Wait.state = "wait";
            state_Wait.player = Player;
            state_Wait.opponent = null;
            state_Wait.sync_interval = 10;
            state_Wait.recouple_at = DateTime.Now.AddSeconds(10);
            state_Wait.state_no = 5076;

            return Game(state_Wait);
        }
    }
    
    public static ConfigurationData config {
        get {
            // Each nested container is created here before any of its fields is assigned below.
            ConfigurationData configData = new ConfigurationData();
            configData.analytics = new AnalyticsData();
            configData.facebook = new FacebookData();
            configData.game = new GameData();
            configData.pubnub = new PubnubData();
            configData.assets = new AssetsData();
            configData.texts = new TextData();
            configData.texts.facebook = new FacebookText();
            configData.texts.facebook.app_requests = new FacebookAppRequest();
            configData.texts.facebook.app_requests.gift = new FacebookAppRequestGift();
            configData.texts.facebook.share = new FacebookAppRequestShare();
            configData.texts.facebook.share.weekly_contest_result = new FacebookAppRequestShareWeeklyContestResult();

            configData.analytics.url = "https://staging.server.example/logs/player_log";
            configData.facebook.app_id = "YOUR_FACEBOOK_APP_ID";

            configData.facebook.initial_permissions = new string[2];
            configData.facebook.initial_permissions[0] = "email";
            configData.facebook.initial_permissions[1] = "user_friends";

            configData.pubnub.sub_key = "YOUR_PUBNUB_SUB_KEY";

            configData.game.action_retry_timeout = 4;
            configData.game.auto_move_timeout = 2;
            configData.game.request_timeout = 8;
            
            configData.texts.facebook.app_requests.gift.message = "I have sent you some free chips on Five-O Poker!";
            configData.texts.facebook.app_requests.gift.title = "Free Gift";
            configData.texts.facebook.share.weekly_contest_result.caption = "I finished Five-O weekly contest at %{position} place!";
            configData.texts.facebook.share.weekly_contest_result.description =
                "Heads-up poker in a new format that is conquering the world of poker - Can you beat your friends 5 hands in a row? Join now and get a special sign up bonus!";
            configData.texts.facebook.share.weekly_contest_result.picture = "https://www.server.example/images/share/weekly_contest.png";

            configData.assets.assets_url = "https://assets.server.example/";

            // The assets configuration is a JSON document held as a string, so it serializes as
            // one escaped string value, not as nested objects.
            configData.assets.configuration2 = "{\n"+
                "\"assetBundlesPath\": \"AssetBundles/AssetBundles_\",\n" +
                "\"clientAssetsVersion\": {\n" +
                "\"2.0.0\": 50,\n" +
                "\"2.0.1\": 54,\n" +
                "\"2.0.2\": 55,\n" +
                "\"2.0.3\": 56,\n" +
                "\"2.0.4\": 66,\n" +
                "\"2.0.5\": 69\n" +
            "}\n" +
        "}";
            return configData;
        }
    }

    public static SessionLogin login {
        
        get {
            SessionLogin loginResult = new SessionLogin();
            loginResult.player_id = LOCAL_PLAYER_ID;
            loginResult.client_id = LOCAL_CLIENT_ID;
            loginResult.client_token = "YOUR_CLIENT_TOKEN";
            loginResult.connect_no = 473;
            loginResult.consecutive_connect_days = 1;
            loginResult.pubnub_channel = "UbcSm0nJo8A_ssuNd5PZPDkia-JCP4bu-u_Oh_iA-1vY";
            loginResult.pubnub_sub_key = "YOUR_PUBNUB_SUB_KEY";
            loginResult.facebook_advertiser_id = null;
            // Bonus, ads and their nested frequency and services objects are each created just
            // before their fields are assigned.
            loginResult.bonuses = new Bonus();
            loginResult.bonuses.sms = new BonusSms();
            loginResult.bonuses.sms.bonus_chips = 200;
            loginResult.bonuses.sms.bonuses_received = 0;
            loginResult.bonuses.sms.bonuses_left = 50;
            loginResult.ads = new Ads();
            loginResult.ads.interstitials = new Interstitials();
            loginResult.ads.interstitials.enabled = true;
            loginResult.ads.interstitials.frequency = new Frequency();
            loginResult.ads.interstitials.frequency.game_finished = 3;
            loginResult.ads.interstitials.frequency.purchase_cancelled = 0;
            loginResult.ads.interstitials.frequency.table_selected = 3;
            loginResult.ads.interstitials.services = new Services();
            loginResult.ads.interstitials.services.admob = 0;
            loginResult.ads.interstitials.services.facebook = 0;
            loginResult.ads.interstitials.services.native = 100;
            loginResult.ads.offerwall = new Offerwall();
            loginResult.ads.offerwall.enabled = true;
            loginResult.ads.video = new Video();
            loginResult.ads.video.enabled = true;
            // Video gets its own new Frequency object, separate from the interstitial one, with
            // only to_lobby set.
            loginResult.ads.video.frequency = new Frequency();
            loginResult.ads.video.frequency.to_lobby = 1;
            loginResult.ads.video.services = new Services();
            loginResult.ads.video.services.ad_colony = 0;
            loginResult.ads.video.services.vungle = 100;
            // The login game carries five messages in this order: offer popup, promotion popup,
            // lobby state, ask-friends popup and level bonus popup.
            loginResult.game = Game(GetOfferPopup(),Promotion(),LobbyState(),AskFriends(),LevelBonus());

            return loginResult;
        }
    }

    /// <summary>
    /// A Game holding a single lobby state, returned for the forfeit-and-lobby URL.
    /// </summary>
    static Game ForfeitAndLobby {
        get {
            return Game(LobbyState());
        }
    }

    /// <summary>
    /// One package of 2000 chips at price 10, with priceWithCurrency holding the same figure as
    /// text.
    /// </summary>
    static StoreProducts StoreProductObject {
        get {
            StoreProducts packageData = new StoreProducts();

            var package1 = new Package();
            package1.chips = 2000;
            package1.hd_product_id = "null";
            package1.price = 10;
            package1.product_url = null;
            package1.product_id = "dummy.packge.1";
            package1.priceWithCurrency = "10";


            packageData.packages = new[] { package1 };


            return packageData;
        }
    }

    /// <summary>
    /// Callers can pass any number of messages; they land in data in argument order, and a call
    /// with none gives an empty array. keepalive is set to 40 here.
    /// </summary>
    static Game Game(params ServiceClientMessage[] clientMessages) {
        Game game = new Game
        {
            keepalive = 40,
            data = clientMessages
        };

        return game;
    }

    /// <summary>
    /// The lobby refill is due five seconds after the call, and the wait period 4*60*60 evaluates
    /// to 14400. sync_interval is null here, while the wait state uses 10.
    /// </summary>
    static State_Lobby LobbyState() {
        State_Lobby Lobby = new State_Lobby();

        Lobby.type = typeof(State_Lobby).Name;
        Lobby.kind = "state";
        Lobby.state = "lobby";
        Lobby.refill_at = DateTime.Now.AddSeconds(5);
        Lobby.refill_wait_period = 4*60*60;
        Lobby.offer = GetOffer();
        Lobby.sync_interval = null;
        Lobby.state_no = 5075;
        Lobby.player = Player;
        Lobby.contest = GetContest();
        Lobby.tables = GetTables();

        return Lobby;

    }

    /// <summary>
    /// Twenty ranked players are built in a loop: entry i has position i+1, chips 10000-i*100 and
    /// level 100-i. The first has 10000 chips at level 100 and the twentieth 8100 chips at level
    /// 81.
    /// </summary>
    static Leaderboard Leaderboard {
        get {
            Leaderboard leaderboard = new Leaderboard();
            int playerCount = 20;

            leaderboard.players = new LeaderboardPlayer[playerCount];

            for (int i = 0; i < playerCount; i++) {
                leaderboard.players[i] = new LeaderboardPlayer();

                // Chips and position are set on both the entry and its nested player, so either
                // field reads the same value.
                leaderboard.players[i].chips = 10000-i*100;
                leaderboard.players[i].position = i+1;
                leaderboard.players[i].player = new Player();
                leaderboard.players[i].player.chips = 10000-i*100;
                leaderboard.players[i].player.first_name = "Player"+(i + 1);
                leaderboard.players[i].player.position = i + 1;
                leaderboard.players[i].player.level = new Level();
                leaderboard.players[i].player.level.level_no = 100-i;

                leaderboard.players[i].player.picture_url = "https://photos.example/images/profile-main.jpg";
            }

            return leaderboard;
        }
    }

    /// <summary>
    /// Two player gifts of 100 and 250 chips, both with null no_gifts_until, plus one admin gift of
    /// 300 chips.
    /// </summary>
    static Gifts GiftsObjects {
        get {
            var gifts = new Gifts();
            gifts.gifts = new Gift[2];
            gifts.gifts[0] = new Gift();
            gifts.gifts[0].chips = 100;
            gifts.gifts[0].no_gifts_until = null;
            gifts.gifts[0].from = new Player();
            gifts.gifts[0].from.name = "Sample the tester";
            gifts.gifts[0].from.picture_url = "https://photos.example/images/profile-main.jpg";
            gifts.gifts[0].from.facebook_uid = "fbTester1";

            gifts.gifts[1] = new Gift();
            gifts.gifts[1].chips = 250;
            gifts.gifts[1].no_gifts_until = null;
            gifts.gifts[1].from = new Player();
            gifts.gifts[1].from.name = "Doe tester";
            gifts.gifts[1].from.picture_url = "http://free-images.gatag.net/images/l201111230000.jpg";
            gifts.gifts[1].from.facebook_uid = "fbTester2";

            gifts.admin_gifts = new AdminGift[1];
            gifts.admin_gifts[0] = new AdminGift();
            gifts.admin_gifts[0].chips = 300;
            gifts.admin_gifts[0].from = new Player();
            gifts.admin_gifts[0].from.name = "Admin";
            gifts.admin_gifts[0].from.picture_url = "https://fbcdn-photos-g-a.akamaihd.net/hphotos-ak-xpa1/t39.2081-0/p50x50/851558_597574943614395_111170332_n.png";

            
            return gifts;
        }
    }

    /// <summary>
    /// The lobby offer is 100 chips expiring 120 seconds after the call.
    /// </summary>
    static Offer GetOffer() {
        Offer offer = new Offer
        {
            chips = 100,
            expires_at = DateTime.Now.AddSeconds(120),
            image = "http://www.joomlack.fr/images/demos/demo2/on-top-of-earth.jpg"
        };
        return offer;
    }

    static Tables GetTables() {
        return new Tables() {
            ng = GetNGTables()
        };
    }
		
    /// <summary>
    /// Ten tables in order ng1 to ng10, numbered 101 to 110. Only the first two are enabled and
    /// unlocked; the rest are disabled and locked with a not_enabled_because reason.
    /// </summary>
    static TableNG[] GetNGTables() {
        return new List<TableNG>{
            ng1,
            ng2,
            ng3,
            ng4,
            ng5,
            ng6,
            ng7,
            ng8,
            ng9,
            ng10
        }.ToArray();
    }
	
    /// <summary>
    /// The entry table is enabled and unlocked. Its minimum chips of 100 sit below its stake of
    /// 1000, whereas the other tables set the two equal.
    /// </summary>
    static TableNG ng1 {
        
        get {
            TableNG table = new TableNG();
            table.asset_id = "tablewildwest";
            table.enabled = true;
            table.locked = false;
            table.minimum_chips = 100;
            table.minimum_level_no = 1;
            table.name = "ng01";
            table.stake = 1000;
            table.table_no = 101;
				
            return table;
        }
    }
	
    /// <summary>
    /// The second open table, and the only one of the ten that sets betting.
    /// </summary>
    static TableNG ng2 {
        
        get {
            TableNG table = new TableNG();
            table.asset_id = "tablepirates";
            table.enabled = true;
            table.locked = false;
            table.minimum_chips = 2000;
            table.minimum_level_no = 1;
            table.name = "ng02";
            table.stake = 2000;
            table.table_no = 102;
            table.betting = true;
				
            return table;
        }
    }

    /// <summary>
    /// The first locked table. ng3 to ng8 share this shape with reason level, differing only in
    /// asset, name, number and a stake equal to minimum chips.
    /// </summary>
    static TableNG ng3 {
        
        get {
            TableNG table = new TableNG();
            table.asset_id = "tableprison";
            table.enabled = false;
            table.locked = true;
            table.minimum_chips = 3000;
            table.minimum_level_no = 1;
            table.name = "ng03";
            table.stake = 3000;
            table.table_no = 103;
            table.not_enabled_because = "level";
				
            return table;
        }
    }
	
    static TableNG ng4 {
        
        get {
            TableNG table = new TableNG();
            table.asset_id = "tabledisco";
            table.enabled = false;
            table.locked = true;
            table.minimum_chips = 4500;
            table.minimum_level_no = 1;
            table.name = "ng04";
            table.stake = 4500;
            table.table_no = 104;
            table.not_enabled_because = "level";
				
            return table;
        }
    }
	
    static TableNG ng5 {
        
        get {
            TableNG table = new TableNG();
            table.asset_id = "tablemafia";
            table.enabled = false;
            table.locked = true;
            table.minimum_chips = 5500;
            table.minimum_level_no = 1;
            table.name = "ng05";
            table.stake = 5500;
            table.table_no = 105;
            table.not_enabled_because = "level";
				
            return table;
        }
    }
	
    static TableNG ng6 {
        
        get {
            TableNG table = new TableNG();
            table.asset_id = "tablebeach";
            table.enabled = false;
            table.locked = true;
            table.minimum_chips = 6500;
            table.minimum_level_no = 1;
            table.name = "ng06";
            table.stake = 6500;
            table.table_no = 106;
            table.not_enabled_because = "level";
				
            return table;
        }
    }
	
    static TableNG ng7 {
        
        get {
            TableNG table = new TableNG();
            table.asset_id = "tabledictators";
            table.enabled = false;
            table.locked = true;
            table.minimum_chips = 7500;
            table.minimum_level_no = 1;
            table.name = "ng07";
            table.stake = 7500;
            table.table_no = 107;
            table.not_enabled_because = "level";
				
            return table;
        }
    }
	
    static TableNG ng8 {
        
        get {
            TableNG table = new TableNG();
            table.asset_id = "tablevegas";
            table.enabled = false;
            table.locked = true;
            table.minimum_chips = 8500;
            table.minimum_level_no = 1;
            table.name = "ng08";
            table.stake = 8500;
            table.table_no = 108;
            table.not_enabled_because = "level";
				
            return table;
        }
    }
	
    /// <summary>
    /// ng9 and ng10 give coming_soon as the reason instead of level.
    /// </summary>
    static TableNG ng9 {
        
        get {
            TableNG table = new TableNG();
            table.asset_id = "tablepokerlegends";
            table.enabled = false;
            table.locked = true;
            table.minimum_chips = 9500;
            table.minimum_level_no = 1;
            table.name = "ng09";
            table.stake = 9500;
            table.table_no = 109;
            table.not_enabled_because = "coming_soon";
				
            return table;
        }
    }
	
    /// <summary>
    /// The last table, using the asset id default and the highest stake, 10500.
    /// </summary>
    static TableNG ng10 {
        
        get {
            TableNG table = new TableNG();
            table.asset_id = "default";
            table.enabled = false;
            table.locked = true;
            table.minimum_chips = 10500;
            table.minimum_level_no = 1;
            table.name = "ng10";
            table.stake = 10500;
            table.table_no = 110;
            table.not_enabled_because = "coming_soon";
				
            return table;
        }
    }


    /// <summary>
    /// Classic and Pro are the two enabled tiers, numbered 0 and 1, with the same five stakes from
    /// 1500 to 20000. They differ in minimum chips, 100 against 2500.
    /// </summary>
    static Classic GetClassic() {
        Classic tableClassic = new Classic();
        tableClassic.table_no = 0;
        tableClassic.enabled = true;
        tableClassic.minimum_chips = 100;
        tableClassic.minimum_level = "bronze";
        tableClassic.stakes = new int[] { 1500, 2500, 5000, 10000, 20000 };

        return tableClassic;
    }

    static Pro GetPro() {
        Pro tablePro = new Pro();
        tablePro.table_no = 1;
        tablePro.enabled = true;
        tablePro.minimum_chips = 2500;
        tablePro.minimum_level = "bronze";
        tablePro.stakes = new int[] { 1500, 2500, 5000, 10000, 20000 };

        return tablePro;
    }

    /// <summary>
    /// The VIP tiers, numbered 2 and 3, are disabled with reason chips and a 100000 minimum, and
    /// set no stakes.
    /// </summary>
    static Vip_classic GetVip_classic() {
        Vip_classic vip_classic = new Vip_classic();
        vip_classic.table_no = 2;
        vip_classic.enabled = false;
        vip_classic.minimum_chips = 100000;
        vip_classic.minimum_level = "bronze";
        vip_classic.reason = "chips";

        return vip_classic;
    }

    static Vip_pro GetVip_pro() {
        Vip_pro vip_pro = new Vip_pro();
        vip_pro.table_no = 3;
        vip_pro.enabled = false;
        vip_pro.minimum_chips = 100000;
        vip_pro.minimum_level = "bronze";
        vip_pro.reason = "chips";

        return vip_pro;
    }

    /// <summary>
    /// The classic level tiers are numbered 11 to 14 and rise through silver, gold, platinum and
    /// diamond, each disabled with reason level.
    /// </summary>
    static Classic_silver GetClassic_silver() {
        Classic_silver classic_silver = new Classic_silver();
        classic_silver.table_no = 11;
        classic_silver.enabled = false;
        classic_silver.minimum_chips = 20000;
        classic_silver.minimum_level = "silver";
        classic_silver.reason = "level";

        return classic_silver;
    }

    static Classic_gold GetClassic_gold() {
        Classic_gold classic_gold = new Classic_gold();
        classic_gold.table_no = 12;
        classic_gold.enabled = false;
        classic_gold.minimum_chips = 150000;
        classic_gold.minimum_level = "gold";
        classic_gold.reason = "level";

        return classic_gold;
    }

    static Classic_platinum GetClassic_platinum() {
        Classic_platinum classic_platinum = new Classic_platinum();
        classic_platinum.table_no = 13;
        classic_platinum.enabled = false;
        classic_platinum.minimum_chips = 1000000;
        classic_platinum.minimum_level = "platinum";
        classic_platinum.reason = "level";

        return classic_platinum;
    }

    static Classic_diamond GetClassic_diamond() {
        Classic_diamond classic_diamond = new Classic_diamond();
        classic_diamond.table_no = 14;
        classic_diamond.enabled = false;
        classic_diamond.minimum_chips = 15000000;
        classic_diamond.minimum_level = "diamond";
        classic_diamond.reason = "level";

        return classic_diamond;
    }
    /// <summary>
    /// The pro tiers mirror the classic ones as 21 to 24, each needing 1000 more chips than the
    /// classic tier of the same level, for example 21000 against 20000 for silver.
    /// </summary>
    static Pro_silver GetPro_silver() {
        Pro_silver pro_silver = new Pro_silver();
        pro_silver.table_no = 21;
        pro_silver.enabled = false;
        pro_silver.minimum_chips = 21000;
        pro_silver.minimum_level = "silver";
        pro_silver.reason = "level";
        return pro_silver;
    }
    static Pro_gold GetPro_gold() {
        Pro_gold pro_gold = new Pro_gold();
        pro_gold.table_no = 22;
        pro_gold.enabled = false;
        pro_gold.minimum_chips = 151000;
        pro_gold.minimum_level = "gold";
        pro_gold.reason = "level";
        return pro_gold;
    }
    static Pro_platinum GetPro_platinum() {
        Pro_platinum pro_platinum = new Pro_platinum();
        pro_platinum.table_no = 23;
        pro_platinum.enabled = false;
        pro_platinum.minimum_chips = 1001000;
        pro_platinum.minimum_level = "platinum";
        pro_platinum.reason = "level";
        return pro_platinum;
    }
    static Pro_diamond GetPro_diamond() {
        Pro_diamond pro_diamond = new Pro_diamond();
        pro_diamond.table_no = 24;
        pro_diamond.enabled = false;
        pro_diamond.minimum_chips = 15001000;
        pro_diamond.minimum_level = "diamond";
        pro_diamond.reason = "level";

        return pro_diamond;
    }

    /// <summary>
    /// A fresh local player is built on every read, so changing one returned object never shows in
    /// another. It is at level 1 with 0 of 1200 xp and has a win_chips mission at progress 0 of
    /// target 1.
    /// </summary>
    static Player Player {
        get {
            var player = new Player();
            player.id = LOCAL_PLAYER_ID;
            player.name = "Guest Player";
            player.first_name = "Guest";
            player.last_name = "Player";
            player.picture_url = "https://www.server.example/images/banners/banner.jpg";
            player.chips = 35170;
            player.games_won = 129;
            player.games_lost = 150;
            player.fiveo_won = 4;
            player.fiveo_lost = 0;
            player.position = 2;
            player.gifts_count = 2;
            player.credits_paid = 0;
            player.payments_count = 0;

            player.level = new Level();
            player.level.level_no = 1;
            player.level.xp = 0;
            player.level.level_xp = 1200;
            player.level.bonus = 500;

            player.mission = new Mission();
            player.mission.kind = "win_chips";
            player.mission.param = "10000";
            player.mission.target = 1;
            player.mission.bonus = 400;
            player.mission.progress = 0;
        return player;
        }
    }

    /// <summary>
    /// Same id and names as Player but with different chips and record, a null position and a level
    /// with only level_no set.
    /// </summary>
    static Player LastWinner{
        get
        {
            var lastwinner = new Player();
            lastwinner.id = LOCAL_PLAYER_ID;
            lastwinner.name = "Guest Player";
            lastwinner.first_name = "Guest";
            lastwinner.last_name = "Player";
            lastwinner.picture_url = "https://www.server.example/images/banners/banner.jpg";
            lastwinner.chips = 27830;
            lastwinner.games_won = 127;
            lastwinner.games_lost = 145;
            lastwinner.fiveo_won = 4;
            lastwinner.fiveo_lost = 0;
            lastwinner.position = null;
            lastwinner.level = new Level();
            lastwinner.level.level_no = 1;
            
            return lastwinner;
        }
    }

    /// <summary>
    /// The contest ends seven days after the call, and its last winner is built by LastWinner.
    /// </summary>
    static Contest GetContest() {
        Contest contest = new Contest();
        contest.ends_at = DateTime.Now.AddDays(7);
        contest.last_winner_chips = 58500;
        contest.last_winner = Responses.LastWinner;
        return contest;
    }

    /// <summary>
    /// The offer popup's offer lasts 360 seconds, three times the lobby offer's 120. The 1000 chips
    /// are set on both the popup and its offer.
    /// </summary>
    static Popup_Offer GetOfferPopup(){

        Popup_Offer popup_offer = new Popup_Offer();
        popup_offer.type = typeof(Popup_Offer).Name;
        popup_offer.kind = "popup";
        popup_offer.popup = "offer";
        popup_offer.chips = 1000;

        popup_offer.offer = new Offer();
        popup_offer.offer.chips = 1000;
        popup_offer.offer.expires_at = DateTime.Now.AddSeconds(360);
        popup_offer.offer.image = "http://www.joomlack.fr/images/demos/demo2/on-top-of-earth.jpg";

        return popup_offer;
    }

    /// <summary>
    /// Promotion popup with message kind claimed and 1000 chips.
    /// </summary>
    static Popup_Promotion Promotion() {
        return new Popup_Promotion {
            type = typeof(Popup_Promotion).Name,
            kind = "popup",
            popup = "promotion",
            message_kind = "claimed",
            chips = 1000
        };
    }

    /// <summary>
    /// Ask-friends popup with only type, kind and popup name set.
    /// </summary>
    static Popup_AskFriends AskFriends() {
        return new Popup_AskFriends {
            type = typeof(Popup_AskFriends).Name,
            kind = "popup",
            popup = "ask_friends"
        };
    }

    /// <summary>
    /// Invite reminder popup with only type, kind and popup name set.
    /// </summary>
    static Popup_InviteReminder InviteReminder() {
        return new Popup_InviteReminder {
            type = typeof(Popup_InviteReminder).Name,
            kind = "popup",
            popup = "invite_reminder"
        };
    }

    /// <summary>
    /// Popup carrying 10000 chips under the popup name connect_with_facebook.
    /// </summary>
    static Popup_ConnectWithFacebook FacebookConnect() {
        return new Popup_ConnectWithFacebook {
            type = typeof(Popup_ConnectWithFacebook).Name,
            kind = "popup",
            popup = "connect_with_facebook",
            chips = 10000
        };
    }

    /// <summary>
    /// The type is set from the class, like the other samples, so the client reads it as Popup_Level.
    /// </summary>
    static Popup_Level LevelBonus() {
        var popupLevel = new Popup_Level();
        popupLevel.type = typeof(Popup_Level).Name;
        popupLevel.kind = "popup";
        popupLevel.popup = "level_bonus";
        popupLevel.chips = 200;
        popupLevel.level_no = 2;
        // The single unlocked table is a fresh ng3 from its getter, so it keeps ng3's own enabled,
        // locked and reason values.
        popupLevel.unlocked_tables = new TableNG[1];
        popupLevel.unlocked_tables[0] = ng3;

        return popupLevel;
    }

    /// <summary>
    /// An info message, not a popup, with reason other_client. It uses the shared local client id,
    /// so it names the same client as the login result.
    /// </summary>
    static Info_Disconnect InfoDisconnect() {
        return new Info_Disconnect
        {
            type = typeof(Info_Disconnect).Name,
            kind = "info",
            info = "disconnect",
            client_id = LOCAL_CLIENT_ID,
            reason = "other_client"
        };
    }
}
