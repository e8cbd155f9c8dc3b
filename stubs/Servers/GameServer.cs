// Stand-in for the KBEngine game server (loginapp + baseapp) on loopback, speaking KBEngine.Wire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using KBEngine;

namespace Servers
{
    /// <summary>
    /// Speaks the KBEngine.Wire messages on loopback TCP. Login checks (user, pass) with AccountStore.CheckToken; the
    /// client then gets an Account entity (avatar_dbid ulong, 0 until a character exists). Handled base calls:
    /// Account.reqCreateAvatar(name, uint icon, cpid), Account.reqEnterGame() (Account replaced by AvatarProxy with aid
    /// int, name string, cash/gold/lockedCash/lockedGold long, profile_avatar uint), AvatarProxy.ChangeProfileAvatarReq(uint)
    /// and Logout(). Characters and money live in memory per account for the server's lifetime.
    /// </summary>
    public sealed class GameServer
    {
        public const long StartCash = 50000;
        public const long StartGold = 1000000;
        /// <summary>onCreateAvatarResult's code for a character name another account has.</summary>
        public const ushort NameTaken = 1;

        sealed class Client
        {
            public TcpClient Tcp;
            public NetworkStream Stream;
            public Session Session;
        }

        sealed class Session
        {
            public long AccountId;
            public Client Client;
            public int AccountEntity;
            public int AvatarEntity;
            public ulong AvatarDbid;
            public Dictionary<string, object> Avatar;
        }

        readonly AccountStore accounts;
        readonly object gate = new object();
        readonly Dictionary<long, Session> sessions = new Dictionary<long, Session>();
        readonly List<Client> clients = new List<Client>();
        readonly List<(string method, object[] args)> calls = new List<(string method, object[] args)>();
        TcpListener listener;
        Session player;
        int nextEntityId = 1;
        ulong nextDbid = 1;

        public GameServer(AccountStore accounts)
        {
            this.accounts = accounts;
        }

        public int Port { get; private set; }
        /// <summary>Test hook: a non-zero code refuses every login with it (onLoginFailed), as a server refusal.</summary>
        public ushort RefuseLogins { get; set; }

        /// <summary>Every base call received, in order (all entities, handled ones included); a snapshot.</summary>
        public List<(string method, object[] args)> Calls
        {
            get { lock (gate) return new List<(string method, object[] args)>(calls); }
        }

        /// <summary>Listens on 127.0.0.1:port (0 picks a free port; see Port).</summary>
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var t = new Thread(AcceptLoop) { IsBackground = true, Name = "GameServer accept" };
            t.Start();
        }

        public void Stop()
        {
            try { listener?.Stop(); } catch (Exception) { }
            lock (gate)
            {
                foreach (var c in clients.ToArray()) Drop(c);
            }
        }

        /// <summary>Calls method(args) on the AvatarProxy of the last client that logged in; false when it has none.</summary>
        public bool Push(string method, params object[] args)
        {
            lock (gate)
            {
                if (player?.Client == null || player.AvatarEntity == 0) return false;
                return Send(player.Client, "callClient", player.AvatarEntity, method, new List<object>(args ?? new object[0]));
            }
        }

        /// <summary>Sets a property of that player's AvatarProxy (kept for later logins) and sends the update.</summary>
        public bool SetProperty(string name, object value)
        {
            lock (gate)
            {
                if (player?.Avatar == null) return false;
                player.Avatar[name] = value;
                if (player.Client == null || player.AvatarEntity == 0) return false;
                return Send(player.Client, "setProperty", player.AvatarEntity, name, value);
            }
        }

        /// <summary>Kicks that player's client (it gets onKicked(code)), then closes its connection.</summary>
        public bool Kick(ushort code) => EndPlayer("kick", code);

        /// <summary>Ends that player's connection without a word, as a network loss (the client gets onDisableConnect).</summary>
        public bool Disconnect() => EndPlayer(null);

        /// <summary>Tells that player's client its base-app login failed (onLoginBaseappFailed), then closes the connection.</summary>
        public bool FailBaseapp(ushort code) => EndPlayer("loginBaseappFailed", code);

        /// <summary>Sends the player's client the message (when given), then closes its connection; false without a client.</summary>
        bool EndPlayer(string message, params object[] args)
        {
            lock (gate)
            {
                var c = player?.Client;
                if (c == null) return false;
                if (message != null) Send(c, message, args);
                Hangup(c);
                return true;
            }
        }

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                var c = new Client { Tcp = tcp, Stream = tcp.GetStream() };
                tcp.NoDelay = true;
                lock (gate) clients.Add(c);
                new Thread(() => Serve(c)) { IsBackground = true, Name = "GameServer client" }.Start();
            }
        }

        void Serve(Client c)
        {
            try
            {
                object[] m;
                while ((m = Wire.Receive(c.Stream)) != null)
                {
                    lock (gate)
                    {
                        try { Handle(c, m); }
                        catch (InvalidCastException e) { Console.Error.WriteLine("GameServer: bad message " + m[0] + ": " + e.Message); }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidDataException || e is SocketException)
            {
            }
            lock (gate) Drop(c);
        }

        void Handle(Client c, object[] m)
        {
            switch ((string)m[0])
            {
                case "login":
                    Login(c, (string)m[1], (string)m[2]);
                    break;
                case "relogin":
                    Relogin(c, (string)m[1], (string)m[2], (int)m[3]);
                    break;
                case "baseCall":
                    BaseCall(c, (int)m[1], (string)m[2], ((List<object>)m[3]).ToArray());
                    break;
            }
        }

        UserAccount Resolve(string user)
        {
            var a = accounts.Find(user);
            if (a == null && long.TryParse(user, out long id)) a = accounts.Find(id);
            return a;
        }

        void Bind(Session s, Client c)
        {
            if (s.Client != null && s.Client != c)
            {
                Send(s.Client, "kick", Wire.ErrLoginElsewhere);
                Hangup(s.Client);
            }
            s.Client = c;
            c.Session = s;
            player = s;
        }

        void Login(Client c, string user, string token)
        {
            var acc = accounts.CheckToken(user, token) ? Resolve(user) : null;
            if (acc == null || RefuseLogins != 0)
            {
                Send(c, "loginFailed", acc == null ? Wire.ErrNamePassword : RefuseLogins, new byte[0]);
                Hangup(c);
                return;
            }
            if (!sessions.TryGetValue(acc.AccountId, out var s))
            {
                s = new Session { AccountId = acc.AccountId };
                sessions.Add(acc.AccountId, s);
            }
            Bind(s, c);
            // Login answers on this same connection and creates the Account entity at once.
            // KBEngine's loginapp instead answers with a baseapp address; the client connects
            // there and logs in again, and only then does the base app create the account's
            // entity.
            Send(c, "loginOK");
            s.AvatarEntity = 0;
            s.AccountEntity = nextEntityId++;
            Send(c, "createEntity", "Account", s.AccountEntity, new Dictionary<string, object> { { "avatar_dbid", s.AvatarDbid } });
        }

        void Relogin(Client c, string user, string token, int playerEntity)
        {
            var acc = accounts.CheckToken(user, token) ? Resolve(user) : null;
            if (acc == null || !sessions.TryGetValue(acc.AccountId, out var s) || playerEntity == 0
                || (playerEntity != s.AvatarEntity && playerEntity != s.AccountEntity))
            {
                Send(c, "reloginFailed", acc == null ? Wire.ErrNamePassword : Wire.ErrNoSession);
                Hangup(c);
                return;
            }
            Bind(s, c);
            Send(c, "reloginOK");
        }

        void BaseCall(Client c, int entity, string method, object[] args)
        {
            calls.Add((method, args));
            var s = c.Session;
            if (s == null) return;
            if (entity == s.AccountEntity && entity != 0)
            {
                if (method == "reqCreateAvatar" && args.Length >= 2)
                {
                    string name = Convert.ToString(args[0]);
                    if (s.AvatarDbid == 0 && sessions.Values.Any(o => o.Avatar != null && string.Equals((string)o.Avatar["name"], name, StringComparison.OrdinalIgnoreCase)))
                    {
                        Send(c, "callClient", s.AccountEntity, "onCreateAvatarResult", new List<object> { NameTaken });
                        return;
                    }
                    if (s.AvatarDbid == 0)
                    {
                        // Database ids come from a counter that starts at 1 with each server.
                        // KBEngine takes an entity's dbid from the database record written for it.
                        s.AvatarDbid = nextDbid++;
                        s.Avatar = new Dictionary<string, object>
                        {
                            { "aid", (int)s.AccountId },
                            { "name", Convert.ToString(args[0]) },
                            { "cash", StartCash },
                            { "gold", StartGold },
                            { "lockedCash", 0L },
                            { "lockedGold", 0L },
                            { "profile_avatar", Convert.ToUInt32(args[1]) },
                        };
                    }
                    Send(c, "setProperty", s.AccountEntity, "avatar_dbid", s.AvatarDbid);
                    Send(c, "callClient", s.AccountEntity, "onCreateAvatarResult", new List<object> { (ushort)0 });
                }
                else if (method == "reqEnterGame" && s.AvatarDbid != 0)
                {
                    Send(c, "destroyEntity", s.AccountEntity);
                    s.AccountEntity = 0;
                    s.AvatarEntity = nextEntityId++;
                    Send(c, "createEntity", "AvatarProxy", s.AvatarEntity, new Dictionary<string, object>(s.Avatar));
                }
            }
            else if (entity == s.AvatarEntity && entity != 0)
            {
                if (method == "ChangeProfileAvatarReq" && args.Length == 1)
                {
                    s.Avatar["profile_avatar"] = Convert.ToUInt32(args[0]);
                    Send(c, "setProperty", s.AvatarEntity, "profile_avatar", s.Avatar["profile_avatar"]);
                }
                else if (method == "Logout")
                {
                    Send(c, "destroyEntity", s.AvatarEntity);
                    s.AvatarEntity = 0;
                }
            }
        }

        bool Send(Client c, string message, params object[] args)
        {
            try
            {
                Wire.Send(c.Stream, message, args);
                return true;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                Drop(c);
                return false;
            }
        }

        // Ends the client's session and sends end-of-stream after what was sent; the client closes, then Serve drops it.
        void Hangup(Client c)
        {
            if (c.Session != null && c.Session.Client == c) c.Session.Client = null;
            c.Session = null;
            try { c.Tcp.Client.Shutdown(SocketShutdown.Send); } catch (Exception) { }
        }

        void Drop(Client c)
        {
            clients.Remove(c);
            if (c.Session != null && c.Session.Client == c) c.Session.Client = null;
            try { c.Tcp.Close(); } catch (Exception) { }
        }
    }
}
