using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Sellerix.Common;
using Sellerix.DAL.IRepositories;
using Sellerix.Purchases.DAL.Models;
using Sellerix.Purchases.DAL.Repository;
using Sellerix.Purchases.DAL.Repository.NpgsqlEF;
using Sellerix.Purchases.Global.Common.Enums;
using Sellerix.Purchases.Logic;
using Stubs.GooglePlay;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Sellerix.Purchases.Tests
{
    /// <summary>
    /// Joins the library as an API host does, on this run's own database and store stand-in, and
    /// saves a request's changes when it ends.
    /// </summary>
    public static class TestHost
    {
        public static readonly IConfiguration Configuration = CreateConfiguration();

        /// <summary>
        /// This relies on Configuration being initialized first, which its textual position
        /// ensures.
        /// </summary>
        public static readonly ServiceProvider Provider = CreateProvider(services => services.AddPurchasesForApi(Configuration));

        static TestHost()
        {
            Request(services =>
            {
                PurchasesDbContext context = services.GetRequiredService<PurchasesDbContext>();
                // Dropping first means the schema always matches the current model. PostgreSQL
                // must be reachable at the configured connection string.
                context.Database.EnsureDeleted();
                context.Database.EnsureCreated();
            });
        }

        public static ServiceProvider CreateProvider(Action<IServiceCollection> addPurchases)
        {
            ServiceCollection services = new ServiceCollection();
            // Logging is registered with no providers, so log calls write nowhere.
            services.AddLogging();
            addPurchases(services);
            return services.BuildServiceProvider();
        }

        public static void Request(Action<IServiceProvider> request)
        {
            using IServiceScope scope = Provider.CreateScope();
            request(scope.ServiceProvider);
            // This is skipped when the action throws, so changes tracked only in the context are
            // discarded with the scope. Rows written by Create were already saved.
            scope.ServiceProvider.GetRequiredService<PurchasesDbContext>().SaveChanges();
        }

        public static List<T> Query<T>(Func<IRepositoryLibrary, IQueryable<T>> query)
        {
            List<T> rows = new List<T>();
            // ToList materializes the rows before the scope and its context are disposed.
            Request(services => rows = query(services.GetRequiredService<IRepositoryLibrary>()).ToList());
            return rows;
        }

        public static Purchase Store(long userId, string token, PurchaseStatusType status, string transactionId = "", string packageId = "com.sellerix.gems100", int created = 0)
        {
            Purchase? purchase = null;
            Request(services => purchase = services.GetRequiredService<IPurchaseRepository>().Create(
                userId, (short)PurchaseSystemType.GooglePlay, status, token, transactionId, "earlier", packageId, string.Empty, 0.99f, "0.99", created == 0 ? CustomDate.Now : created));
            return purchase!;
        }

        public static void AddSubscriptions(params (long UserId, long PurchaseId)[] rows)
        {
            // The rows are added to the context and inserted by Request's SaveChanges. ExpiredAt
            // stays 0.
            Request(services => services.GetRequiredService<PurchasesDbContext>().AddRange(rows.Select(x => new SubscriptionPurchase { UserId = x.UserId, PurchaseId = x.PurchaseId })));
        }

        private static IConfiguration CreateConfiguration()
        {
            TcpListener freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            string storeUrl = $"http://127.0.0.1:{((IPEndPoint)freePort.LocalEndpoint).Port}";
            freePort.Stop();
            GooglePlayApi.Start(storeUrl);
            return new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:Purchases"] = "Host=localhost;Port=5432;Username=postgres;Password=postgres;Database=purchases_tests",
                ["Purchases:GooglePlayApiUrl"] = storeUrl,
                ["Purchases:GooglePlayPackageName"] = "com.sellerix.tests"
            }).Build();
        }
    }
}
