/*
 * Reads subscription rows as a query and stages one row's removal.
 */
using Sellerix.Purchases.DAL.Models;
using System.Linq;

namespace Sellerix.Purchases.DAL.Repository
{
    public interface ISubscriptionPurchaseRepository
    {
        IQueryable<SubscriptionPurchase> Query();

        void Remove(SubscriptionPurchase subscriptionPurchase);
    }
}
