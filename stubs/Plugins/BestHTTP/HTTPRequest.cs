// Stand-in for BestHTTP (Tivadar Gyorgy Nagy): HTTP requests handed on to System.Net.Http, answered on the main thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    /// <summary>
    /// Only GET and POST are defined here; BestHTTP's HTTPMethods also has Head, Put, Delete, Patch
    /// and more.
    /// </summary>
    public enum HTTPMethods { Get, Post }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public sealed class HTTPRequest
    {
        static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        static readonly TimeSpan timeout = TimeSpan.FromSeconds(60);
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri) => Uri = uri;

        public Uri Uri { get; }
        public HTTPMethods MethodType { get; set; } = HTTPMethods.Get;
        public byte[] RawData { get; set; }
        public OnRequestFinishedDelegate Callback { get; set; }

        /// <summary>Replaces every value of the header.</summary>
        public void SetHeader(string name, string value)
        {
            headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            AddHeader(name, value);
        }

        public void AddHeader(string name, string value) => headers.Add(new KeyValuePair<string, string>(name, value));

        /// <summary>
        /// Sends in the background; Callback runs on the main thread with the response (any status code), or with
        /// null when the connection fails or times out (60 s); not at all after a UnityHost.Reset.
        /// </summary>
        public HTTPRequest Send()
        {
            int epoch = UnityHost.Epoch;
            Task.Run(async () =>
            {
                HTTPResponse response = null;
                try
                {
                    using var cts = new CancellationTokenSource(timeout);
                    using var message = Build();
                    using var answer = await client.SendAsync(message, cts.Token).ConfigureAwait(false);
                    var data = await answer.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                    response = new HTTPResponse((int)answer.StatusCode, data);
                }
                catch (Exception)
                {
                }
                UnityHost.Post(() => { if (epoch == UnityHost.Epoch) Callback?.Invoke(this, response); });
            });
            return this;
        }

        HttpRequestMessage Build()
        {
            var message = new HttpRequestMessage(new System.Net.Http.HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
            if (RawData != null) message.Content = new ByteArrayContent(RawData);
            foreach (var h in headers)
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            return message;
        }
    }

    /// <summary>
    /// This class carries only the status code and the body bytes; BestHTTP's HTTPResponse also has
    /// the headers, the status message and DataAsText.
    /// </summary>
    public sealed class HTTPResponse
    {
        internal HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            Data = data;
        }

        public int StatusCode { get; }
        public byte[] Data { get; }
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
    }
}
