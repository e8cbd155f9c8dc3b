// Stand-in for the Facebook SDK for Unity (Facebook.Unity): init, login, Graph API and app requests answered locally, no network.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public enum OGActionType { SEND }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IAppRequestResult : IResult { }

    sealed class Result : ILoginResult, IGraphResult, IAppRequestResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
        public string RawResult { get; set; } = string.Empty;
        public bool Cancelled { get; set; }

        internal static Result Of(Dictionary<string, object> data, bool cancelled = false) =>
            new Result { ResultDictionary = data, RawResult = JsonConvert.SerializeObject(data), Cancelled = cancelled };
    }

    /// <summary>
    /// Answers on the main thread (through UnityHost.Post), a frame after the call, as the SDK does. Login answers
    /// cancelled unless <see cref="NextLoginUser"/> is set, which the next login consumes.
    /// </summary>
    public static class FB
    {
        /// <summary>Test/host hook: the account the next login signs in as (user id, access token); null = the user cancels.</summary>
        public static (string UserId, string AccessToken)? NextLoginUser { get; set; }

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) UnityHost.Post(() => onInitComplete());
        }

        public static void ActivateApp() { }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Result result;
            var user = NextLoginUser;
            NextLoginUser = null;
            if (user is { } u)
            {
                IsLoggedIn = true;
                result = Result.Of(new Dictionary<string, object>
                {
                    ["user_id"] = u.UserId,
                    ["access_token"] = u.AccessToken,
                    ["granted_permissions"] = new List<object>(permissions ?? Array.Empty<string>()),
                });
            }
            else
                result = Result.Of(new Dictionary<string, object> { ["cancelled"] = true }, cancelled: true);
            Answer(callback, result);
        }

        /// <summary>Host hook: the signed-in user's friends the Graph API lists as invitable (id, name, picture address).</summary>
        public static List<(string Id, string Name, string Picture)> InvitableFriends { get; } = new List<(string, string, string)>
        {
            ("1001", "Ban Mot", "http://127.0.0.1:9/1001.png"),
            ("1002", "Ban Hai", "http://127.0.0.1:9/1002.png"),
        };

        /// <summary>Host hook: the recipients of every app request sent, in order.</summary>
        public static List<string[]> AppRequests { get; } = new List<string[]>();

        /// <summary>
        /// The Graph API answers "/{user}/invitable_friends" from <see cref="InvitableFriends"/>; any other query answers
        /// with an error and no data.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            if (!query.EndsWith("/invitable_friends"))
            {
                Answer(callback, new Result { Error = "Graph API not available: " + query });
                return;
            }
            var data = new List<object>();
            foreach (var f in InvitableFriends)
                data.Add(new Dictionary<string, object>
                {
                    ["id"] = f.Id, ["name"] = f.Name,
                    ["picture"] = new Dictionary<string, object> { ["data"] = new Dictionary<string, object> { ["url"] = f.Picture } },
                });
            Answer(callback, Result.Of(new Dictionary<string, object> { ["data"] = data }));
        }

        /// <summary>The request dialog is not shown here: the request goes to the given friends at once.</summary>
        public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to,
            string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            var recipients = new List<string>(to ?? Array.Empty<string>());
            AppRequests.Add(recipients.ToArray());
            Answer(callback, Result.Of(new Dictionary<string, object> { ["request"] = AppRequests.Count.ToString(), ["to"] = new List<object>(recipients) }));
        }

        static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
        {
            if (callback != null) UnityHost.Post(() => callback(result));
        }
    }
}

namespace Facebook.Unity.Settings
{
    public static class FacebookSettings
    {
        public static List<string> AppIds { get; set; } = new List<string>();
    }
}

namespace Facebook.MiniJSON
{
    /// <summary>Stand-in for the SDK's bundled MiniJSON: hands on to Newtonsoft.Json.</summary>
    public static class Json
    {
        public static string Serialize(object obj) => JsonConvert.SerializeObject(obj);
    }
}
