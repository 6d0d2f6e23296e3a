// The game server stand-in (not the real server): a console program that serves the HTTP paths of HTTPAPI
// and the WebSocket endpoint /endpoint of WSAPI on 127.0.0.1, with its state in memory.
//   GameServer [port] [--maintenance] [--update] [--ban <nickname or user id>]...
// While it runs, typed lines change the same switches: ban X, unban X, maintenance on|off, update on|off, players;
// league-end ends the league week (the first three get their reward); dlb-day X N puts player X on day N (1-7) of
// the daily bonus, claimable now; rooms off|on closes / opens the lobby's rooms; fail X makes the HTTP path X (its
// first part, e.g. community, update_avatar) answer 503 until fail off.
using System;
using System.Net;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 7979;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--maintenance": ServerState.Maintenance = true; break;
                    case "--update": ServerState.UpdateRequired = true; break;
                    case "--ban":
                        if (i + 1 >= args.Length) return Usage();
                        ServerState.Bans.Add(args[++i]);
                        break;
                    default:
                        if (!int.TryParse(args[i], out port) || port <= 0 || port > 65535) return Usage();
                        break;
                }
            }
            ServerState.Port = port;

            var server = new HttpServer(IPAddress.Loopback, port);
            server.Log.Level = LogLevel.Fatal;
            server.OnGet += (sender, e) => Http.Serve(e);
            server.OnPost += (sender, e) => Http.Serve(e);
            server.AddWebSocketService<Endpoint>("/endpoint");
            try
            {
                server.Start();
            }
            catch (InvalidOperationException e)
            {
                Console.Error.WriteLine("game server stand-in: cannot listen on 127.0.0.1:" + port + ": " + (e.InnerException ?? e).Message);
                return 1;
            }
            Log("game server stand-in on http://127.0.0.1:" + port + "/ and ws://127.0.0.1:" + port + "/endpoint"
                + (ServerState.Maintenance ? " [maintenance]" : "") + (ServerState.UpdateRequired ? " [update]" : "")
                + (ServerState.Bans.Count > 0 ? " [banned: " + string.Join(", ", ServerState.Bans) + "]" : ""));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lock (ServerState.Sync)
                {
                    Command(line.Trim());
                }
            }
            // no console (stdin closed): keep serving until the process is ended
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            return 0;
        }

        static int Usage()
        {
            Console.Error.WriteLine("usage: GameServer [port] [--maintenance] [--update] [--ban <nickname or user id>]...");
            return 2;
        }

        static void Command(string line)
        {
            string[] w = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string arg = w.Length > 1 ? w[1].Trim() : "";
            switch (w.Length > 0 ? w[0] : "")
            {
                case "": return;
                case "ban": ServerState.Bans.Add(arg); break;
                case "unban": ServerState.Bans.Remove(arg); break;
                case "maintenance": ServerState.Maintenance = arg != "off"; break;
                case "update": ServerState.UpdateRequired = arg != "off"; break;
                case "league-end": case "dlb-day": case "rooms": ServerState.MenuCommand(w[0], arg); return;
                case "fail":
                    if (arg == "off") ServerState.FailingPaths.Clear(); else ServerState.FailingPaths.Add(arg);
                    Log("failing: " + (ServerState.FailingPaths.Count > 0 ? string.Join(", ", ServerState.FailingPaths) : "none"));
                    return;
                case "players":
                    Log(ServerState.Players.Count + " players");
                    foreach (Player p in ServerState.Players)
                        Log("  user " + p.Id + " " + p.Name + " (" + p.Method + ")" + (Endpoint.IsOnline(p.Id) ? " online" : "") + (ServerState.IsBanned(p) ? " banned" : ""));
                    return;
                default:
                    Log("commands: ban X | unban X | maintenance on|off | update on|off | league-end | dlb-day X N | rooms on|off | fail X|off | players");
                    return;
            }
            Log("maintenance " + (ServerState.Maintenance ? "on" : "off") + ", update " + (ServerState.UpdateRequired ? "on" : "off")
                + ", banned: " + (ServerState.Bans.Count > 0 ? string.Join(", ", ServerState.Bans) : "none"));
        }

        public static void Log(string line)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + line);
        }
    }

    /// A refused request: an HTTP error status with {"error":..}, or a WebSocket reply with "error" (and data, if any).
    public class Refusal : Exception
    {
        public readonly string Error;
        public readonly JToken Data;
        public readonly int Status;

        public Refusal(string error, JToken data = null, int status = 400) : base(error)
        {
            Error = error;
            Data = data;
            Status = status;
        }
    }
}
