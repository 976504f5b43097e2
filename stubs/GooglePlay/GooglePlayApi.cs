// Stand-in for the Google Play Developer API (androidpublisher v3), which can't be reached here.
// It serves the four purchase calls the library makes and answers every token as unpaid, unless
// a test's own call has marked the token paid through MarkPaid.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs.GooglePlay
{
    public static class GooglePlayApi
    {
        private static readonly ConcurrentDictionary<string, DateTime> PaidTokens = new ConcurrentDictionary<string, DateTime>();
        private static readonly ConcurrentDictionary<string, bool> ConsumedTokens = new ConcurrentDictionary<string, bool>();

        public static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
            Start(url);
            Console.WriteLine($"Google Play stand-in listening on {url}");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// For tests only: the token is paid, and as a subscription it expires at expiry.
        /// </summary>
        public static void MarkPaid(string token, DateTime expiry = default)
        {
            PaidTokens[token] = expiry;
        }

        public static void Start(string url)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url.TrimEnd('/') + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    Answer(await listener.GetContextAsync());
                }
            });
        }

        // /androidpublisher/v3/applications/{package}/purchases/{products|subscriptions}/{product}/tokens/{token}[:consume|:acknowledge]
        private static void Answer(HttpListenerContext context)
        {
            // The stub reads no Authorization header and ignores the package and product parts of
            // the path, so it answers on the token alone. The real Google Play Developer API
            // refuses requests that carry no OAuth access token.
            string[] parts = context.Request.Url!.AbsolutePath.Split('/');
            string[] token = Uri.UnescapeDataString(parts[^1]).Split(':');
            bool paid = PaidTokens.TryGetValue(token[0], out DateTime expiry);
            string call = parts.Length == 10 && parts[8] == "tokens" ? $"{context.Request.HttpMethod} {parts[6]}:{token.ElementAtOrDefault(1)}" : string.Empty;
            if (paid && call == "POST products:consume")
            {
                ConsumedTokens[token[0]] = true;
            }

            (int status, string body) = call switch
            {
                "GET products:" => (200, paid
                    ? $"{{\"purchaseState\":0,\"consumptionState\":{(ConsumedTokens.ContainsKey(token[0]) ? 1 : 0)},\"orderId\":\"GPA.{token[0]}\"}}"
                    : "{\"purchaseState\":2,\"consumptionState\":0}"),
                "GET subscriptions:" => (200, paid
                    ? $"{{\"paymentState\":1,\"expiryTimeMillis\":\"{new DateTimeOffset(expiry.ToUniversalTime()).ToUnixTimeMilliseconds()}\"}}"
                    : "{\"paymentState\":0,\"expiryTimeMillis\":\"0\"}"),
                "POST products:consume" or "POST products:acknowledge" => paid ? (204, string.Empty) : (400, "{\"error\":\"the purchase is not paid\"}"),
                _ => (404, "{\"error\":\"not found\"}")
            };
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
            context.Response.Close();
        }
    }
}
