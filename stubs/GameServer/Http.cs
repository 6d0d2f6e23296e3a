// The game server stand-in (not the real server): the HTTP paths of HTTPAPI. GET reads the query string, POST a
// WWW form (application/x-www-form-urlencoded or multipart/form-data). A reply is JSON; a refusal is an HTTP error
// status with {"error":..}, which the client's WWW reports as www.error. To serve a path: write a method
// (Request) -> JToken and add it to Paths, or name it after the path's first part (e.g. players for players/{id})
// in a partial file of Http; Request.Path holds the whole path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp.Server;

namespace GameServer
{
    public class Request
    {
        public readonly Dictionary<string, string> Fields = new Dictionary<string, string>();
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public string Note = "";   // what the log line says about it
        public string Path = "";   // the whole path, without the slashes around it

        public string this[string key]
        {
            get { string v; return Fields.TryGetValue(key, out v) ? v : null; }
        }
    }

    public static partial class Http
    {
        static readonly Dictionary<string, Func<Request, JToken>> Paths = new Dictionary<string, Func<Request, JToken>>
        {
            { "config", Config },
            { "parameters", Parameters },
            { "v", Version },
            { "check_device", CheckDevice },
            { "pre_guest_register", PreGuestRegister },
            { "guest_register", GuestRegister },
            { "fb_register", FbRegister },
        };

        // a 1x1 PNG, for every avatar_url the stand-in hands out (avatar/<size>/<user id>.png)
        static readonly byte[] AvatarPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAQAAAC1HAwCAAAAC0lEQVR42mNkYAAAAAYAAjCB0C8AAAAASUVORK5CYII=");

        public static void Serve(HttpRequestEventArgs e)
        {
            var http = e.Request;
            string path = http.Url.AbsolutePath.Trim('/');
            int status = 200;
            byte[] body;
            string contentType = "application/json; charset=utf-8";
            string note = "";
            lock (ServerState.Sync)
            {
                try
                {
                    var request = new Request { Path = path };
                    ParseUrlEncoded(http.Url.Query.TrimStart('?'), request);
                    if (http.HttpMethod == "POST")
                        ParseBody(http.ContentType, ReadAll(http.InputStream), request);

                    Func<Request, JToken> handler;
                    if (ServerState.FailingPaths.Contains(path.Split('/')[0]))
                        throw new Refusal("unavailable", null, 503);
                    if (path.StartsWith("avatar/"))
                    {
                        body = AvatarPng;
                        contentType = "image/png";
                    }
                    else if (Paths.TryGetValue(path, out handler) || (handler = Named(path)) != null)
                    {
                        body = Encoding.UTF8.GetBytes(handler(request).ToString(Formatting.None));
                        note = request.Note;
                    }
                    else
                    {
                        throw new Refusal("not_found", null, 404);
                    }
                }
                catch (Refusal r)
                {
                    status = r.Status;
                    var error = new JObject { ["error"] = r.Error };
                    if (r.Data != null)
                        error["data"] = r.Data;
                    body = Encoding.UTF8.GetBytes(error.ToString(Formatting.None));
                    note = " error " + r.Error;
                }
            }
            Program.Log("http " + http.HttpMethod + " " + path + note + (status != 200 ? " (" + status + ")" : ""));

            var response = e.Response;
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        static Func<Request, JToken> Named(string path)
        {
            var m = typeof(Http).GetMethod(path.Split('/')[0], System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new[] { typeof(Request) }, null);
            if (m == null)
                return null;
            return r =>
            {
                try { return (JToken)m.Invoke(null, new object[] { r }); }
                catch (System.Reflection.TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
            };
        }

        // ---- paths ----

        // GET config[?id=] -> {maintenance, ssl_enabled, host, port, total_user_count, show_count} (LaunchManager.PortReceived)
        static JToken Config(Request r)
        {
            r.Note = ServerState.Maintenance ? " maintenance" : "";
            return new JObject
            {
                ["maintenance"] = ServerState.Maintenance,
                ["ssl_enabled"] = false,
                ["host"] = "127.0.0.1",
                ["port"] = ServerState.Port,
                ["total_user_count"] = ServerState.Players.Count,
                ["show_count"] = false,
            };
        }

        // GET parameters?locale= -> MConfig's keys (times in ms, periods in seconds)
        static JToken Parameters(Request r)
        {
            return new JObject
            {
                ["set_trump_time"] = 15000,
                ["asset_bundle_version"] = 1,
                ["bid_time"] = 15000,
                ["play_time"] = 15000,
                ["penalty_ratio"] = 50,
                ["privacy_url"] = "http://127.0.0.1:" + ServerState.Port + "/privacy",
                ["terms_url"] = "http://127.0.0.1:" + ServerState.Port + "/terms",
                ["game_rules_url"] = "http://127.0.0.1:" + ServerState.Port + "/rules",
                ["contact_mail"] = "support@gamestudio.example",
                ["group_gifts"] = false,
                ["nickname_update_period"] = 86400,
                ["avatar_upload_period"] = 86400,
                ["daily_active_session_limit"] = 20,
                ["min_level_for_private_chat"] = 1,
                ["min_level_for_table_chat"] = 1,
                ["banner_video_timeout"] = 60,
                ["commission"] = 10,
                ["max_level_to_see_cards_without_being_vip"] = 5,
            };
        }

        // GET v?p=&v= -> {status:"ok"|"update", url}
        static JToken Version(Request r)
        {
            r.Note = " p=" + r["p"] + " v=" + r["v"] + (ServerState.UpdateRequired ? " -> update" : " -> ok");
            return new JObject
            {
                ["status"] = ServerState.UpdateRequired ? "update" : "ok",
                ["url"] = "http://127.0.0.1:" + ServerState.Port + "/store",
            };
        }

        // POST check_device {device_id, ad_id} -> {status:"new_device"} or {status:"existing_device", data:{credential1, credential2}}
        static JToken CheckDevice(Request r)
        {
            Player p = ServerState.GuestOfDevice(r["device_id"]);
            if (p == null)
            {
                r.Note = " new_device";
                return new JObject { ["status"] = "new_device" };
            }
            r.Note = " existing_device user " + p.Id + " (" + p.Name + ")";
            return new JObject
            {
                ["status"] = "existing_device",
                ["data"] = new JObject { ["credential1"] = p.Credential1, ["credential2"] = p.Credential2 },
            };
        }

        // POST pre_guest_register {register:"guest"} -> {id}
        static JToken PreGuestRegister(Request r)
        {
            string id = ServerState.NewToken();
            ServerState.PendingGuestIds.Add(id);
            return new JObject { ["id"] = id };
        }

        // POST guest_register {id, name, token, locale, platform, device_id, ad_id} -> {data:{access_code}}
        static JToken GuestRegister(Request r)
        {
            string id = r["id"];
            string name = (r["name"] ?? "").Trim();
            if (id == null || !ServerState.PendingGuestIds.Contains(id))
                throw new Refusal("invalid_id");
            if (name.Length == 0)
                throw new Refusal("invalid_name");
            ServerState.PendingGuestIds.Remove(id);

            Player p = ServerState.NewPlayer("guest", name);
            p.Credential1 = id;
            p.Credential2 = ServerState.NewToken();
            p.DeviceId = r["device_id"];
            p.Country = r["locale"] == "tr" ? "TR" : "US";
            r.Note = " " + name + " -> user " + p.Id;
            return new JObject { ["data"] = new JObject { ["access_code"] = p.Credential2 } };
        }

        // POST fb_register {access_token, platform, device_id, ad_id, profile: the Facebook /me JSON} -> {status, data:{user_id}}
        static JToken FbRegister(Request r)
        {
            JObject me;
            try { me = JObject.Parse(r["profile"] ?? ""); }
            catch (JsonException) { throw new Refusal("invalid_profile"); }
            string fbId = me.Value<string>("id");
            if (string.IsNullOrEmpty(fbId))
                throw new Refusal("invalid_profile");

            Player p = ServerState.ByCredentials("fb", fbId, null);
            string status = "existing_user";
            if (p == null)
            {
                string name = (me.Value<string>("name") ?? "").Trim();
                p = ServerState.NewPlayer("fb", name.Length > 0 ? name : "Player" + fbId);
                p.Credential1 = fbId;
                p.FbId = fbId;
                p.Country = "US";
                status = "new_user";
            }
            p.Credential2 = r["access_token"];
            p.DeviceId = r["device_id"];
            r.Note = " " + fbId + " (" + p.Name + ") -> " + status + " user " + p.Id;
            return new JObject { ["status"] = status, ["data"] = new JObject { ["user_id"] = p.Id } };
        }

        // ---- forms ----

        static byte[] ReadAll(Stream s)
        {
            if (s == null) return new byte[0];
            var buffer = new MemoryStream();
            s.CopyTo(buffer);
            return buffer.ToArray();
        }

        static void ParseBody(string contentType, byte[] body, Request request)
        {
            contentType = contentType ?? "";
            int b = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && b >= 0)
                ParseMultipart(body, contentType.Substring(b + 9).Split(';')[0].Trim('"', ' '), request);
            else
                ParseUrlEncoded(Encoding.UTF8.GetString(body), request);
        }

        static void ParseUrlEncoded(string text, Request request)
        {
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = Decode(eq < 0 ? pair : pair.Substring(0, eq));
                request.Fields[key] = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
            }
        }

        static string Decode(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        // Latin-1 keeps each byte as one char, so file parts survive; text parts are then read as UTF-8.
        static void ParseMultipart(byte[] body, string boundary, Request request)
        {
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            string text = latin1.GetString(body);
            foreach (string part in text.Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0) continue;
                string headers = part.Substring(0, headerEnd);
                string content = part.Substring(headerEnd + 4);
                if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);

                string name = HeaderParam(headers, "name");
                if (name == null) continue;
                byte[] bytes = latin1.GetBytes(content);
                if (HeaderParam(headers, "filename") != null)
                    request.Files[name] = bytes;
                else
                    request.Fields[name] = Encoding.UTF8.GetString(bytes);
            }
        }

        // name="x" (as Unity's WWWForm writes it) or name=x
        static string HeaderParam(string headers, string param)
        {
            foreach (string piece in headers.Split(';', '\r', '\n'))
            {
                string p = piece.Trim();
                if (p.StartsWith(param + "=", StringComparison.OrdinalIgnoreCase))
                    return p.Substring(param.Length + 1).Trim('"');
            }
            return null;
        }
    }
}
