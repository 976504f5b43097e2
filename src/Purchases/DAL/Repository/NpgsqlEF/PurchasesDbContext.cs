using Microsoft.EntityFrameworkCore;
using Sellerix.Purchases.DAL.Models;

namespace Sellerix.Purchases.DAL.Repository.NpgsqlEF
{
    /// <summary>
    /// The purchases database; its model is the schema. The host calls SaveChanges when its
    /// request ends.
    /// </summary>
    public class PurchasesDbContext : DbContext
    {
        public PurchasesDbContext(DbContextOptions<PurchasesDbContext> options)
            : base(options)
        {
        }

        public DbSet<Purchase> Purchases => Set<Purchase>();

        public DbSet<SubscriptionPurchase> SubscriptionPurchases => Set<SubscriptionPurchase>();
    }
}
