// Stand-in for the game's server side as a whole: starts the KBEngine game server and the web server on loopback, in-process.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public sealed class ServerHost
    {
        ServerHost(AccountStore accounts, GameServer game, WebServer web)
        {
            Accounts = accounts;
            Game = game;
            Web = web;
        }

        public AccountStore Accounts { get; }
        public GameServer Game { get; }
        public WebServer Web { get; }
        /// <summary>"http://127.0.0.1:&lt;web port&gt;/", the value for LocalConfig.configUrl.</summary>
        public string BaseUrl => Web.BaseUrl;

        /// <summary>
        /// Starts the game server, then the web server (port 0 = a free port). clientKey is the key requests are signed
        /// with; null reads the game's LocalConfig.Ins.ClientKey (Resources/LocalConfig.json).
        /// </summary>
        public static ServerHost Start(int webPort = 0, int gamePort = 0, string clientKey = null)
        {
            string data = DataDir();
            var accounts = new AccountStore();
            accounts.DefaultPermits.AddRange(JArray.Parse(File.ReadAllText(Path.Combine(data, "permits.json"))).Values<string>());
            var game = new GameServer(accounts);
            game.Start(gamePort);
            WebServer web;
            try
            {
                web = new WebServer(accounts, clientKey ?? LocalConfig.Ins.ClientKey, data);
                web.GamePort = game.Port;
                web.Start(webPort);
            }
            catch
            {
                game.Stop();
                throw;
            }
            return new ServerHost(accounts, game, web);
        }

        public void Stop()
        {
            Web.Stop();
            Game.Stop();
        }

        static string DataDir()
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "data");
            if (File.Exists(Path.Combine(dir, "config.json"))) return dir;
            return Path.Combine(Path.GetDirectoryName(typeof(ServerHost).Assembly.Location) ?? ".", "data");
        }

        /// <summary>A loopback port free at the time of the call.</summary>
        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
