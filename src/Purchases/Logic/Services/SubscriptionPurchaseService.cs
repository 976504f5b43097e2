/*
 * Returns a deferred query over subscription purchases, narrowed by user and purchase ID when
 * given. With neither, it covers every row.
 */
using Sellerix.DAL.IRepositories;
using Sellerix.Purchases.DAL.Models;
using Sellerix.Purchases.DAL.Repository;
using System.Linq;

namespace Sellerix.Purchases.Logic.Services
{
    public class SubscriptionPurchaseService
    {
        public static IQueryable<SubscriptionPurchase> Find(IRepositoryLibrary repo, long? purchaseId = null, long? userId = null)
        {
            IQueryable<SubscriptionPurchase> result = repo.Get<ISubscriptionPurchaseRepository>().Query();
            // Filters combine with AND, and each is applied only when its argument has a value.
            if (userId.HasValue)
            {
                result = result.Where(x => x.UserId == userId.Value);
            }
            if (purchaseId.HasValue)
            {
                result = result.Where(x => x.PurchaseId == purchaseId.Value);
            }
            return result;
        }
    }
}
