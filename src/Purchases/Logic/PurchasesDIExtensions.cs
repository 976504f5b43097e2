/*
 * Registers what an API host needs for purchases: binds the "Purchases" configuration section to
 * PurchasesConfiguration, adds PurchaseGlobalService, then adds the registrations from
 * AddPurchasesDal.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Sellerix.Purchases.DAL.Repository.NpgsqlEF.Extensions;
using Sellerix.Purchases.Logic.GlobalServices;
using Sellerix.Purchases.Web.Area.Areas.Purchase;

namespace Sellerix.Purchases.Logic
{
    /// <summary>
    /// Регистрация зависимостей
    /// </summary>
    public static class PurchasesDIExtensions
    {
        /// <summary>
        /// Регистрация сервисов оплаты для api
        /// </summary>
        public static void AddPurchasesForApi(
            this IServiceCollection services,
            IConfiguration configuration)
        {
            //Configuration
            services.Configure<PurchasesConfiguration>(configuration.GetSection("Purchases"));
            // Scoped lifetime matches IOptionsSnapshot, which is itself scoped, giving one
            // instance per request scope.
            services.AddScoped<PurchaseGlobalService>();

            services.AddPurchasesDal(configuration);
        }
    }
}
