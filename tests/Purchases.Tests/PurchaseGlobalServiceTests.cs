using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Sellerix.Purchases.Common.Models;
using Sellerix.Purchases.DAL.Models;
using Sellerix.Purchases.DAL.Repository;
using Sellerix.Purchases.Global.Common.Enums;
using Sellerix.Purchases.Logic.GlobalServices;
using Sellerix.Purchases.Web.Area.Areas.Purchase;
using Stubs.GooglePlay;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Sellerix.Purchases.Tests
{
    public class PurchaseGlobalServiceTests
    {
        [Fact]
        public void ExecuteGrantsAPaidTokenOnceAndRefusesItToAnotherUser()
        {
            GooglePlayApi.MarkPaid("paid-1");

            Assert.Equal(1, Execute(101, "paid-1"));
            Purchase purchase = Stored("paid-1")!;
            Assert.Equal(PurchaseStatusType.BoughtAndResponseSended, purchase.Status);
            Assert.Equal("GPA.paid-1", purchase.TransactionId);
            // A repeat by the same user grants nothing and does not throw, whereas another user's
            // attempt throws.
            Assert.Equal(0, Execute(101, "paid-1"));
            Assert.Contains("used for another account", Assert.Throws<Exception>(() => Execute(102, "paid-1")).Message);
        }

        [Fact]
        public void ExecuteRefusesAnUnpaidTokenAndAnEmptyReceipt()
        {
            Assert.Contains("\"purchaseState\":2", Assert.Throws<Exception>(() => Execute(103, "unpaid-1")).Message);
            Assert.Null(Stored("unpaid-1"));
            // An empty receipt gets null from PurchaseLibrary, and the test expects it refused
            // with this message.
            Assert.Contains("abstract purchase is null", Assert.Throws<Exception>(() => Execute(103, string.Empty)).Message);
        }

        [Fact]
        public void ExecuteResumesABoughtRowAndRefusesAPurchaseSendedOne()
        {
            GooglePlayApi.MarkPaid("bought-1");
            GooglePlayApi.MarkPaid("sended-1");
            // These rows are seeded directly, each with Response "earlier" from TestHost.Store.
            TestHost.Store(104, "bought-1", PurchaseStatusType.Bought);
            TestHost.Store(104, "sended-1", PurchaseStatusType.PurchaseSended);

            Assert.Equal(1, Execute(104, "bought-1"));
            Purchase purchase = Stored("bought-1")!;
            Assert.Equal(PurchaseStatusType.BoughtAndResponseSended, purchase.Status);
            // The test expects the store's answer appended after the earlier response and a blank
            // line.
            Assert.StartsWith("earlier\r\n\r\n{\"purchaseState\":0", purchase.Response);
            GooglePlay("bought-1").PurchaseItem(out _, out _, out string response);
            // consumptionState 1 shows the resumed row's token was consumed at the store.
            Assert.Contains("\"consumptionState\":1", response);
            Assert.Contains("incorrect purchase status PurchaseSended", Assert.Throws<Exception>(() => Execute(104, "sended-1")).Message);

            // A store that refuses to finalize leaves the row Bought with nothing granted.
            int grants = 0;
            TestHost.Store(104, "bought-unpaid", PurchaseStatusType.Bought);
            // This token was never marked paid, so FinalizeTxn's GET fails the paid check before
            // any consume.
            Assert.Contains("Cannot FinalizeTxn()", Assert.Throws<Exception>(() => Execute(104, "bought-unpaid", () => ++grants > 0)).Message);
            Assert.Equal(0, grants);
        }

        [Fact]
        public void VerifySubscriptionUpdatesTheExpiryRemovesAnExpiredRowAndLeavesAnUnpaidOne()
        {
            DateTime future = DateTime.UtcNow.AddDays(30);
            GooglePlayApi.MarkPaid("sub-future", future);
            GooglePlayApi.MarkPaid("sub-past", DateTime.UtcNow.AddDays(-1));
            TestHost.AddSubscriptions((105, 9001), (105, 9002), (105, 9003));

            Assert.True(Verify(9001, "sub-future"));
            Assert.True(Verify(9002, "sub-past"));
            // The past expiry still verifies as true but deletes its row. The unpaid token gives
            // false and leaves the row.
            Assert.False(Verify(9003, "sub-unpaid"));
            List<SubscriptionPurchase> rows = TestHost.Query(repo => repo.Get<ISubscriptionPurchaseRepository>().Query().Where(x => x.UserId == 105).OrderBy(x => x.PurchaseId));
            Assert.Equal(new long[] { 9001, 9003 }, rows.Select(x => x.PurchaseId));
            // The reference DateTime has no Kind, and subtraction ignores Kind, so this matches
            // CustomDate's UTC count. The int cast truncates the same way. The unpaid row keeps
            // its default of 0.
            Assert.Equal(new[] { (int)(future - new DateTime(2001, 1, 1)).TotalSeconds, 0 }, rows.Select(x => x.ExpiredAt));
        }

        private static int Execute(long userId, string token)
        {
            int grants = 0;
            // Incrementing first makes the expression always true, so the callback both counts and
            // reports success.
            Execute(userId, token, () => ++grants > 0);
            return grants;
        }

        private static void Execute(long userId, string token, Func<bool> buy)
        {
            TestHost.Request(services => services.GetRequiredService<PurchaseGlobalService>().Execute(
                userId, PurchaseSystemType.GooglePlay, token, "com.sellerix.", "gems100", 0.99f, buy));
        }

        private static Purchase? Stored(string token)
        {
            // SingleOrDefault gives null when no row has the token and throws when several do.
            return TestHost.Query(repo => repo.Get<IPurchaseRepository>().Query().Where(x => x.Data == token)).SingleOrDefault();
        }

        private static bool Verify(long purchaseId, string token)
        {
            bool verified = false;
            // The row and the call share one request, so the row is tracked by the context Request
            // saves.
            TestHost.Request(services => verified = services.GetRequiredService<PurchaseGlobalService>().VerifySubscription(
                services.GetRequiredService<ISubscriptionPurchaseRepository>().Query().Single(x => x.PurchaseId == purchaseId), GooglePlay(token), out _, out _));
            return verified;
        }

        private static GooglePlayPurchase GooglePlay(string token)
        {
            return new GooglePlayPurchase(token, "com.sellerix.gems100", 0.99f, "0.99", TestHost.Provider.GetRequiredService<IOptions<PurchasesConfiguration>>().Value);
        }
    }
}
