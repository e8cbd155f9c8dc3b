// Stand-in for the billing gateway behind BillingSrv.aspx: records each request and answers unpaid unless a test sets Paid.
using System.Collections.Concurrent;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public sealed class Billing
    {
        /// <summary>The code answered while nothing is paid (never a success code).</summary>
        public const int NotPaid = -301;
        /// <summary>The code answered for an api name the gateway does not know.</summary>
        public const int UnknownApi = -302;

        long nextLogId = 5000;

        /// <summary>Set by a test's own call to have billing requests succeed; false by default.</summary>
        public bool Paid { get; set; }

        /// <summary>Every billing request's plain JSON (the BillingInput the game sent), in arrival order.</summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        /// <summary>Answers one request: (code, Data JSON or null). baseUrl is the web stand-in's, for the checkout link.</summary>
        internal (int, string) Handle(JObject input, string plain, string baseUrl)
        {
            Requests.Enqueue(plain);
            string api = ((string)WebServer.Get(input, "api") ?? "").ToLowerInvariant();
            JObject data;
            switch (api)
            {
                case "bankcharge":
                    string order = (string)WebServer.Get(input, "orderID") ?? "";
                    data = new JObject { ["link_checkout"] = baseUrl + "checkout?order=" + System.Uri.EscapeDataString(order), ["token"] = System.Guid.NewGuid().ToString("N") };
                    break;
                case "bankcashout":
                case "buycard":
                    data = new JObject { ["logId"] = Interlocked.Increment(ref nextLogId) };
                    break;
                case "cardcharge":
                case "smscharge":
                    data = new JObject();
                    break;
                default:
                    return (UnknownApi, null);
            }
            if (!Paid) return (NotPaid, null);
            return (1, data.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
