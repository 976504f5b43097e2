/*
 * Runs one Google Play purchase from the command line and then lists the user's purchases. It
 * reads a user id, token, product id and price from the arguments, and builds the container from
 * appsettings.json in the binary's folder through AddPurchasesForApi. One scope serves the whole
 * run, so the context saved at the end is the one the services inside that scope resolve. Execute
 * gets a grant callback that prints and returns true. A thrown refusal is printed, and the save
 * and the listing still run.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sellerix.DAL.IRepositories;
using Sellerix.Purchases.DAL.Models;
using Sellerix.Purchases.DAL.Repository.NpgsqlEF;
using Sellerix.Purchases.Global.Common.Enums;
using Sellerix.Purchases.Logic;
using Sellerix.Purchases.Logic.GlobalServices;
using Sellerix.Purchases.Logic.Services;
using System;
using System.Globalization;

namespace Sellerix.Purchases.Example
{
    /// <summary>
    /// Does an API host's part: checks one Google Play token for a user, then lists the user's purchases.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Fewer than four arguments print the usage and exit with 1. Extra arguments are
            // ignored.
            if (args.Length < 4)
            {
                Console.WriteLine("usage: Purchases.Example userId token productId price");
                return 1;
            }

            // The invariant culture makes parsing independent of the machine's locale. A
            // non-numeric id throws here, before any service exists.
            long userId = long.Parse(args[0], CultureInfo.InvariantCulture);
            // AppContext.BaseDirectory ends with a directory separator, so plain concatenation
            // gives a full path.
            IConfiguration configuration = new ConfigurationBuilder().AddJsonFile(AppContext.BaseDirectory + "appsettings.json").Build();
            ServiceCollection services = new ServiceCollection();
            // Only warnings and errors reach the console.
            services.AddLogging(logging => logging.AddConsole().SetMinimumLevel(LogLevel.Warning));
            services.AddPurchasesForApi(configuration);
            using ServiceProvider provider = services.BuildServiceProvider();
            using IServiceScope scope = provider.CreateScope();
            PurchasesDbContext context = scope.ServiceProvider.GetRequiredService<PurchasesDbContext>();
            // EnsureCreated builds the schema from the model only when the database is absent. It
            // does not alter an existing one.
            context.Database.EnsureCreated();

            try
            {
                // The callback's true return tells the service the grant succeeded.
                scope.ServiceProvider.GetRequiredService<PurchaseGlobalService>().Execute(
                    userId, PurchaseSystemType.GooglePlay, args[1], string.Empty, args[2], float.Parse(args[3], CultureInfo.InvariantCulture),
                    () =>
                    {
                        Console.WriteLine($"Granted {args[2]} to user {userId}");
                        return true;
                    });
            }
            catch (Exception exception)
            {
                // Any exception lands here, not only a refusal of the receipt, and the run
                // continues.
                Console.WriteLine($"Purchase refused: {exception.Message}");
            }
            // This runs outside the try, so tracked changes are saved whether or not Execute
            // threw.
            context.SaveChanges();

            Console.WriteLine($"Purchases of user {userId}:");
            // Only the user filter is set; every other filter keeps its default.
            foreach (Purchase purchase in PurchaseService.Find(scope.ServiceProvider.GetRequiredService<IRepositoryLibrary>(), userId: userId))
            {
                Console.WriteLine($"{purchase.Id} {purchase.TransactionId} {purchase.PackageId} {purchase.Status}");
            }
            // The exit code is 0 even when the purchase was refused.
            return 0;
        }
    }
}
