// The server's replies as the program takes them in: the real WSAPI connects (through LaunchManager's address, as
// after the config reply) to a small WebSocket server run here, sends its command, and the reply comes back on the
// socket's thread; the frame loop then delivers the notification WSAPI posts with the model it built from the JSON.
// HTTPAPI's requests go to the same server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using APIs;
using CoreManagers;
using Managers;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;
using static SPConstants;

/// <summary>
/// A test fixture for the real WSAPI and HTTPAPI: the constructor starts a loopback HttpServer on a
/// free port, points LaunchManager at it, reconnects WSAPI, and waits until this server has seen
/// the session open. Dispose undoes all of this. Answers and Received are static, so the Session
/// instances the server creates share them with the tests.
/// </summary>
public sealed class SocketServer : IDisposable
{
    /// What the server answers to a command, by its name (a reply message); none: no answer.
    public static readonly ConcurrentDictionary<string, string> Answers = new ConcurrentDictionary<string, string>();
    /// The commands the client sent, as {"name":..,"data":..}.
    public static readonly ConcurrentQueue<JObject> Received = new ConcurrentQueue<JObject>();
    /// <summary>
    /// The session that opened most recently; Push depends on it. It is written on the server's
    /// thread and read on the test thread, which is why it is volatile.
    /// </summary>
    static volatile Session current;

    public class Session : WebSocketBehavior
    {
        protected override void OnOpen() { current = this; }

        protected override void OnMessage(MessageEventArgs e)
        {
            // A client command that is not JSON throws here, and nothing is queued or answered for
            // it.
            var cmd = JObject.Parse(e.Data);
            Received.Enqueue(cmd);
            // The reply is sent on the same session as the command; a command name with no entry
            // in Answers gets no reply at all.
            if (Answers.TryGetValue(cmd.Value<string>("name"), out var answer)) Send(answer);
        }

        public void Push(string message) { Send(message); }
    }

    readonly HttpServer server;
    readonly string host, port;
    readonly bool ssl;

    public SocketServer()
    {
        // Binding to port 0 makes the OS pick a free port. The listener is stopped only to free
        // that port number for the HttpServer below.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int p = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        server = new HttpServer(IPAddress.Loopback, p);
        server.Log.Level = LogLevel.Fatal;
        server.AddWebSocketService<Session>("/endpoint");
        // Any GET, config path included, gets a 404 with a JSON error body.
        // AFailedHttpRequestCallsTheFailureWithTheStatus depends on this.
        server.OnGet += (s, e) =>
        {
            var body = Encoding.UTF8.GetBytes("{\"error\":\"not_found\"}");
            e.Response.StatusCode = 404;
            e.Response.ContentType = "application/json";
            e.Response.ContentLength64 = body.Length;
            e.Response.OutputStream.Write(body, 0, body.Length);
        };
        server.Start();

        // the address as LaunchManager keeps it after the config reply
        var lm = LaunchManager.instance;
        // The current address is saved so that Dispose can put it back.
        host = lm.host; port = lm.port; ssl = lm.sslEnabled;
        lm.host = "127.0.0.1"; lm.port = p.ToString(); lm.sslEnabled = false;

        var ws = WSAPI.instance;
        // An existing connection would still point at the old address, so it is closed first, and
        // the code waits until it is closed before reconnecting.
        if (ws.IsConnected)
        {
            ws.DisconnectFromSocket();
            Frames.Until(() => !ws.IsConnected);
        }
        // Cleared so that the wait below can only end on a session from this connection, not on
        // one left from an earlier fixture.
        current = null;
        try
        {
            ws.ConnectToSocket();
            // Both sides must agree: the client reports it is connected and the server has run
            // OnOpen. After the default 10 s this throws TimeoutException.
            Frames.Until(() => ws.IsConnected && current != null);
        }
        catch
        {
            // An object whose constructor throws is never handed out, so nothing else would call
            // Dispose; the address is restored and the server stopped here before rethrowing.
            Dispose();
            throw;
        }
    }

    /// An event or reply that the server sends by itself.
    public void Push(string message) { current.Push(message); }

    public void Dispose()
    {
        var ws = WSAPI.instance;
        ws.DisconnectFromSocket();
        // The wait is capped at 5 s and a timeout is swallowed, so the address is restored and the
        // server stopped either way.
        try { Frames.Until(() => !ws.IsConnected, 5); } catch (TimeoutException) { }
        // Lets the frame loop run for a few more frames before the address goes back.
        Frames.Run(0.1f);
        var lm = LaunchManager.instance;
        lm.host = host; lm.port = port; lm.sslEnabled = ssl;
        server.Stop();
        // Received is not cleared and keeps every command across tests; Sent picks the latest
        // match.
        Answers.Clear();
    }
}

/// The frame loop as the host runs it, for tests that wait on the network.
public static class Frames
{
    /// <summary>
    /// Checks the condition before each frame, so a condition that is already true returns without
    /// ticking. Each pass advances the engine by 0.02 s and sleeps 10 ms. The deadline is
    /// wall-clock time, not engine time.
    /// </summary>
    public static void Until(Func<bool> condition, int seconds = 10)
    {
        var until = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > until) throw new TimeoutException("condition not met in " + seconds + " s");
            Engine.Tick(0.02f);
            Thread.Sleep(10);
        }
    }

    public static void Run(float seconds)
    {
        // Counts engine time, not wall time: 0.2 s is roughly ten ticks of 0.02 s, each followed
        // by a 5 ms sleep.
        for (float t = 0; t < seconds; t += 0.02f) { Engine.Tick(0.02f); Thread.Sleep(5); }
    }

    /// The data of the notifications of these types posted while the action runs and the frames that follow.
    public static Dictionary<NotificationType, object> Await(Action action, params NotificationType[] types)
    {
        // Keyed by type: a second notification of the same type overwrites the first.
        var got = new Dictionary<NotificationType, object>();
        var observer = new UnityEngine.Object();
        // A fresh observer object per call, so removing it cannot affect other subscribers.
        foreach (var t in types) NotificationCenter.instance.AddObserver(observer, t, n => got[n.Type] = n.Data);
        try
        {
            action();
            // Returns only once every requested type has arrived, or throws after 10 s.
            Until(() => types.All(got.ContainsKey));
        }
        finally
        {
            // Runs on a timeout too, so a failing test leaves no handlers behind.
            foreach (var t in types) NotificationCenter.instance.RemoveObserver(observer, t);
        }
        return got;
    }
}

/// <summary>
/// xUnit builds one SocketServer for all tests in this class, so any Answers set by one test stay
/// in place for the next.
/// </summary>
public class ModelParsingTests : IClassFixture<SocketServer>
{
    readonly SocketServer server;

    public ModelParsingTests(SocketServer server) { this.server = server; }

    /// <summary>
    /// Null if no command with that name has been sent.
    /// </summary>
    static JObject Sent(string name) { return SocketServer.Received.LastOrDefault(c => c.Value<string>("name") == name); }

    [Fact]
    public void ChatMessagesArriveAsEventsWithTheirSenderAndKind()
    {
        var got = Frames.Await(() =>
        {
            // Single quotes are turned into double quotes to make JSON, so no value here can
            // contain an apostrophe.
            server.Push(@"{'name':'received_table_msg','data':{'id':'m1','msg_id':0,'from_id':'p2','created_at':1700000000,
                'body':'hello','type':'message','user_info':{'id':'p2','name':'Bob'}}}".Replace('\'', '"'));
            server.Push(@"{'name':'chat_msg_received','data':{'id':'m2','msg_id':3,'from_id':'p3','to_id':'me',
                'created_at':1700000001,'type':'quick_message'}}".Replace('\'', '"'));
        }, NotificationType.TableMsgReceived, NotificationType.ChatMessageReceived);

        var table = (MChatMsg)got[NotificationType.TableMsgReceived];
        Assert.Equal("hello", table.body);
        Assert.Equal(MessageType.Message, table.type);
        Assert.Equal("Bob", table.profile.Name);
        var quick = (MChatMsg)got[NotificationType.ChatMessageReceived];
        Assert.Equal(MessageType.QuickMessage, quick.type);
        Assert.Equal(3, quick.msgId);
        Assert.Equal("me", quick.toId);
        // The second message has no user_info, so no profile is built.
        Assert.Null(quick.profile);
    }

    [Fact]
    public void PurchaseRepliesGiveTheNewBalanceAndTellAnExistingPurchaseFromAFailure()
    {
        // Set before the command is sent, so the session answers as soon as the command arrives.
        SocketServer.Answers["store_purchase"] = @"{'reply':'store_purchase','data':{'type':'item','product_id':'item_5','gem':10,'coin':900,
            'delta_gem':-5,'delta_coin':0,'content':[5,6]}}".Replace('\'', '"');
        var bought = (MPurchaseData)Frames.Await(() => WSAPI.instance.StorePurchase("item_5", null), NotificationType.StorePurchase)[NotificationType.StorePurchase];
        Assert.Equal("item_5", Sent("store_purchase")["data"].Value<string>("product_id"));
        Assert.Equal(SectionType.Item, bought.Type);
        Assert.Equal(new[] { 5, 6 }, bought.Contents);
        Assert.Equal(10, bought.Gem);
        Assert.Equal(-5, bought.DeltaGem);

        // Same command with a different stored answer: the error text alone decides which
        // notification is posted, and that text is the notification's data.
        SocketServer.Answers["iap_purchase"] = "{\"reply\":\"iap_purchase\",\"error\":\"existing_purchase\"}";
        var existing = Frames.Await(() => WSAPI.instance.IAPurchase("c1", StoreType.Android, "coin_1", "receipt", null), NotificationType.IAPExistingPurchase);
        Assert.Equal("existing_purchase", existing[NotificationType.IAPExistingPurchase]);
        SocketServer.Answers["iap_purchase"] = "{\"reply\":\"iap_purchase\",\"error\":\"invalid_receipt\"}";
        var failed = Frames.Await(() => WSAPI.instance.IAPurchase("c2", StoreType.Android, "coin_1", "receipt", null), NotificationType.IAPurchaseFailed);
        Assert.Equal("invalid_receipt", failed[NotificationType.IAPurchaseFailed]);
    }

    [Fact]
    public void LoginRefusalsAreToldApartAndUnreadableOrMaintenanceMessagesAreDropped()
    {
        var cred = new Credentials { LoginType = LoginType.Guest, Credential1 = "guest", Credential2 = "token" };
        // A ban error that carries data is delivered as an MLoginBanInfo, whereas not_found below
        // carries only its error string.
        SocketServer.Answers["login"] = "{\"reply\":\"login\",\"error\":\"banned\",\"data\":{\"ends_at\":1900000000,\"timestamp\":1700000000}}";
        var banned = (MLoginBanInfo)Frames.Await(() => WSAPI.instance.Login(cred), NotificationType.LoginBanned)[NotificationType.LoginBanned];
        Assert.Equal(1900000000L, banned.EndsAt);
        Assert.Equal("guest", Sent("login")["data"].Value<string>("credential1"));
        SocketServer.Answers["login"] = "{\"reply\":\"login\",\"error\":\"not_found\"}";
        Assert.Equal("not_found", Frames.Await(() => WSAPI.instance.Login(cred), NotificationType.LoginError)[NotificationType.LoginError]);

        // a message that is not JSON and one refused for maintenance are dropped; the socket goes on
        int lobbies = 0;
        var observer = new UnityEngine.Object();
        NotificationCenter.instance.AddObserver(observer, NotificationType.LobbyReceived, n => lobbies++);
        try
        {
            server.Push("{not json");
            server.Push("{\"reply\":\"lobby\",\"error\":\"maintenance\"}");
            // One socket keeps messages in order, so this valid reply arrives after the two bad
            // ones.
            server.Push("{\"reply\":\"lobby\",\"data\":[]}");
            Frames.Until(() => lobbies > 0);
            // Extra frames after the first delivery: anything late from the first two pushes would
            // raise the count above 1.
            Frames.Run(0.2f);
            Assert.Equal(1, lobbies);
            // The unparseable message did not close the connection.
            Assert.True(WSAPI.instance.IsConnected);
        }
        finally
        {
            NotificationCenter.instance.RemoveObserver(observer, NotificationType.LobbyReceived);
        }
    }

    [Fact]
    public void AFailedHttpRequestCallsTheFailureWithTheStatus()
    {
        string error = null;
        JObject config = null;
        // Success gives a JObject and failure gives a string; the 404 from OnGet should take the
        // failure path.
        HTTPAPI.instance.GetPort(null, s => config = s, e => error = e);   // this server has no config path
        Frames.Until(() => error != null || config != null);
        Assert.Null(config);
        // The failure text begins with the HTTP status code.
        Assert.StartsWith("404", error);
    }
}
