// Stand-in for the KBEngine client plugin's KBEngineApp: connection, login/relogin, entities, per-frame processing.
namespace KBEngine
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Net.Sockets;
    using System.Threading;

    public class KBEngineArgs
    {
        public string ip = "127.0.0.1";
        public int port = 20013;
    }

    /// <summary>
    /// The socket is connected and read on a background thread (through the project's TCPSocket); each decoded
    /// message is queued and handled on the main thread in process(), which also runs the in-events. Out-events it
    /// fires: onConnectStatus(bool), onLoginBaseapp(), onLoginFailed(ushort), onLoginBaseappFailed(ushort), onReloginBaseappSuccessfully(),
    /// onReloginBaseappFailed(ushort), onKicked(ushort), onDisableConnect().
    /// </summary>
    public class KBEngineApp
    {
        public static KBEngineApp app;

        public string username = "";
        public string password = "";

        class Connection
        {
            public bool relogin;
            public volatile Socket socket;
            public volatile NetworkStream stream;
            public volatile bool closing;
        }

        readonly KBEngineArgs args;
        readonly Dictionary<int, Entity> entities = new Dictionary<int, Entity>();
        readonly ConcurrentQueue<KeyValuePair<Connection, object[]>> inbox = new ConcurrentQueue<KeyValuePair<Connection, object[]>>();
        Connection conn;
        byte[] clientdatas = new byte[0];
        byte[] serverdatas_ = new byte[0];
        int playerId;

        public KBEngineApp(KBEngineArgs args)
        {
            // The real plugin's constructor throws when an instance already exists; this stub
            // destroys the previous instance and replaces it.
            if (app != null)
            {
                app.destroy();
            }
            app = this;
            this.args = args;
            Event.registerIn("login", this, "login");
            Event.registerIn("reloginBaseapp", this, "reloginBaseapp");
        }

        public KBEngineArgs getInitArgs()
        {
            return args;
        }

        public byte[] serverdatas()
        {
            return serverdatas_;
        }

        /// <summary>
        /// The real plugin describes a code from the error table the server sends after connecting;
        /// this stub knows only these four codes and says "server error" plus the number for any
        /// other.
        /// </summary>
        public string serverErr(ushort id)
        {
            switch (id)
            {
                case Wire.Success: return "SUCCESS";
                case Wire.ErrNoConnection: return "cannot reach the game server";
                case Wire.ErrNamePassword: return "account name or token rejected";
                case Wire.ErrLoginElsewhere: return "the account logged in from another client";
                case Wire.ErrNoSession: return "no game session to resume";
                default: return "server error " + id;
            }
        }

        /// <summary>One processing step (main thread): network messages received so far, then the in-events.</summary>
        public void process()
        {
            int n = inbox.Count;
            KeyValuePair<Connection, object[]> item;
            while (n-- > 0 && inbox.TryDequeue(out item))
            {
                if (item.Key != conn)
                {
                    continue;
                }
                try
                {
                    handle(item.Key, item.Value);
                }
                catch (Exception e)
                {
                    Dbg.ERROR_MSG("KBEngineApp: bad message " + item.Value[0] + ": " + e);
                }
            }
            Event.processInEvents();
        }

        public void destroy()
        {
            close();
            clearEntities();
            Event.deregisterIn(this);
            if (app == this)
            {
                app = null;
            }
        }

        // In-event "login"(user, pass, datas): drops any earlier connection and entities, then connects and logs in.
        void login(string username, string password, byte[] datas)
        {
            this.username = username;
            this.password = password;
            clientdatas = datas ?? new byte[0];
            close();
            clearEntities();
            connect(false);
        }

        // In-event "reloginBaseapp"(): reconnects with username/password and resumes the player entity's session.
        void reloginBaseapp()
        {
            close();
            connect(true);
        }

        internal bool sendBaseCall(int entityId, string method, object[] arguments)
        {
            Connection c = conn;
            NetworkStream stream = c == null ? null : c.stream;
            if (stream == null)
            {
                return false;
            }
            try
            {
                Wire.Send(stream, "baseCall", entityId, method, new List<object>(arguments));
            }
            catch (ArgumentException e)
            {
                Dbg.ERROR_MSG("baseCall(" + method + "): " + e.Message);
            }
            catch (Exception e)
            {
                Dbg.WARNING_MSG("baseCall(" + method + "): send failed: " + e.Message);
            }
            return true;
        }

        /// <summary>
        /// The real plugin logs in at a loginapp and then connects to a baseapp; this stub uses one
        /// connection to the configured ip and port for both login and relogin.
        /// </summary>
        void connect(bool relogin)
        {
            Connection c = new Connection { relogin = relogin };
            conn = c;
            object[] hello = relogin
                ? new object[] { "relogin", username ?? "", password ?? "", playerId }
                : new object[] { "login", username ?? "", password ?? "", clientdatas };
            string ip = args.ip;
            int port = args.port;
            Thread t = new Thread(() => run(c, ip, port, hello));
            t.IsBackground = true;
            t.Name = "KBEngine network";
            t.Start();
        }

        void run(Connection c, string ip, int port, object[] hello)
        {
            try
            {
                TCPSocket target = TCPSocket.VerifyIP(ip, port);
                if (target == null)
                {
                    throw new SocketException((int)SocketError.HostNotFound);
                }
                c.socket = target.CreateSocketAndConnect(0, true);
                c.stream = new NetworkStream(c.socket, true);
            }
            catch (Exception e)
            {
                Dbg.ERROR_MSG("KBEngineApp: connect to " + ip + ":" + port + " failed: " + e.Message);
                post(c, "_connectFailed");
                return;
            }
            if (c.closing)
            {
                c.stream.Close();
                return;
            }
            post(c, "_connected");
            try
            {
                Wire.Send(c.stream, (string)hello[0], hello[1], hello[2], hello[3]);
                object[] msg;
                while ((msg = Wire.Receive(c.stream)) != null)
                {
                    inbox.Enqueue(new KeyValuePair<Connection, object[]>(c, msg));
                }
            }
            catch (Exception e)
            {
                if (!c.closing)
                {
                    Dbg.WARNING_MSG("KBEngineApp: connection lost: " + e.Message);
                }
            }
            post(c, "_disconnected");
        }

        void post(Connection c, string what)
        {
            inbox.Enqueue(new KeyValuePair<Connection, object[]>(c, new object[] { what }));
        }

        void handle(Connection c, object[] m)
        {
            switch ((string)m[0])
            {
                case "_connected":
                    Dbg.DEBUG_MSG("KBEngineApp: connected to " + args.ip + ":" + args.port);
                    if (!c.relogin)
                    {
                        Event.fireOut("onConnectStatus", true);
                    }
                    break;
                case "_connectFailed":
                    conn = null;
                    if (c.relogin)
                    {
                        Event.fireOut("onReloginBaseappFailed", Wire.ErrNoConnection);
                    }
                    else
                    {
                        Event.fireOut("onConnectStatus", false);
                    }
                    break;
                case "_disconnected":
                    conn = null;
                    if (!c.closing)
                    {
                        Event.fireOut("onDisableConnect");
                    }
                    break;
                case "loginOK":
                    Event.fireOut("onLoginBaseapp");
                    break;
                case "loginFailed":
                    serverdatas_ = (byte[])m[2] ?? new byte[0];
                    close();
                    Event.fireOut("onLoginFailed", (ushort)m[1]);
                    break;
                case "loginBaseappFailed":
                    close();
                    Event.fireOut("onLoginBaseappFailed", (ushort)m[1]);
                    break;
                case "reloginOK":
                    Event.fireOut("onReloginBaseappSuccessfully");
                    break;
                case "reloginFailed":
                    close();
                    Event.fireOut("onReloginBaseappFailed", (ushort)m[1]);
                    break;
                case "kick":
                    close();
                    Event.fireOut("onKicked", (ushort)m[1]);
                    break;
                case "createEntity":
                    createEntity((string)m[1], (int)m[2], (Dictionary<string, object>)m[3]);
                    break;
                case "destroyEntity":
                    destroyEntity((int)m[1]);
                    break;
                case "setProperty":
                    findEntity((int)m[1], "setProperty " + m[2])?.onUpdateProperty((string)m[2], m[3]);
                    break;
                case "callClient":
                    findEntity((int)m[1], "call " + m[2])?.onRemoteMethodCall((string)m[2], ((List<object>)m[3]).ToArray());
                    break;
                default:
                    Dbg.WARNING_MSG("KBEngineApp: unknown message " + m[0]);
                    break;
            }
        }

        void createEntity(string className, int id, Dictionary<string, object> props)
        {
            Type type = typeof(Entity).Assembly.GetType("KBEngine." + className);
            if (type == null || !typeof(Entity).IsAssignableFrom(type))
            {
                Dbg.ERROR_MSG("KBEngineApp::createEntity: no entity class KBEngine." + className);
                return;
            }
            if (entities.ContainsKey(id))
            {
                destroyEntity(id);
            }
            Entity e = (Entity)Activator.CreateInstance(type);
            e.id = id;
            e.className = className;
            e.setDefinedProperties(props);
            entities[id] = e;
            playerId = id;
            try
            {
                e.__init__();
            }
            catch (Exception ex)
            {
                Dbg.ERROR_MSG(className + "::__init__ threw " + ex);
            }
        }

        void destroyEntity(int id)
        {
            Entity e;
            if (!entities.TryGetValue(id, out e))
            {
                return;
            }
            entities.Remove(id);
            try
            {
                e.onDestroy();
            }
            catch (Exception ex)
            {
                Dbg.ERROR_MSG(e.className + "::onDestroy threw " + ex);
            }
        }

        Entity findEntity(int id, string what)
        {
            Entity e;
            if (!entities.TryGetValue(id, out e))
            {
                Dbg.ERROR_MSG("KBEngineApp: " + what + ": no entity " + id);
            }
            return e;
        }

        void clearEntities()
        {
            foreach (int id in new List<int>(entities.Keys))
            {
                destroyEntity(id);
            }
            playerId = 0;
        }

        // Closes the current connection on purpose: no onDisableConnect follows, and its queued messages are dropped.
        void close()
        {
            Connection c = conn;
            conn = null;
            if (c == null)
            {
                return;
            }
            c.closing = true;
            try
            {
                if (c.socket != null)
                {
                    c.socket.Shutdown(SocketShutdown.Both);
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (c.stream != null)
                {
                    c.stream.Close();
                }
                else if (c.socket != null)
                {
                    c.socket.Close();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
