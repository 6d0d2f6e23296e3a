// The game server stand-in (not the real server): the HTTP paths of the community screen — the player list
// (POST community) and the search by nickname (GET search), 48 players (MProfile) a page.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static partial class Http
    {
        static int PageOf(Request r)
        {
            int page;
            if (!int.TryParse(r["page"] ?? "0", out page) || page < 0)
                throw new Refusal("invalid_page");
            return page;
        }

        // POST community {page, online?, vip?, gender?, sort?, order?} -> [MProfile]
        static JToken community(Request r)
        {
            int page = PageOf(r);
            JArray list = ServerState.Page(ServerState.Community(r["online"], r["vip"], r["gender"], r["sort"]), page);
            r.Note = " page " + page + (r["online"] == "true" ? " online" : "") + (r["vip"] == "true" ? " vip" : "")
                + (r["gender"] != null ? " " + r["gender"] : "") + (r["sort"] != null ? " by " + r["sort"] : "") + ": " + list.Count;
            return list;
        }

        // GET search?q=&page= -> [MProfile] whose nickname holds q; error invalid_query for an empty q
        static JToken search(Request r)
        {
            string q = (r["q"] ?? "").Trim();
            if (q.Length == 0)
                throw new Refusal("invalid_query");
            int page = PageOf(r);
            JArray list = ServerState.Page(ServerState.Players.Where(p => (p.Name ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(p => p.Name), page);
            r.Note = " \"" + q + "\" page " + page + ": " + list.Count;
            return list;
        }
    }
}
