/*
 * Reads and writes purchase rows through the scope's PurchasesDbContext. Query hands out the whole
 * set for callers to filter. GetByTypeAndReceipt returns the first row of one store with exactly
 * that receipt, or null.
 */
using Sellerix.Purchases.DAL.Models;
using Sellerix.Purchases.Global.Common.Enums;
using System.Linq;

namespace Sellerix.Purchases.DAL.Repository.NpgsqlEF
{
    public class PurchaseRepository : IPurchaseRepository
    {
        private readonly PurchasesDbContext _context;

        public PurchaseRepository(PurchasesDbContext context)
        {
            _context = context;
        }

        public IQueryable<Purchase> Query()
        {
            return _context.Purchases;
        }

        public Purchase? GetByTypeAndReceipt(PurchaseSystemType purchaseType, string data)
        {
            // The cast happens outside the lambda, so the query compares the short column with a
            // plain value.
            short purchaseSystem = (short)purchaseType;
            // With several matching rows, whichever the database yields first is returned.
            return _context.Purchases.FirstOrDefault(x => x.PurchaseSystem == purchaseSystem && x.Data == data);
        }

        public Purchase Create(long userId, short purchaseSystem, PurchaseStatusType status, string data, string transactionId, string response, string packageId, string comment, float price, string fullPrice, int created)
        {
            Purchase purchase = new Purchase
            {
                UserId = userId,
                PurchaseSystem = purchaseSystem,
                Status = status,
                Data = data,
                TransactionId = transactionId,
                Response = response,
                PackageId = packageId,
                Comment = comment,
                Price = price,
                FullPrice = fullPrice,
                Created = created
            };
            // The context is shared within the scope, so the SaveChanges below also writes every
            // other change already pending in it.
            _context.Purchases.Add(purchase);
            // Saved at once, so the caller reads the generated Id.
            _context.SaveChanges();
            return purchase;
        }
    }
}
