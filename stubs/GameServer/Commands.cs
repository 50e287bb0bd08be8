// Stand-in for the game's server: the state (players, leaderboard, catalogue) and one
// handler per command the game posts. Replies follow the classes in src/Client.cs and
// src/GenericJson.cs; "status" is "200" on success, otherwise one of the statuses the callers name:
//   310 token refused (every command that needs a player), 311 free-gem claims used up,
//   320 not enough gems / stock, lapsed (no) subscription on score upload, campaign not available,
//   330 already claimed / owned / chest limit reached, 201 telco already linked,
//   400 bad request, 401 secure request refused (undecryptable code or bad hash),
//   402 carrier billing unpaid, 404 unknown command.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Stubs.GameServer
{
    public sealed partial class GameServer
    {
        sealed class Item
        {
            public int Id; public string Name; public string Category; public int Cost;
            public bool PowerUp => Category == PowerUpCategory;
        }

        sealed class Player
        {
            public int Id; public string Token; public string Name; public bool NameUpdated;
            public int Credits; public readonly HashSet<int> Owned = new HashSet<int>();
            public readonly Dictionary<string, int> Equipped = new Dictionary<string, int>();
            public readonly Dictionary<int, int> PowerUps = new Dictionary<int, int>();
            public bool Telco; public string Msisdn = ""; public string FacebookId = ""; public bool FbRewardClaimed;
            public int FreeClaims; public int Best; public long BestOrder; public int ScoreId;
            public string FirebaseId = ""; public readonly HashSet<string> Campaigns = new HashSet<string>();
            public DateTime LastDaily = DateTime.MinValue;
            public int ChestOpens; public DateTime ChestDay = DateTime.MinValue; public int ChestToday;
        }

        const string PowerUpCategory = "POWERUP";
        const int StartCredits = 10, FreeClaimLimit = 5, FbReward = 10, DailyGems = 2;
        const int ChestCost = 1, ChestsPerDay = 10, ReviveCost = 1;
        static readonly int[] ChestPrizes = { 3, 0, 1, 5, 0, 10 };

        // JSON keys of EquipmentShopData, one per Variables.EquipmentType (HAIRBAND, UNIFORM, SOCKS, SHOES).
        static readonly string[] EquipmentKeys = { "HEADBAND", "JERSEY", "SOCKS", "SHOES" };
        static readonly string[] EquipmentNouns = { "Headband", "Jersey", "Socks", "Shoes" };
        static readonly string[] Styles = { "Classic", "Red", "Blue", "Green", "Gold", "Black", "Neon" };
        static readonly int[] Prices = { 0, 5, 10, 15, 20, 30, 50 };

        readonly List<Item> catalogue = new List<Item>();
        readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
        readonly List<string> logs = new List<string>();
        int nextUserId = 101, nextScoreId = 1;
        long scoreOrder;

        /// <summary>
        /// Catalogue: equipment ids 1001-1028 (seven per type, in EquipmentType order, the first of
        /// each free and owned by everyone), power-ups 1029-1032 (HEADSTART, SAFETYGEAR, MAGNETBOOST,
        /// ENERGYDRINK). The players are read from the state file when there is one; else a few
        /// subscribed players seed the leaderboard.
        /// </summary>
        void Seed()
        {
            int id = 1001;
            for (int t = 0; t < EquipmentKeys.Length; t++)
                for (int s = 0; s < Styles.Length; s++)
                    catalogue.Add(new Item { Id = id++, Name = Styles[s] + " " + EquipmentNouns[t], Category = EquipmentKeys[t], Cost = Prices[s] });
            catalogue.Add(new Item { Id = 1029, Name = "Head Start", Category = PowerUpCategory, Cost = 3 });
            catalogue.Add(new Item { Id = 1030, Name = "Safety Gear", Category = PowerUpCategory, Cost = 3 });
            catalogue.Add(new Item { Id = 1031, Name = "Magnet Boost", Category = PowerUpCategory, Cost = 2 });
            catalogue.Add(new Item { Id = 1032, Name = "Energy Drink", Category = PowerUpCategory, Cost = 2 });
            if (Load()) return;

            var seeds = new[] { ("Striker Sam", 5200), ("Ayu Goal", 4100), ("Kicker Ken", 3050), ("Lina Dash", 1800), ("Bolt Bakar", 950) };
            int seedId = 1;
            foreach (var (name, score) in seeds)
            {
                var p = NewPlayer(seedId++);
                p.Name = name; p.NameUpdated = true; p.Telco = true; p.Msisdn = "6011" + p.Id.ToString("D7");
                Record(p, score);
            }
        }

        Player NewPlayer(int id)
        {
            var p = new Player { Id = id, Token = RandomHex(16), Name = "Player" + id, Credits = StartCredits };
            foreach (var item in catalogue)
            {
                if (item.PowerUp) p.PowerUps[item.Id] = 0;
                else if (item.Cost == 0) { p.Owned.Add(item.Id); p.Equipped[item.Category] = item.Id; }
            }
            players[p.Token] = p;
            return p;
        }

        void Record(Player p, int score)
        {
            if (score <= p.Best) return;
            p.Best = score; p.BestOrder = ++scoreOrder; p.ScoreId = nextScoreId++;
        }

        object Handle(Dictionary<string, string> f)
        {
            string c = Get(f, "c");
            if (c.Length == 0 && f.ContainsKey("campaign_id")) return Campaign(f);
            switch (c)
            {
                case "get_game_info": return GameInfo(f);
                case "do_register_temp": return Account(NewPlayer(nextUserId++), "200", false, true);
                case "do_login_token": return LoginToken(f);
                case "do_link_telco": return LinkTelco(f);
                case "do_link_fb": return LinkFb(f);
                case "do_update_profile": return UpdateProfile(f);
                case "get_leaderboard": return Leaderboard(f);
                case "do_upload_score": return UploadScore(f);
                case "get_shop_item": return Shop(f);
                case "do_buy_item": return BuyItem(f);
                case "do_use_item": return UseItem(f);
                case "do_get_free_credit": return FreeCredit(f);
                case "do_get_fb_credit": return FbCredit(f);
                case "do_open_chest": return OpenChest(f);
                case "do_charge": return Charge(f);
                case "do_retry": return Retry(f);
                case "do_link_firebase": return LinkFirebase(f);
                case "do_logging": return Logging(f);
                default: return Fail("404", "Unknown command: " + c);
            }
        }

        Player Who(Dictionary<string, string> f) => players.TryGetValue(Get(f, "token"), out var p) ? p : null;

        static object Refused() => Fail("310", "Invalid token.");

        List<object> PowerUpList(Player p) => catalogue.Where(i => i.PowerUp)
            .Select(i => (object)new { item_id = i.Id, name = i.Name, category = i.Category, cost = i.Cost, balance = p.PowerUps[i.Id] }).ToList();

        /// <summary>LoginJSON (or RegistrationJSON, without is_telco_link) carrying fresh q, v and link.</summary>
        object Account(Player p, string status, bool dailyGem, bool registration = false)
        {
            string password = RandomHex(12);
            var data = new Dictionary<string, object>
            {
                ["user_id"] = p.Id, ["refer_id"] = 0, ["name"] = p.Name, ["email"] = "", ["credit"] = p.Credits,
                ["credit_free"] = 0, ["facebook_id"] = p.FacebookId, ["mphone"] = p.Msisdn,
                ["name_updated"] = p.NameUpdated ? "Y" : "N", ["account_status"] = p.Telco ? "A" : "T",
                ["powerup"] = PowerUpList(p), ["credit_claimed"] = p.FreeClaims, ["score"] = p.Best,
                ["q"] = UrlB64(KeyZip(password)), ["v"] = UrlB64(Encoding.UTF8.GetBytes(password)),
                ["link"] = UrlB64(Encoding.UTF8.GetBytes(Url + "/upload")), ["mobile_web"] = Url + "/web",
                ["daily_gem"] = dailyGem, ["token"] = p.Token,
            };
            if (!registration) data["is_telco_link"] = p.Telco ? "Y" : "N";
            if (!registration) data["firebase_id"] = p.FirebaseId;
            string description = status == "201" ? "You have already subscribed to this service." : "Success";
            return new { status, result = "success", description, data };
        }

        object GameInfo(Dictionary<string, string> f) => Ok(new
        {
            game_id = Int(f, "game_id", 5), title = "League of Strikers", msisdn = "",
            android_appstore_url = "market://details?id=com.melrevex.leagueofstrikers",
            ios_appstore_url = "https://apps.apple.example/league-of-strikers",
            android_version = GameVersion, ios_version = GameVersion, mobile_web = Url + "/web",
        });

        /// <summary>Logs in by token; the first login of a day adds the daily gems and says so.</summary>
        object LoginToken(Dictionary<string, string> f)
        {
            var p = Who(f);
            if (p == null) return Refused();
            bool daily = p.LastDaily != DateTime.Today;
            if (daily) { p.LastDaily = DateTime.Today; p.Credits += DailyGems; }
            return Account(p, "200", daily);
        }

        /// <summary>Subscribes the player through the telco: 200 the first time, 201 when already linked.</summary>
        object LinkTelco(Dictionary<string, string> f)
        {
            var p = Who(f);
            if (p == null) return Refused();
            if (p.Telco) return Account(p, "201", false);
            p.Telco = true;
            p.Msisdn = "6012" + p.Id.ToString("D7");
            return Account(p, "200", false);
        }

        /// <summary>Links the Facebook id derived from the access token to the player.</summary>
        object LinkFb(Dictionary<string, string> f)
        {
            var p = Who(f);
            if (p == null) return Refused();
            string access = Get(f, "access_token");
            if (access.Length == 0) return Fail("400", "Facebook access token missing.");
            p.FacebookId = FacebookId(access);
            return Account(p, "200", false);
        }

        static string FacebookId(string accessToken) =>
            "10" + (BitConverter.ToUInt64(Convert.FromHexString(Sha256Hex(accessToken).Substring(0, 16))) % 10000000000000UL).ToString("D13");

        object UpdateProfile(Dictionary<string, string> f)
        {
            var p = Who(f);
            if (p == null) return Refused();
            string name = Get(f, "name").Trim();
            if (name.Length < 3 || name.Length > 20) return Fail("400", "Name must be 3 to 20 characters.");
            p.Name = name;
            p.NameUpdated = true;
            return Ok(null, "Name updated.");
        }

        /// <summary>Subscribed players with a score, best first (earlier first on a tie), ten a page.</summary>
        object Leaderboard(Dictionary<string, string> f)
        {
            var p = Who(f);
            if (p == null) return Refused();
            var board = players.Values.Where(x => x.Telco && x.Best > 0).OrderByDescending(x => x.Best).ThenBy(x => x.BestOrder).ToList();
            int page = Math.Max(1, Int(f, "page", 1));
            var rows = board.Skip((page - 1) * 10).Take(10).Select((x, i) => new
            {
                rownumber = ((page - 1) * 10 + i + 1).ToString(), score_id = x.ScoreId, total = x.Best.ToString(), name = x.Name,
            }).ToList();
            int rank = board.IndexOf(p);
            object user = rank < 0 ? null : new { name = p.Name, total = p.Best, rank = (rank + 1).ToString() };
            return Ok(new { total = board.Count, total_page = Math.Max(1, (board.Count + 9) / 10), data = rows, user_data = user });
        }

        /// <summary>Secure: code = "total=S&amp;level=L", hash over token, total, game_id, device_model.</summary>
        object UploadScore(Dictionary<string, string> f)
        {
            var p = Who(f);
            if (p == null) return Refused();
            var plain = Secure(f, "token", "total", "game_id", "device_model");
            if (plain == null) return Fail("401", "Invalid secure request.");
            if (!int.TryParse(Get(plain, "total"), out int total) || total < 0) return Fail("400", "Invalid score.");
            if (!p.Telco) return Fail("320", "Your subscription has expired.");
            Record(p, total);
            return Ok(null, "Score uploaded.");
        }

        object Shop(Dictionary<string, string> f)
        {
            var p = Who(f);
            if (p == null) return Refused();
            var item = new Dictionary<string, object>();
            foreach (string key in EquipmentKeys)
                item[key] = catalogue.Where(i => i.Category == key).Select(i => new
                {
                    item_id = i.Id, name = i.Name, category = i.Category, cost = i.Cost,
                    is_purchased = p.Owned.Contains(i.Id) ? "Y" : "N",
                    is_equipped = p.Equipped.TryGetValue(key, out int e) && e == i.Id ? "Y" : "N",
                }).ToList();
            return Ok(new { item, powerup = PowerUpList(p) });
        }

        /// <summary>
        /// Secure: code = "item_id=N", hash over token, item_id, game_id, device_model. Replies as
        /// GearPurchaseJSON, with data on failures too (the equipment shop reads data.item_name then).
        /// </summary>
        object BuyItem(Dictionary<string, string> f)
        {
            var p = Who(f);
            Item item = null;
            object Reply(string status, string description) => new
            {
                status, result = status == "200" ? "success" : "failed", description,
                data = new { credit_balance = p?.Credits ?? 0, item_name = item?.Name ?? "", category = item?.Category ?? "" },
            };
            if (p == null) return Reply("310", "Invalid token.");
            var plain = Secure(f, "token", "item_id", "game_id", "device_model");
            if (plain == null) return Reply("401", "Invalid secure request.");
            item = catalogue.FirstOrDefault(i => i.Id == Int(plain, "item_id", -1));
            if (item == null) return Reply("400", "Unknown item.");
            if (!item.PowerUp && p.Owned.Contains(item.Id)) return Reply("330", "You already own this item.");
            if (p.Credits < item.Cost) return Reply("320", "Insufficient gems.");
            p.Credits -= item.Cost;
            if (item.PowerUp) p.PowerUps[item.Id]++;
            else { p.Owned.Add(item.Id); p.Equipped[item.Category] = item.Id; }
            return Reply("200", "Purchase successful.");
        }

        object UseItem(Dictionary<string, string> f)
        {
            var p = Who(f);
            if (p == null) return Refused();
            int id = Int(f, "item_id", -1);
            if (!p.PowerUps.TryGetValue(id, out int balance)) return Fail("400", "Unknown power-up.");
            if (balance < 1) return Fail("320", "Insufficient stock.");
            p.PowerUps[id] = balance - 1;
            return Ok();
        }

        /// <summary>One gem per share, five claims at most.</summary>
        object FreeCredit(Dictionary<string, string> f)
        {
            var p = Who(f);
            if (p == null) return Refused();
            if (p.FreeClaims >= FreeClaimLimit) return Fail("311", "You have claimed all of your free gems.");
            p.FreeClaims++;
            p.Credits++;
            return Ok();
        }

        /// <summary>The Facebook link reward, once per player; data.credit is the new balance.</summary>
        object FbCredit(Dictionary<string, string> f)
        {
            var p = Who(f);
            if (p == null) return Refused();
            string access = Get(f, "access_token");
            if (access.Length == 0) return Fail("400", "Facebook access token missing.");
            if (p.FbRewardClaimed) return Fail("330", "Facebook reward already claimed.");
            p.FbRewardClaimed = true;
            if (p.FacebookId.Length == 0) p.FacebookId = FacebookId(access);
            p.Credits += FbReward;
            return Ok(new { credit = p.Credits });
        }

        /// <summary>Costs one gem; prizes come in a fixed rotation per player; ten chests a day.</summary>
        object OpenChest(Dictionary<string, string> f)
        {
            var p = Who(f);
            if (p == null) return Refused();
            if (p.ChestDay != DateTime.Today) { p.ChestDay = DateTime.Today; p.ChestToday = 0; }
            if (p.Credits < ChestCost) return Fail("320", "Sorry, not enough gems.");
            if (p.ChestToday >= ChestsPerDay) return Fail("330", "No more chests today.");
            int prize = ChestPrizes[p.ChestOpens % ChestPrizes.Length];
            p.ChestOpens++;
            p.ChestToday++;
            p.Credits += prize - ChestCost;
            return Ok(new
            {
                message = prize > 0 ? "You won " + prize + " gems!" : "Better luck next time!",
                image = prize > 0 ? Url + "/prize/gem_" + prize + ".png" : "",
                credit_balance = p.Credits,
            });
        }

        /// <summary>
        /// Carrier billing for package_id "N_name" (N gems). Unpaid (402) unless BillingPays is set;
        /// replies as InAppPurchaseJson with data.credit, the balance.
        /// </summary>
        object Charge(Dictionary<string, string> f)
        {
            var p = Who(f);
            if (p == null) return Refused();
            string package = Get(f, "package_id");
            string digits = new string(package.TakeWhile(char.IsDigit).ToArray());
            if (!int.TryParse(digits, out int gems) || gems <= 0) return Fail("400", "Unknown package: " + package);
            if (!BillingPays)
                return new { status = "402", result = "failed", description = "Payment was not completed by the carrier.", data = new { credit = p.Credits } };
            p.Credits += gems;
            return Ok(new { credit = p.Credits }, "Purchase successful.");
        }

        /// <summary>Revive for one gem (ReviveJSON); when code/hash are sent (code = "level=N") they are checked.</summary>
        object Retry(Dictionary<string, string> f)
        {
            var p = Who(f);
            if (p == null) return Refused();
            if (f.ContainsKey("code") && Secure(f, "token", "level", "game_id", "device_model") == null)
                return Fail("401", "Invalid secure request.");
            if (p.Credits < ReviveCost) return Fail("320", "Insufficient gems.");
            p.Credits -= ReviveCost;
            return Ok(new { credit = p.Credits });
        }

        object LinkFirebase(Dictionary<string, string> f)
        {
            var p = Who(f);
            if (p == null) return Refused();
            string id = Get(f, "firebase_id");
            if (id.Length == 0) return Fail("400", "Firebase id missing.");
            p.FirebaseId = id;
            return Ok();
        }

        /// <summary>The push campaign post-back (no "c"): each campaign counts once per player.</summary>
        object Campaign(Dictionary<string, string> f)
        {
            var p = Who(f);
            if (p == null) return Refused();
            string id = Get(f, "campaign_id").Trim();
            if (id.Length == 0) return Fail("320", "Campaign not available.");
            if (!p.Campaigns.Add(id)) return Fail("330", "Campaign already claimed.");
            return Ok();
        }

        object Logging(Dictionary<string, string> f)
        {
            logs.Add(Get(f, "data"));
            if (logs.Count > 1000) logs.RemoveAt(0);
            return Ok();
        }
    }
}
