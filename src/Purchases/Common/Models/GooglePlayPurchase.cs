/*
 * Checks and settles one Google Play purchase token over HTTP against the configured API base URL.
 * The constructor builds the package's purchases URL once. Every call appends a token path to it
 * and goes through Send, which makes a synchronous request on one shared client and returns the
 * body and whether the status was a success. PurchaseItem and SubscriptionItem GET the token
 * through Check and read the state from the JSON. FinalizeTxn repeats the product check and
 * consumes only a paid token, while AcknowledgeItem posts with no check first.
 */
using Sellerix.Purchases.Global.Common.Enums;
using Sellerix.Purchases.Web.Area.Areas.Purchase;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text.Json;

namespace Sellerix.Purchases.Common.Models
{
    /// <summary>
    /// A Google Play purchase: the receipt is the purchase token, checked against the Google Play
    /// Developer API (androidpublisher v3).
    /// </summary>
    public class GooglePlayPurchase : AbstractPurchase
    {
        /// <summary>
        /// This is static, so every instance shares one client and its connections.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        private readonly string _purchasesUrl;

        public GooglePlayPurchase(string token, string productId, float price, string fullPrice, PurchasesConfiguration configuration)
            : base(PurchaseSystemType.GooglePlay, token, productId, price, fullPrice)
        {
            _purchasesUrl = $"{configuration.GooglePlayApiUrl.TrimEnd('/')}/androidpublisher/v3/applications/{Uri.EscapeDataString(configuration.GooglePlayPackageName)}/purchases/";
        }

        public override bool PurchaseItem(out List<string>? logs, out string extTransactionId, out string response)
        {
            JsonElement? answer = Check("products", out logs, out response);
            // purchaseState 0 is purchased; 1 canceled and 2 pending are not paid.
            bool paid = answer?.GetProperty("purchaseState").GetInt32() == 0;
            // A refused check leaves answer null, so the comparison above is false. An answered
            // body without purchaseState makes GetProperty throw KeyNotFoundException.
            extTransactionId = paid ? answer!.Value.GetProperty("orderId").GetString()! : string.Empty;
            return paid;
        }

        public override bool FinalizeTxn(out string extTransactionId, out string response)
        {
            // The && short-circuits, so consume is posted only after the GET finds the token
            // purchased. The response out is the GET's body, not the consume's.
            return PurchaseItem(out _, out extTransactionId, out response)
                && Send(HttpMethod.Post, TokenPath("products", ":consume"), out _);
        }

        public override bool AcknowledgeItem()
        {
            // Success here means only that the store answered with a 2xx status.
            return Send(HttpMethod.Post, TokenPath("products", ":acknowledge"), out _);
        }

        public override bool SubscriptionItem(out List<string>? logs, out DateTime expiredDate, out string response)
        {
            JsonElement? answer = Check("subscriptions", out logs, out response);
            // paymentState 1 is received and 2 a free trial; 0 is pending.
            int? paymentState = answer?.GetProperty("paymentState").GetInt32();
            // A refused check gives a null paymentState, which is neither 1 nor 2.
            bool paid = paymentState == 1 || paymentState == 2;
            // expiryTimeMillis comes as a JSON string, so it is parsed to long first. For example,
            // "86400000" is one day after the Unix epoch, in UTC.
            expiredDate = paid
                ? DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(answer!.Value.GetProperty("expiryTimeMillis").GetString()!, CultureInfo.InvariantCulture)).UtcDateTime
                : DateTime.MinValue;
            return paid;
        }

        // The store's answer to a GET of the token, null when it refuses; the logs say what it answered.
        private JsonElement? Check(string kind, out List<string>? logs, out string response)
        {
            // The response is the body whether or not the status was a success, so the log line
            // also carries error answers.
            bool answered = Send(HttpMethod.Get, TokenPath(kind, string.Empty), out response);
            logs = new List<string> { $"Google Play answered for {kind} {PackageId}: {response}" };
            // Only a success is parsed. A success body that is not JSON throws JsonException.
            return answered ? JsonSerializer.Deserialize<JsonElement>(response) : null;
        }

        private string TokenPath(string kind, string action)
        {
            // EscapeDataString also escapes ':', so a colon inside the token cannot be mistaken
            // for the ":consume" or ":acknowledge" suffix. The result has the form
            // "products/gems100/tokens/abc:consume".
            return $"{kind}/{Uri.EscapeDataString(PackageId)}/tokens/{Uri.EscapeDataString(Data)}{action}";
        }

        private bool Send(HttpMethod method, string path, out string body)
        {
            using HttpResponseMessage message = Client.Send(new HttpRequestMessage(method, _purchasesUrl + path));
            using StreamReader reader = new StreamReader(message.Content.ReadAsStream());
            // The body is read before the status is looked at, for errors as well.
            body = reader.ReadToEnd();
            // Any 2xx counts, so a 204 with an empty body is a success. Network failures throw
            // from Client.Send instead of returning false.
            return message.IsSuccessStatusCode;
        }
    }
}
