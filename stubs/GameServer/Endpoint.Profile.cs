// The game server stand-in (not the real server): the WebSocket commands of the profile screens — set_avatar,
// set_nickname, set_private_status — and report.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Endpoint
    {
        // {name} -> SetAvatarResult {name, url}; error avatar_not_found
        void set_avatar(JObject d)
        {
            string name = d.Value<string>("name");
            if (!ServerState.PresetAvatars.Contains(name))
                throw new Refusal("avatar_not_found");
            JObject avatar = ServerState.PresetAvatar(name);
            Me.AvatarUrl = avatar.Value<string>("url");
            _result = " " + name;
            Reply(avatar);
        }

        // {nickname} -> SetNickNameResult {nickname, nick_updated_at}; errors invalid_nickname (empty or too long),
        // nickname_period (within nickname_update_period of the last change; data: the current one)
        void set_nickname(JObject d)
        {
            string nickname = (d.Value<string>("nickname") ?? "").Trim();
            _note += " " + nickname;
            if (nickname.Length == 0 || nickname.Length > ServerState.NicknameMaxLength)
                throw new Refusal("invalid_nickname");
            long now = ServerState.Now();
            if (now - Me.NicknameUpdatedAt < Http.Period("nickname_update_period"))
                throw new Refusal("nickname_period", new JObject { ["nickname"] = Me.Name, ["nick_updated_at"] = Me.NicknameUpdatedAt });
            Me.Name = nickname;
            Me.NicknameUpdatedAt = now;
            Reply(new JObject { ["nickname"] = Me.Name, ["nick_updated_at"] = now });
        }

        // {status} -> the new status (bool)
        void set_private_status(JObject d)
        {
            Me.IsPrivate = d.Value<bool>("status");
            _result = " " + (Me.IsPrivate ? "private" : "public");
            Reply(Me.IsPrivate);
        }

        // {reported_id, type 1..5} -> ok; errors user_not_found, invalid_type, already_reported,
        // report_limit_exceeded (ReportLimit reports in a day)
        void report(JObject d)
        {
            Player other = ServerState.ById(d.Value<string>("reported_id"));
            if (other == null || other == Me)
                throw new Refusal("user_not_found");
            int type = d.Value<int?>("type") ?? 0;
            _note += " user " + other.Id + " type " + type;
            if (type < 1 || type > 5)
                throw new Refusal("invalid_type");
            if (Me.ReportedIds.Contains(other.Id))
                throw new Refusal("already_reported");
            long now = ServerState.Now();
            if (Me.ReportTimes.Count(t => now - t < 86400) >= ServerState.ReportLimit)
                throw new Refusal("report_limit_exceeded");
            Me.ReportedIds.Add(other.Id);
            Me.ReportTimes.Add(now);
            Reply(null);
        }
    }
}
