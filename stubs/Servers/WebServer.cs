// Stand-in for the game's web servers (config and resource host, account/game/billing web service, captcha generator):
// one HttpListener on loopback; requests decoded and checked with the game's own RendaLia.MIUtils encodings.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RendaLia;

namespace Servers
{
    public sealed class WebServer
    {
        // Reply codes of the account service besides 1 (success); Billing has its own.
        public const int NoAccount = -1, WrongPassword = -2, BadRequest = -3, AuthRefused = -100, NameTaken = -201, WrongCaptcha = -202;

        static readonly Dictionary<string, string[]> Functions = new Dictionary<string, string[]>
        {
            ["miloginsrv.aspx"] = new[] { "UserLogin", "CreateAccount", "UserUpdateInfo", "UserUpdatePass" },
            ["migamesrv.aspx"] = new[] { "GetGameConfig", "UnitFistTime" },
            ["billingsrv.aspx"] = new[] { "billingrequest" },
        };

        readonly AccountStore accounts;
        readonly string clientKey;
        readonly ConcurrentDictionary<string, string> captchas = new ConcurrentDictionary<string, string>();
        readonly Random random = new Random();
        readonly string dataDir;
        HttpListener listener;

        /// <summary>dataDir holds config.json, common.json, gamedata.json and gameconfig.json (plain forms) and bundles/; see ServerHost.</summary>
        public WebServer(AccountStore accounts, string clientKey, string dataDir)
        {
            this.accounts = accounts;
            this.clientKey = clientKey;
            this.dataDir = dataDir;
            Config = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "config.json")));
            Common = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "common.json")));
            GameData = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "gamedata.json")));
            GameConfig = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "gameconfig.json")));
        }

        public int Port { get; private set; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";
        /// <summary>The game server's port, served as the common config's GamePort.</summary>
        public int GamePort { get; set; }

        /// <summary>Config JSON 1 (config/&lt;CPID&gt;.json); an empty commonUrl is served as this server's common config.</summary>
        public JObject Config { get; }
        /// <summary>The common config; empty MiBaseUrl/ResourceUrl/GameIP and GamePort 0 are served as this server's values.</summary>
        public JObject Common { get; }
        /// <summary>The game data in plain form {key: {id: row}}; each value is crypto-encoded when served.</summary>
        public JObject GameData { get; }
        /// <summary>GetGameConfig's Data (a DBGameConfig).</summary>
        public JObject GameConfig { get; }
        public Billing Billing { get; } = new Billing();
        /// <summary>The web-service function names handled (after the authentype check), in arrival order.</summary>
        public ConcurrentQueue<string> Calls { get; } = new ConcurrentQueue<string>();

        /// <summary>The code of the last captcha picture served for key k ("" = requested without k); null if none is pending.</summary>
        public string CaptchaCode(string key) => captchas.TryGetValue(key ?? "", out var c) ? c : null;
        /// <summary>The pending captcha requested without a key (the one the account service checks).</summary>
        public string LastCaptcha => CaptchaCode("");

        public void Start(int port)
        {
            Port = port != 0 ? port : ServerHost.FreePort();
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(Loop);
        }

        public void Stop()
        {
            try { listener?.Close(); } catch (ObjectDisposedException) { }
        }

        async Task Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            try
            {
                string path = ctx.Request.Url.AbsolutePath.TrimStart('/').ToLowerInvariant();
                if (ctx.Request.HttpMethod == "POST" && Functions.ContainsKey(path)) Post(ctx, path);
                else if (path == "config/common.json") Send(ctx, 200, "application/json", Utf8(ServedCommon()));
                else if (Regex.IsMatch(path, @"^config/\d+\.json$")) Send(ctx, 200, "application/json", Utf8(ServedConfig()));
                else if (path.StartsWith("bgloading/")) Send(ctx, 200, "image/png", Png.Solid(8, 8, 90));
                else if (path == GameDataPath()) Send(ctx, 200, "application/json", Utf8(ServedGameData()));
                else if (path == "generatecaptcha.aspx") Captcha(ctx);
                else if (path == "checkout") Send(ctx, 200, "text/html", Utf8("<html><body>checkout</body></html>"));
                else if (path.StartsWith(AssetBundles.Utility.GetPlatformName().ToLowerInvariant() + "/")) Bundle(ctx, path);
                else Send(ctx, 404, "text/plain", Utf8("not found"));
            }
            catch (Exception e)
            {
                try { Send(ctx, 500, "text/plain", Utf8(e.Message)); } catch (Exception) { }
            }
        }

        /// <summary>An asset bundle: its placeholder file data/bundles/&lt;name&gt;, sent in four parts a quarter second apart as over a slow link.</summary>
        void Bundle(HttpListenerContext ctx, string path)
        {
            Console.WriteLine("web: bundle " + path);
            string file = Path.Combine(dataDir, "bundles", Path.GetFileName(path));
            if (!File.Exists(file)) { Send(ctx, 404, "text/plain", Utf8("not found")); return; }
            byte[] body = File.ReadAllBytes(file);
            ctx.Response.ContentType = "application/octet-stream";
            ctx.Response.ContentLength64 = body.Length;
            for (int i = 0; i < 4; i++)
            {
                System.Threading.Thread.Sleep(250);
                ctx.Response.OutputStream.Write(body, i * body.Length / 4, (i + 1) * body.Length / 4 - i * body.Length / 4);
                ctx.Response.OutputStream.Flush();
            }
            ctx.Response.Close();
        }

        string ServedConfig()
        {
            var c = (JObject)Config.DeepClone();
            if (string.IsNullOrEmpty((string)c["commonUrl"])) c["commonUrl"] = BaseUrl + "config/common.json";
            return c.ToString(Formatting.None);
        }

        string ServedCommon()
        {
            var c = (JObject)Common.DeepClone();
            foreach (var name in new[] { "MiBaseUrl", "ResourceUrl" })
                if (string.IsNullOrEmpty((string)c[name])) c[name] = BaseUrl;
            if (string.IsNullOrEmpty((string)c["GameIP"])) c["GameIP"] = "127.0.0.1";
            if (c["GamePort"] == null || (int)c["GamePort"] == 0) c["GamePort"] = GamePort;
            return c.ToString(Formatting.None);
        }

        string GameDataPath() => ((string)Common["gameDatafile"] ?? "gamedata.json").ToLowerInvariant();

        string ServedGameData()
        {
            var served = new JObject();
            foreach (var p in GameData.Properties())
                served[p.Name] = MIUtils.crypto.Encode(p.Value.ToString(Formatting.None));
            return served.ToString(Formatting.None);
        }

        void Captcha(HttpListenerContext ctx)
        {
            string code;
            lock (random) code = random.Next(0, 10000).ToString("D4");
            captchas[ctx.Request.QueryString["k"] ?? ""] = code;
            // The Player's stand-in for looking at the picture.
            Console.WriteLine("web: captcha " + code);
            Send(ctx, 200, "image/png", Png.Text(code));
        }

        void Post(HttpListenerContext ctx, string service)
        {
            var body = new MemoryStream();
            ctx.Request.InputStream.CopyTo(body);
            string sent = Encoding.ASCII.GetString(body.ToArray());
            string miType = ctx.Request.Headers["miType"] ?? "";
            int.TryParse(ctx.Request.Headers["encrypt"], out int encrypt);
            string plain;
            try
            {
                plain = encrypt == 2 ? MIUtils.Base64.Decode(sent)
                    : encrypt == 3 ? MIUtils.crypto.Decode(sent) : sent;
            }
            catch (Exception)
            {
                Result(ctx, BadRequest, null);
                return;
            }
            string auth = MIUtils.Md5.String(string.Format("{0}*{1}-{2}", miType, plain, clientKey));
            if (!string.Equals(auth, ctx.Request.Headers["authentype"], StringComparison.OrdinalIgnoreCase))
            {
                Result(ctx, AuthRefused, null);
                return;
            }
            string fn = Functions[service].FirstOrDefault(n => string.Equals(MIUtils.Md5.String(n), miType, StringComparison.OrdinalIgnoreCase));
            if (fn == null)
            {
                Result(ctx, BadRequest, null);
                return;
            }
            Calls.Enqueue(fn);
            if (fn == "UnitFistTime") { Result(ctx, 1, null); return; }
            if (fn == "GetGameConfig") { Result(ctx, 1, GameConfig.ToString(Formatting.None)); return; }
            JObject input;
            try { input = JObject.Parse(plain); }
            catch (JsonException)
            {
                Result(ctx, BadRequest, null);
                return;
            }
            var (code, data) = fn switch
            {
                "UserLogin" => UserLogin(input),
                "CreateAccount" => CreateAccount(input),
                "UserUpdateInfo" => UserUpdateInfo(input),
                "UserUpdatePass" => UserUpdatePass(input),
                _ => accounts.Find(Num(input, "accountId")) == null ? (NoAccount, null) : Billing.Handle(input, plain, BaseUrl),
            };
            Result(ctx, code, data);
        }

        (int, string) UserLogin(JObject o)
        {
            string name = Str(o, "AccountName"), pass = Str(o, "Password"), captcha = Str(o, "captCha");
            short type = (short)Num(o, "AccountType");
            if (name.Length == 0 || pass.Length == 0) return (BadRequest, null);
            UserAccount a;
            if (captcha.Length > 0)
            {
                // Registration goes through UserLogin with the captcha answer.
                if (!CaptchaMatches(captcha)) return (WrongCaptcha, null);
                a = accounts.Create(name, pass, type, Str(o, "SocialId"));
                if (a == null) return (NameTaken, null);
                captchas.TryRemove("", out _);
            }
            else
            {
                a = accounts.Find(name);
                // A social account (Facebook, Google, Apple) is made on its first login.
                if (a == null && type != 0) a = accounts.Create(name, pass, type, Str(o, "SocialId")) ?? accounts.Find(name);
                if (a == null) return (NoAccount, null);
                if (!string.Equals(a.PasswordMd5, pass, StringComparison.OrdinalIgnoreCase)) return (WrongPassword, null);
            }
            int cpid = (int)Num(o, "CPID");
            if (cpid != 0) a.CPID = cpid;
            accounts.IssueToken(a);
            var user = new JObject
            {
                ["accountId"] = a.AccountId, ["AccountName"] = a.AccountName, ["AccountType"] = a.AccountType, ["token"] = a.Token,
                ["SocialId"] = a.SocialId, ["CPID"] = a.CPID, ["FullName"] = a.FullName, ["CMND"] = a.CMND, ["Email"] = a.Email,
                ["Tel"] = a.Tel, ["OTPType"] = a.OTPType, ["CreateDate"] = a.CreateDate, ["Permits"] = new JArray(a.Permits.ToArray()),
            };
            return (1, user.ToString(Formatting.None));
        }

        (int, string) CreateAccount(JObject o)
        {
            if (!CaptchaMatches(Str(o, "captCha"))) return (WrongCaptcha, null);
            string name = Str(o, "AccountName"), pass = Str(o, "Password");
            if (name.Length == 0 || pass.Length == 0) return (BadRequest, null);
            var a = accounts.Create(name, pass, (short)Num(o, "AccountType"), Str(o, "SocialId"));
            if (a == null) return (NameTaken, null);
            captchas.TryRemove("", out _);
            return (1, a.AccountId.ToString());
        }

        (int, string) UserUpdateInfo(JObject o)
        {
            var a = accounts.Find(Num(o, "accountId"));
            if (a == null) return (NoAccount, null);
            if (!CaptchaMatches(Str(o, "captCha"))) return (WrongCaptcha, null);
            captchas.TryRemove("", out _);
            a.FullName = Str(o, "FullName");
            a.CMND = Str(o, "CMND");
            a.Email = Str(o, "Email");
            a.Tel = Str(o, "Tel");
            a.OTPType = (short)Num(o, "OTPType");
            return (1, null);
        }

        (int, string) UserUpdatePass(JObject o)
        {
            var a = accounts.Find(Num(o, "accountId"));
            if (a == null) return (NoAccount, null);
            if (!CaptchaMatches(Str(o, "captCha"))) return (WrongCaptcha, null);
            captchas.TryRemove("", out _);
            if (!string.Equals(a.PasswordMd5, Str(o, "oldPass"), StringComparison.OrdinalIgnoreCase)) return (WrongPassword, null);
            string pass = Str(o, "Password");
            if (pass.Length == 0) return (BadRequest, null);
            a.PasswordMd5 = pass;
            return (1, null);
        }

        /// <summary>Checks an answer against the pending keyless captcha; a wrong answer drops it (the game then loads a new one).</summary>
        bool CaptchaMatches(string answer)
        {
            string code = LastCaptcha;
            if (code != null && string.Equals(code, answer, StringComparison.OrdinalIgnoreCase)) return true;
            captchas.TryRemove("", out _);
            return false;
        }

        internal static JToken Get(JObject o, string name) => o.GetValue(name, StringComparison.OrdinalIgnoreCase);

        static string Str(JObject o, string name)
        {
            var t = Get(o, name);
            return t == null || t.Type == JTokenType.Null ? "" : t.ToString();
        }

        static long Num(JObject o, string name)
        {
            long.TryParse(Str(o, name), out long v);
            return v;
        }

        static byte[] Utf8(string s) => Encoding.UTF8.GetBytes(s);

        static void Result(HttpListenerContext ctx, int code, string data)
        {
            var reply = new JObject { ["Code"] = code, ["Desc"] = code == 1 ? "OK" : "Error " + code, ["Data"] = data };
            Send(ctx, 200, "application/json", Utf8(reply.ToString(Formatting.None)));
        }

        static void Send(HttpListenerContext ctx, int status, string type, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type.StartsWith("image/") ? type : type + "; charset=utf-8";
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
    }
}
