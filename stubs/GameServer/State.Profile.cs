// The game server stand-in (not the real server): what the profile screens change about a player — the avatar
// (a preset or an uploaded photo), the nickname, the privacy switch — and the reports players file on each other.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Player
    {
        public string AvatarUrl;                                                // null: the avatar the player started with
        public int AvatarUploads;
        public readonly HashSet<string> ReportedIds = new HashSet<string>();   // players this one has reported
        public readonly List<long> ReportTimes = new List<long>();
    }

    public static partial class ServerState
    {
        public const int NicknameMaxLength = 15;
        /// Reports one player may file in a day.
        public const int ReportLimit = 3;
        public static readonly string[] PresetAvatars = Enumerable.Range(1, 8).Select(i => "avatar_" + i).ToArray();

        /// Every image URL the stand-in hands out is under avatar/, which serves a blank PNG.
        public static string ImageUrl(string file)
        {
            return "http://127.0.0.1:" + Port + "/avatar/" + file;
        }

        /// MAvatar {name, url}
        public static JObject PresetAvatar(string name)
        {
            return new JObject { ["name"] = name, ["url"] = ImageUrl("4/" + name + ".png") };
        }

        /// The card theme a player has before choosing one (MItem's keys).
        public static JObject DefaultCard()
        {
            return new JObject
            {
                ["id"] = 1, ["title"] = "kItem1", ["cost_type"] = "coin", ["cost"] = 0, ["category_type"] = "card",
                ["expirable"] = false, ["upgradeable"] = false, ["wearable"] = true, ["is_vip"] = false,
                ["img_url"] = ImageUrl("items/card_1.png"),
            };
        }
    }
}
