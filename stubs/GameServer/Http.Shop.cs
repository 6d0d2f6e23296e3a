// The game server stand-in (not the real server): the shop's catalogue (GET products?user_id=&country=) as
// MShopData reads it. Its image base URLs point at the stand-in, which serves a blank image for them.
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static partial class Http
    {
        // GET products?user_id=&country= -> MShopData {sections, vip_products, item_sections, campaigns, extra}
        static JToken products(Request r)
        {
            Player p = ServerState.ById(r["user_id"]);     // unknown: the campaigns are not filtered for a player
            JObject shop = ServerState.Catalogue(p);
            r.Note = " user " + r["user_id"] + " " + r["country"] + ": " + ((JArray)shop["campaigns"]).Count + " campaigns";
            return shop;
        }
    }
}
