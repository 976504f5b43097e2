/*
 * Registers the purchases data-access services from configuration, then the purchase global
 * service, so an API host sets both up in one call.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Sellerix.Purchases.DAL.Repository.NpgsqlEF.Extensions;
using Sellerix.Purchases.Logic.GlobalServices;

namespace Sellerix.PlatformVersions.Services;

public static class PurchasesDIExtensions
{
    public static void AddPurchasesForApi(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.AddPurchasesDal(configuration);

        // Scoped gives one instance per service scope.
        services.AddScoped<PurchaseGlobalService>();
    }
}
