// The game server stand-in (not the real server): the HTTP paths of the profile screens — a player's profile
// (players/{id}), the preset avatars (avatars/) and the photo upload (update_avatar).
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static partial class Http
    {
        /// A period of MConfig (parameters), in seconds.
        public static long Period(string key)
        {
            return Parameters(new Request()).Value<long>(key);
        }

        /// The player a request's user_id and sk stand for.
        static Player Viewer(Request r)
        {
            Player viewer = ServerState.ById(r["user_id"]);
            if (viewer == null || string.IsNullOrEmpty(r["sk"]))
                throw new Refusal("invalid_session", null, 401);
            return viewer;
        }

        // GET players/{id}?user_id=&sk= -> MProfile (is_friend as the viewer sees it)
        static JToken players(Request r)
        {
            Player viewer = Viewer(r);
            Player p = ServerState.ById(r.Path.Split('/').Skip(1).FirstOrDefault());
            if (p == null)
                throw new Refusal("user_not_found", null, 404);
            r.Note = " user " + p.Id + " (" + p.Name + ") for user " + viewer.Id;
            return p.ProfileFor(viewer);
        }

        // GET avatars/ -> {data: [MAvatar {name, url}]}
        static JToken avatars(Request r)
        {
            return new JObject { ["data"] = new JArray(ServerState.PresetAvatars.Select(ServerState.PresetAvatar)) };
        }

        // POST update_avatar {user_id, sk, avatar: image file} -> {avatar_url}; within avatar_upload_period of the
        // last upload -> {error: "upload_period"} (the client reads "error" in a good reply as a refusal)
        static JToken update_avatar(Request r)
        {
            Player p = Viewer(r);
            byte[] image;
            if (!r.Files.TryGetValue("avatar", out image) || image.Length == 0)
                throw new Refusal("no_image");
            long now = ServerState.Now();
            if (now - p.AvatarUploadedAt < Period("avatar_upload_period"))
            {
                r.Note = " user " + p.Id + " error upload_period";
                return new JObject { ["error"] = "upload_period" };
            }
            p.AvatarUploadedAt = now;
            p.AvatarUrl = ServerState.ImageUrl("4/" + p.Id + "-" + ++p.AvatarUploads + ".png");
            r.Note = " user " + p.Id + " " + image.Length + " bytes";
            return new JObject { ["avatar_url"] = p.AvatarUrl };
        }
    }
}
