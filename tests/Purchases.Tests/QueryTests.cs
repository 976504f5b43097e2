/*
 * Checks the filters of PurchaseService.Find and SubscriptionPurchaseService.Find on rows seeded
 * through TestHost. It also checks that both container registrations resolve the service and query
 * the database. Each test uses its own user ids, so rows other tests leave in the shared database
 * cannot pass its filters.
 */
using Microsoft.Extensions.DependencyInjection;
using Sellerix.DAL.IRepositories;
using Sellerix.Purchases.DAL.Models;
using Sellerix.Purchases.Global.Common.Enums;
using Sellerix.Purchases.Logic.GlobalServices;
using Sellerix.Purchases.Logic.Services;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Sellerix.Purchases.Tests
{
    public class QueryTests
    {
        [Fact]
        public void FindByTransactionIgnoresEveryOtherFilter()
        {
            Purchase first = TestHost.Store(201, "find-1", PurchaseStatusType.Bought, "TX-A1");
            Purchase second = TestHost.Store(202, "find-2", PurchaseStatusType.Bought, "tx-b2");
            TestHost.Store(202, "find-3", PurchaseStatusType.Bought, "tx-c3");

            // The test expects transactions matched case-insensitively, with spaces, commas,
            // semicolons and newlines as separators. User 999 and idFrom long.MaxValue would
            // exclude every row, yet both listed rows return. tx-c3 is not listed.
            Assert.Equal(new[] { first.Id, second.Id }, TestHost.Query(repo => PurchaseService.Find(repo, " tx-a1, TX-B2;\n", 999, idFrom: long.MaxValue).Select(x => x.Id).OrderBy(x => x)));
        }

        [Fact]
        public void FindAppliesTheOtherFiltersTogetherWithInclusiveBounds()
        {
            // Only range-1 and range-5 pass every filter; range-0 fails the id range alone.
            TestHost.Store(203, "range-0", PurchaseStatusType.Bought, created: 150);
            Purchase first = TestHost.Store(203, "range-1", PurchaseStatusType.Bought, created: 100);
            TestHost.Store(203, "range-2", PurchaseStatusType.BoughtAndResponseSended, created: 150);
            TestHost.Store(203, "range-3", PurchaseStatusType.Bought, packageId: "com.sellerix.vip", created: 150);
            TestHost.Store(204, "range-4", PurchaseStatusType.Bought, created: 150);
            Purchase last = TestHost.Store(203, "range-5", PurchaseStatusType.Bought, created: 200);
            TestHost.Store(203, "range-6", PurchaseStatusType.Bought, created: 201);

            // The bounds are inclusive: range-1 at exactly 100 and range-5 at exactly 200 pass,
            // while range-6 at 201 fails. range-2 fails on status, range-3 on package and range-4
            // on user. The test relies on ids growing in insert order.
            Assert.Equal(new[] { first.Id, last.Id }, TestHost.Query(repo => PurchaseService.Find(repo, string.Empty, 203, new List<string> { "com.sellerix.gems100" },
                new List<PurchaseSystemType> { PurchaseSystemType.GooglePlay }, new List<PurchaseStatusType> { PurchaseStatusType.Bought }, 100, 200, first.Id, last.Id).Select(x => x.Id).OrderBy(x => x)));
        }

        [Fact]
        public void FindSubscriptionsNarrowsByEachId()
        {
            TestHost.AddSubscriptions((301, 8001), (301, 8002), (302, 8001));

            Assert.Equal(2, TestHost.Query(repo => SubscriptionPurchaseService.Find(repo, userId: 301)).Count);
            Assert.Equal(2, TestHost.Query(repo => SubscriptionPurchaseService.Find(repo, purchaseId: 8001)).Count);
            // Only (301, 8001) matches both, which shows the positional order is purchase id, then
            // user id.
            Assert.Single(TestHost.Query(repo => SubscriptionPurchaseService.Find(repo, 8001, 301)));
        }

        [Fact]
        public void BothRegistrationsResolvePurchaseGlobalServiceWithItsRepositories()
        {
            using ServiceProvider platformVersions = TestHost.CreateProvider(services => PlatformVersions.Services.PurchasesDIExtensions.AddPurchasesForApi(services, TestHost.Configuration));
            foreach (ServiceProvider provider in new[] { TestHost.Provider, platformVersions })
            {
                using IServiceScope scope = provider.CreateScope();
                Assert.NotNull(scope.ServiceProvider.GetRequiredService<PurchaseGlobalService>());
                // User -1 matches nothing, but each provider still runs a real query through its
                // repository library.
                Assert.Empty(PurchaseService.Find(scope.ServiceProvider.GetRequiredService<IRepositoryLibrary>(), userId: -1));
            }
        }
    }
}
