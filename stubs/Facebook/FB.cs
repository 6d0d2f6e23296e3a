// Stand-in for Facebook.Unity (Facebook SDK): sign-in is not rebuilt. Init succeeds, sign-in succeeds at once
// with one fixed local test user (id from SPADES_FB_USER, default "fb-test-user"), and the Graph API answers
// that user's profile, the user's friends who play the game (me/friends: SPADES_FB_FRIENDS) and those who don't
// (me/invitable_friends, less its excluded_ids: SPADES_FB_INVITABLE), each setting "id:Name,id:Name", and empty
// lists; a WWW request to https://graph.facebook.com/ is answered here too. The invite dialog (AppRequest) picks
// all the invitable friends. Results come through the callback before the call returns.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        static string UserId
        {
            get
            {
                var id = Environment.GetEnvironmentVariable("SPADES_FB_USER");
                return string.IsNullOrEmpty(id) ? "fb-test-user" : id;
            }
        }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            var id = UserId;
            AccessToken.CurrentAccessToken = new AccessToken("test-token-" + id, id, DateTime.Now.AddDays(60));
            var raw = new JObject
            {
                ["user_id"] = id,
                ["access_token"] = AccessToken.CurrentAccessToken.TokenString,
                ["granted_permissions"] = new JArray(permissions ?? new string[0])
            };
            callback?.Invoke(new Result(raw) { AccessToken = AccessToken.CurrentAccessToken });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>The Graph API's answer to a path and query (me, me/friends, me/invitable_friends; any other path an
        /// empty "data" list), as FB.API and a WWW request to graph.facebook.com get it; null when nobody is signed in.</summary>
        internal static JObject Graph(string query)
        {
            if (!IsLoggedIn) return null;
            string[] parts = (query ?? "").Split('?');
            string path = parts[0].Trim('/');
            if (path == "me")
            {
                var id = AccessToken.CurrentAccessToken.UserId;
                return new JObject
                {
                    ["id"] = id,
                    ["name"] = "Test User " + id,
                    ["first_name"] = "Test",
                    ["last_name"] = "User",
                    ["email"] = id + "@example.com"
                };
            }
            if (path == "me/friends") return new JObject { ["data"] = Friends("SPADES_FB_FRIENDS", new string[0]) };
            if (path == "me/invitable_friends")
            {
                // excluded_ids=['id1','id2'] (as the game writes it)
                string excluded = "";
                foreach (string pair in (parts.Length > 1 ? parts[1] : "").Split('&'))
                    if (pair.StartsWith("excluded_ids=")) excluded = Uri.UnescapeDataString(pair.Substring("excluded_ids=".Length));
                return new JObject { ["data"] = Friends("SPADES_FB_INVITABLE", excluded.Split(new[] { '[', ']', '\'', '"', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)) };
            }
            return new JObject { ["data"] = new JArray() };
        }

        /// <summary>The friends a setting lists ("id:Name,id:Name"), but the excluded ids: [{id, name, picture}].</summary>
        static JArray Friends(string setting, string[] excludedIds)
        {
            var friends = new JArray();
            foreach (string friend in (Environment.GetEnvironmentVariable(setting) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string id = friend.Split(':')[0].Trim();
                if (Array.IndexOf(excludedIds, id) < 0)
                    friends.Add(new JObject { ["id"] = id, ["name"] = friend.Substring(friend.IndexOf(':') + 1).Trim(), ["picture"] = new JObject { ["data"] = new JObject { ["url"] = "" } } });
            }
            return friends;
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            if (callback == null) return;
            JObject raw = Graph(query);
            callback(raw == null ? new Result("not logged in") : new Result(raw));
        }

        /// <summary>The dialog's picks: every invitable friend (none: the request answers as cancelled).</summary>
        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds,
            int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            if (callback == null) return;
            JObject invitable = Graph("me/invitable_friends");
            if (invitable == null)
            {
                callback(new Result("not logged in"));
                return;
            }
            var picks = new JArray(((JArray)invitable["data"]).Select(f => f["id"]));
            callback(new Result(picks.Count == 0 ? new JObject { ["cancelled"] = true } : new JObject { ["request"] = "request-" + DateTime.Now.Ticks, ["to"] = picks }));
        }

        sealed class Result : ILoginResult, IGraphResult, IAppRequestResult
        {
            public Result(JObject raw)
            {
                RawResult = raw.ToString(Formatting.None);
                ResultDictionary = raw.ToObject<Dictionary<string, object>>();
            }

            public Result(string error)
            {
                Error = error;
                RawResult = "";
                ResultDictionary = new Dictionary<string, object>();
            }

            public string Error { get; }
            public bool Cancelled { get { return ResultDictionary.ContainsKey("cancelled"); } }
            public string RawResult { get; }
            public IDictionary<string, object> ResultDictionary { get; }
            public AccessToken AccessToken { get; set; }

            public override string ToString() { return RawResult; }
        }
    }

    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId, DateTime expirationTime)
        {
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }
        public string UserId { get; }
        public DateTime ExpirationTime { get; }
    }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    public interface IShareResult : IResult
    {
    }
}
