// The game server stand-in (not the real server): the gift catalogue (HTTP items, GiftPanel) in the keys of
// MItemCategory / MItem, and the game parameters as the other parts of the server read them.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static partial class Http
    {
        // GET items -> [{type, items: [MItem]}]
        static JToken items(Request r)
        {
            return ServerState.GiftCatalogue;
        }

        /// A value of the parameters reply (MConfig), e.g. penalty_ratio, commission, bid_time (ms).
        public static int Param(string key)
        {
            return Parameters(new Request()).Value<int>(key);
        }
    }

    public static partial class ServerState
    {
        static JObject Gift(int id, string category, string costType, int cost, bool vip = false)
        {
            return new JObject
            {
                ["id"] = id, ["title"] = "kItem" + id, ["cost_type"] = costType, ["cost"] = cost, ["category_type"] = category,
                ["expirable"] = false, ["upgradeable"] = false, ["wearable"] = false, ["is_presentable"] = true, ["is_vip"] = vip,
                ["img_url"] = "http://127.0.0.1:" + Port + "/avatar/items/" + id + ".png",
            };
        }

        /// Four categories of five gifts (ids 1..20, texts kItem<id>); the luxury ones are for VIPs.
        public static JArray GiftCatalogue { get { return new JArray(
            new JObject { ["type"] = "drink", ["items"] = new JArray(Enumerable.Range(1, 5).Select(i => Gift(i, "drink", "coin", 100 * i))) },
            new JObject { ["type"] = "food", ["items"] = new JArray(Enumerable.Range(6, 5).Select(i => Gift(i, "food", "coin", 200 * (i - 5)))) },
            new JObject { ["type"] = "flirt", ["items"] = new JArray(Enumerable.Range(11, 5).Select(i => Gift(i, "flirt", "gem", i - 10))) },
            new JObject { ["type"] = "luxury", ["items"] = new JArray(Enumerable.Range(16, 5).Select(i => Gift(i, "luxury", "gem", 5 * (i - 15), true))) }); } }

        public static JObject GiftItem(int id)
        {
            return GiftCatalogue.SelectMany(c => c["items"]).Cast<JObject>().FirstOrDefault(i => i.Value<int>("id") == id);
        }
    }
}
