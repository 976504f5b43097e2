/*
 * Gives subscription rows as a query on the scope's context. Removals are only staged, and they
 * reach the database when that context is saved.
 */
using Sellerix.Purchases.DAL.Models;
using System.Linq;

namespace Sellerix.Purchases.DAL.Repository.NpgsqlEF
{
    public class SubscriptionPurchaseRepository : ISubscriptionPurchaseRepository
    {
        private readonly PurchasesDbContext _context;

        public SubscriptionPurchaseRepository(PurchasesDbContext context)
        {
            _context = context;
        }

        public IQueryable<SubscriptionPurchase> Query()
        {
            // Nothing runs until the query is enumerated. Rows read from it are tracked and can be
            // passed to Remove.
            return _context.SubscriptionPurchases;
        }

        public void Remove(SubscriptionPurchase subscriptionPurchase)
        {
            // Only tracked; the host's SaveChanges deletes the row.
            _context.SubscriptionPurchases.Remove(subscriptionPurchase);
        }
    }
}
