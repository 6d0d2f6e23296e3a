// Stand-in for Facebook.Unity (Facebook SDK): sign-in is not rebuilt. Init succeeds, sign-in succeeds at once
// with one fixed local test user (id from SPADES_FB_USER, default "fb-test-user"), and the Graph API answers
// that user's profile and empty lists. Results come through the callback before the call returns.
using System;
using System.Collections.Generic;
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

        /// <summary>"me" answers the signed-in user's profile; any other path (friends...) an empty "data" list.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            if (callback == null) return;
            if (!IsLoggedIn)
            {
                callback(new Result("not logged in"));
                return;
            }
            string path = (query ?? "").Split('?')[0].Trim('/');
            JObject raw;
            if (path == "me")
            {
                var id = AccessToken.CurrentAccessToken.UserId;
                raw = new JObject
                {
                    ["id"] = id,
                    ["name"] = "Test User " + id,
                    ["first_name"] = "Test",
                    ["last_name"] = "User",
                    ["email"] = id + "@example.com"
                };
            }
            else raw = new JObject { ["data"] = new JArray() };
            callback(new Result(raw));
        }

        /// <summary>There is nobody to invite: the request answers as cancelled.</summary>
        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds,
            int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            callback?.Invoke(new Result(new JObject { ["cancelled"] = true }));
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
