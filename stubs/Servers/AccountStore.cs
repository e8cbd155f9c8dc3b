// Stand-in for the game's account database behind the web service: accounts kept in memory, login tokens checked by the game server.
using System;
using System.Collections.Generic;

namespace Servers
{
    /// <summary>One account as the web service keeps it.</summary>
    public sealed class UserAccount
    {
        public long AccountId;
        public string AccountName;
        /// <summary>The password as the game sends it (MIUtils.Md5.String of the typed password).</summary>
        public string PasswordMd5;
        public short AccountType;
        public string SocialId = "";
        public string Token;
        public int CPID;
        public string FullName = "";
        public string CMND = "";
        public string Email = "";
        public string Tel = "";
        public short OTPType;
        public string CreateDate = DateTime.Now.ToString("dd/MM/yyyy");
        /// <summary>Features the account may use (sent as the login's Permits; the game's DBUsers.isAllow).</summary>
        public List<string> Permits = new List<string>();
    }

    /// <summary>Accounts by name (case-insensitive) and by id; thread-safe.</summary>
    public sealed class AccountStore
    {
        readonly object gate = new object();
        readonly Dictionary<string, UserAccount> byName = new Dictionary<string, UserAccount>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<long, UserAccount> byId = new Dictionary<long, UserAccount>();
        long nextId = 100001;

        /// <summary>The permits each new account gets (ServerHost fills it from data/permits.json).</summary>
        public List<string> DefaultPermits { get; } = new List<string>();

        public UserAccount Find(string accountName)
        {
            if (string.IsNullOrEmpty(accountName)) return null;
            lock (gate) return byName.TryGetValue(accountName, out var a) ? a : null;
        }

        public UserAccount Find(long accountId)
        {
            lock (gate) return byId.TryGetValue(accountId, out var a) ? a : null;
        }

        /// <summary>Creates an account; null when the name is taken. The password is the game's md5 form.</summary>
        public UserAccount Create(string accountName, string passwordMd5, short accountType = 0, string socialId = "")
        {
            lock (gate)
            {
                if (string.IsNullOrEmpty(accountName) || byName.ContainsKey(accountName)) return null;
                var a = new UserAccount { AccountId = nextId++, AccountName = accountName, PasswordMd5 = passwordMd5, AccountType = accountType, SocialId = socialId ?? "" };
                a.Permits.AddRange(DefaultPermits);
                byName[accountName] = a;
                byId[a.AccountId] = a;
                return a;
            }
        }

        /// <summary>Creates a plain (RendaLia type 0) account from a typed password, as a test's or the Player's setup.</summary>
        public UserAccount Add(string accountName, string password)
        {
            return Create(accountName, RendaLia.MIUtils.Md5.String(password));
        }

        /// <summary>A new login token for the account; the previous one stops being valid.</summary>
        public string IssueToken(UserAccount account)
        {
            lock (gate) return account.Token = Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// The game server's check of a KBEngine login: accountName is the account's name or its id (as text), token the
        /// last token the web service issued to it. A Facebook account also passes with "&lt;socialId&gt;.fb.&lt;token&gt;", the
        /// password the game sends for it.
        /// </summary>
        public bool CheckToken(string accountName, string token)
        {
            if (string.IsNullOrEmpty(accountName) || string.IsNullOrEmpty(token)) return false;
            lock (gate)
            {
                if (!byName.TryGetValue(accountName, out var a))
                {
                    if (!long.TryParse(accountName, out long id) || !byId.TryGetValue(id, out a)) return false;
                }
                if (a.Token == null) return false;
                if (token == a.Token) return true;
                return a.AccountType == 1 && a.SocialId.Length > 0 && token.StartsWith(a.SocialId + ".fb.", StringComparison.Ordinal)
                    && token.Length > a.SocialId.Length + 4;
            }
        }
    }
}
