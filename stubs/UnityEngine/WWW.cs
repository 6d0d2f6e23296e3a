// Stand-in for UnityEngine.WWW, WWWForm and ThreadPriority (Unity engine): real HTTP through HttpClient. The request
// starts in the constructor and finishes on another thread; a coroutine that yields the WWW resumes once isDone.
// A form is posted as multipart/form-data when it holds binary data, else as application/x-www-form-urlencoded.
// The Facebook Graph API (https://graph.facebook.com/...) is the Facebook stand-in's: it answers, not the network.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum ThreadPriority { Low, Normal }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        byte[] data = new byte[0];
        string failure;
        Texture2D image;
        readonly string url;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            const string graph = "https://graph.facebook.com/";
            if (url != null && url.StartsWith(graph))
            {
                var answer = Facebook.Unity.FB.Graph(url.Substring(graph.Length));
                if (answer == null) failure = "400 Bad Request";
                else data = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
                done = true;
                return;
            }
            Task.Run(() => Fetch(url, form));
        }

        async Task Fetch(string url, WWWForm form)
        {
            try
            {
                var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (form != null) request.Content = form.Content();
                using (var response = await client.SendAsync(request, cancel.Token).ConfigureAwait(false))
                {
                    data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                while (e.InnerException != null) e = e.InnerException;
                failure = e is TaskCanceledException ? "Request timeout" : e.Message;
            }
            finally { done = true; }
        }

        public bool isDone { get { return done; } }
        public override bool keepWaiting { get { return !done; } }
        /// <summary>
        /// Stored and never read here. In Unity it sets the priority of background work such as
        /// decompression.
        /// </summary>
        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;

        /// <summary>Null on success; else the status ("404 Not Found") or what went wrong.</summary>
        public string error { get { return done ? failure : null; } }
        public byte[] bytes { get { return done ? data : new byte[0]; } }

        public string text
        {
            get
            {
                var b = bytes;
                bool bom = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF;
                return bom ? Encoding.UTF8.GetString(b, 3, b.Length - 3) : Encoding.UTF8.GetString(b);
            }
        }

        public Texture2D texture
        {
            get
            {
                if (image == null && done)
                {
                    // named after the file it came from (http://host/avatar/4/avatar_2.png: avatar_2), so a screen shows which
                    string file = (url ?? "").Split('?')[0];
                    file = file.Substring(file.LastIndexOf('/') + 1);
                    image = new Texture2D(2, 2) { name = file.Contains(".") ? file.Substring(0, file.LastIndexOf('.')) : file };
                    image.LoadImage(bytes);
                }
                return image ?? new Texture2D(2, 2);
            }
        }

        public void Dispose() { cancel.Cancel(); }

        /// <summary>Escapes a string for a URL: letters, digits and "-_.~" stay, a space becomes "+", the rest %XX (UTF-8).</summary>
        public static string EscapeURL(string s)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s ?? ""))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~') sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }

    public class WWWForm
    {
        sealed class Part
        {
            public string name, value, fileName, mimeType;
            public byte[] data;
        }

        readonly List<Part> parts = new List<Part>();

        public void AddField(string fieldName, string value) { parts.Add(new Part { name = fieldName, value = value ?? "" }); }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            parts.Add(new Part { name = fieldName, data = contents ?? new byte[0], fileName = fileName ?? "file.dat", mimeType = mimeType ?? "application/octet-stream" });
        }

        internal HttpContent Content()
        {
            if (parts.TrueForAll(p => p.data == null))
            {
                var body = string.Join("&", parts.ConvertAll(p => WWW.EscapeURL(p.name) + "=" + WWW.EscapeURL(p.value)));
                return new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded");
            }
            string boundary = Guid.NewGuid().ToString("N");
            var multipart = new MultipartFormDataContent(boundary);
            foreach (var parameter in multipart.Headers.ContentType.Parameters)
                if (parameter.Name == "boundary") parameter.Value = boundary; // unquoted, as Unity sends it
            foreach (var p in parts)
            {
                HttpContent content;
                if (p.data == null) content = new StringContent(p.value, Encoding.UTF8, "text/plain");
                else
                {
                    content = new ByteArrayContent(p.data);
                    content.Headers.ContentType = new MediaTypeHeaderValue(p.mimeType);
                }
                content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                {
                    Name = "\"" + p.name + "\"",
                    FileName = p.data == null ? null : "\"" + p.fileName + "\""
                };
                multipart.Add(content);
            }
            return multipart;
        }
    }
}
