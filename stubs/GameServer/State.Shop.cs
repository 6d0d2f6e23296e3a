// The game server stand-in (not the real server): the shop's catalogue (MShopData: coin and gem packs, VIP products,
// items, campaigns, the image base URLs), what a player has bought, and the purchases themselves in the keys of
// MPurchaseData. Prices: "gem" and "coin" are paid from the balance (store_purchase); "iap" is paid at the app store
// and reported with its receipt (iap_purchase). Images are served by the stand-in's blank image path (avatar/...).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Player
    {
        public readonly List<int> Items = new List<int>();                   // items bought (ItemProduct ids)
        public readonly HashSet<string> BoughtCampaigns = new HashSet<string>();
    }

    public static partial class ServerState
    {
        /// Coins one gem buys (convert_gem_to_coin, and the gems a coin shortfall needs).
        public const int CoinsPerGem = 1000;
        public const int BannerReward = 250;
        public static readonly long ShopOpenedAt = Now();
        /// App store transactions already credited (order ids and purchase tokens).
        public static readonly HashSet<string> StoreTransactions = new HashSet<string>();
        /// Off: the catalogue lists no campaign (console: campaigns off).
        public static bool CampaignsOn = true;
        /// Off: the VIP products come with an empty bonus list (console: vip-bonus off).
        public static bool VipBonusOn = true;

        static string ImageBase { get { return "http://127.0.0.1:" + Port + "/avatar/shop/"; } }

        static JObject Pack(string id, string costType, int cost, int amount, string title)
        {
            var p = new JObject { ["id"] = id, ["cost_type"] = costType, ["amount"] = amount, ["title"] = title };
            if (costType != "iap") p["cost"] = cost;
            return p;
        }

        static JObject Vip(string id, string costType, int cost, int amount, string amountType, string title, int bonusCoin)
        {
            var p = new JObject
            {
                ["id"] = id, ["cost_type"] = costType, ["amount"] = amount, ["amount_type"] = amountType, ["title"] = title,
                ["bonuses"] = VipBonusOn ? new JArray(new JObject { ["type"] = "coin", ["amount"] = bonusCoin }) : new JArray(),
            };
            if (costType != "iap") p["cost"] = cost;
            return p;
        }

        static JObject Item(int id, string title, string costType, int cost, bool vip, int levelLimit)
        {
            return new JObject { ["id"] = id.ToString(), ["title"] = title, ["cost_type"] = costType, ["cost"] = cost, ["is_vip"] = vip, ["level_limit"] = levelLimit };
        }

        static JObject Campaign(string id, string productId, string costType, int cost, int discount, long endsIn, params JObject[] contents)
        {
            var c = new JObject
            {
                ["campaign_id"] = id, ["product_id"] = productId, ["cost_type"] = costType, ["discount"] = discount,
                ["ends_at"] = ShopOpenedAt + endsIn, ["img_url"] = ImageBase + "campaign/" + id, ["extra_pot"] = -1,
                ["contents"] = new JArray(contents),
            };
            if (costType != "iap") c["cost"] = cost;
            return c;
        }

        static JObject Content(string type, int amount)
        {
            return new JObject { ["type"] = type, ["amount"] = amount };
        }

        /// The whole catalogue; campaigns as the player sees them (not bought, not ended; p null: not filtered by player).
        public static JObject Catalogue(Player p)
        {
            var campaigns = new[]
            {
                Campaign("camp_coins", "campaign_coins", "gem", 10, 50, 2 * 86400, Content("coin", 30000)),
                Campaign("camp_vip", "campaign_vip", "coin", 5000, 70, 3 * 3600, Content("vip", 7 * 86400), Content("gem", 30)),
                Campaign("camp_gems", "campaign_gems", "iap", 0, 80, 30 * 60, Content("gem", 200), Content("coin", 50000)),
            };
            return new JObject
            {
                ["sections"] = new JArray(
                    new JObject
                    {
                        ["type"] = "coin", ["title"] = "kcCoin",
                        ["products"] = new JArray(
                            Pack("coins_5000", "gem", 5, 5000, "kcCoin"),
                            Pack("coins_20000", "gem", 15, 20000, "kcCoin"),
                            Pack("coins_100000", "gem", 60, 100000, "kcCoin"),
                            Pack("coins_500000", "iap", 0, 500000, "kcCoin")),
                    },
                    new JObject
                    {
                        ["type"] = "gem", ["title"] = "kcGem",
                        ["products"] = new JArray(
                            Pack("gems_50", "iap", 0, 50, "kcGem"),
                            Pack("gems_150", "iap", 0, 150, "kcGem")),
                    }),
                ["vip_products"] = new JArray(
                    Vip("vip_day", "coin", 5000, 1, "d", "kcDaily", 1000),
                    Vip("vip_week", "gem", 15, 1, "w", "kcWeekly", 10000),
                    Vip("vip_month", "gem", 40, 1, "m", "kcMonthly", 50000),
                    Vip("vip_month_iap", "iap", 0, 1, "m", "kcMonthly", 100000)),
                ["item_sections"] = new JArray(
                    new JObject
                    {
                        ["products"] = new JArray(
                            Item(101, "Lucky Card", "gem", 5, false, 0),
                            Item(102, "Golden Cue", "coin", 2000, false, 5),
                            Item(103, "VIP Crown", "gem", 10, true, 0),
                            Item(104, "Silver Lighter", "coin", 1500, false, 0)),
                    }),
                ["campaigns"] = new JArray(campaigns.Where(c => CampaignsOn && (p == null || !p.BoughtCampaigns.Contains(c.Value<string>("campaign_id"))) && c.Value<long>("ends_at") > Now())),
                ["extra"] = new JObject
                {
                    ["img_base_url"] = ImageBase + "img/", ["icon_base_url"] = ImageBase + "icon/",
                    ["best_value"] = "coins_100000", ["most_popular"] = "gems_150",
                },
            };
        }

        /// The shop's console commands (Program): campaigns on|off, vip-bonus on|off.
        public static void ShopCommand(string command, string arg)
        {
            if (command == "campaigns")
                CampaignsOn = arg != "off";
            else
                VipBonusOn = arg != "off";
            Program.Log(command + " " + (arg != "off" ? "on" : "off"));
        }

        /// A product of the catalogue by id: (kind "pack" | "vip" | "item" | "campaign", its JSON, its section type).
        public static Tuple<string, JObject, string> FindProduct(Player p, string productId)
        {
            JObject shop = Catalogue(p);
            foreach (JObject section in shop["sections"])
                foreach (JObject product in section["products"])
                    if (product.Value<string>("id") == productId) return Tuple.Create("pack", product, section.Value<string>("type"));
            foreach (JObject product in shop["vip_products"])
                if (product.Value<string>("id") == productId) return Tuple.Create("vip", product, "vip");
            foreach (JObject section in shop["item_sections"])
                foreach (JObject product in section["products"])
                    if (product.Value<string>("id") == productId) return Tuple.Create("item", product, "item");
            foreach (JObject campaign in shop["campaigns"])
                if (campaign.Value<string>("product_id") == productId) return Tuple.Create("campaign", campaign, "campaign");
            return null;
        }

        /// Gives the player what the product holds and returns MPurchaseData's keys (type, delta, product_id, gem, coin,
        /// delta_gem and delta_coin: the changes since the balances before the purchase...).
        public static JObject Deliver(Player p, Tuple<string, JObject, string> found, string corrId, int gemBefore, int coinBefore)
        {
            JObject product = found.Item2;
            var reply = new JObject { ["type"] = found.Item3, ["product_id"] = product.Value<string>(found.Item1 == "campaign" ? "product_id" : "id") };
            switch (found.Item1)
            {
                case "pack":
                    if (found.Item3 == "gem") p.Gem += product.Value<int>("amount");
                    else p.Coin += product.Value<int>("amount");
                    reply["delta"] = product.Value<int>("amount");
                    break;
                case "vip":
                    int unit = product.Value<string>("amount_type") == "m" ? 30 * 86400 : product.Value<string>("amount_type") == "w" ? 7 * 86400 : 86400;
                    p.VipEndsAt = Math.Max(p.VipEndsAt, Now()) + product.Value<int>("amount") * unit;
                    foreach (JObject bonus in product["bonuses"])
                        if (bonus.Value<string>("type") == "coin") p.Coin += bonus.Value<int>("amount");
                    reply["delta"] = product.Value<int>("amount");
                    reply["vip_ends_at"] = p.VipEndsAt;
                    break;
                case "item":
                    p.Items.Add(int.Parse(product.Value<string>("id")));
                    reply["content"] = new JArray(int.Parse(product.Value<string>("id")));
                    break;
                case "campaign":
                    foreach (JObject content in product["contents"])
                    {
                        if (content.Value<string>("type") == "coin") p.Coin += content.Value<int>("amount");
                        if (content.Value<string>("type") == "gem") p.Gem += content.Value<int>("amount");
                        if (content.Value<string>("type") == "vip") p.VipEndsAt = Math.Max(p.VipEndsAt, Now()) + content.Value<int>("amount");
                    }
                    p.BoughtCampaigns.Add(product.Value<string>("campaign_id"));
                    reply["campaign"] = product;
                    break;
            }
            reply["gem"] = p.Gem;
            reply["coin"] = p.Coin;
            reply["delta_gem"] = Math.Abs(p.Gem - gemBefore);
            reply["delta_coin"] = Math.Abs(p.Coin - coinBefore);
            reply["corr_id"] = corrId;
            return reply;
        }

        /// The data of an insufficient_coin refusal: the gems that would cover the missing coins, when the player has
        /// them (the client then offers a conversion), else null (the client redirects to the shop).
        public static JToken RequiredGem(Player p, int coinsNeeded)
        {
            int missing = coinsNeeded - p.Coin;
            if (missing <= 0) return null;
            int gems = (missing + CoinsPerGem - 1) / CoinsPerGem;
            return gems <= p.Gem ? (JToken)gems : null;
        }
    }
}
