using Sellerix.Purchases.DAL.Models;
using Sellerix.Purchases.Global.Common.Enums;
using System.Linq;

namespace Sellerix.Purchases.DAL.Repository
{
    public interface IPurchaseRepository
    {
        IQueryable<Purchase> Query();

        Purchase? GetByTypeAndReceipt(PurchaseSystemType purchaseType, string data);

        /// <summary>
        /// Stores the row at once and returns it with its Id.
        /// </summary>
        Purchase Create(long userId, short purchaseSystem, PurchaseStatusType status, string data, string transactionId, string response, string packageId, string comment, float price, string fullPrice, int created);
    }
}
