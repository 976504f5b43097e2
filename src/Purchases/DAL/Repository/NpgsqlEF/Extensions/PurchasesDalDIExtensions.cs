using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Sellerix.DAL.IRepositories;

namespace Sellerix.Purchases.DAL.Repository.NpgsqlEF.Extensions
{
    public static class PurchasesDalDIExtensions
    {
        /// <summary>
        /// Registers the context on the connection string named "Purchases" and the repositories,
        /// all scoped to one request.
        /// </summary>
        public static void AddPurchasesDal(
            this IServiceCollection services,
            IConfiguration configuration)
        {
            services.AddDbContext<PurchasesDbContext>(options => options.UseNpgsql(configuration.GetConnectionString("Purchases")));
            services.AddScoped<IPurchaseRepository, PurchaseRepository>();
            services.AddScoped<ISubscriptionPurchaseRepository, SubscriptionPurchaseRepository>();
            services.AddScoped<IRepositoryLibrary, RepositoryLibrary>();
        }
    }
}
