/*
 * Builds a deferred, filtered query over purchases from the repository library. A transaction-ID
 * filter, parsed into lowercase codes by GetCodeFromString, takes priority and returns at once.
 * Otherwise each supplied criterion narrows the query in turn.
 */
using Sellerix.DAL.IRepositories;
using Sellerix.Purchases.DAL.Models;
using Sellerix.Purchases.DAL.Repository;
using Sellerix.Purchases.Global.Common.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sellerix.Purchases.Logic.Services
{
    public class PurchaseService
    {
        /// <summary>
        /// Delimiters for splitting a pasted list of codes: space, comma, slash, semicolon and line
        /// breaks.
        /// </summary>
        public static readonly char[] Separate = new[] { ' ', ',', '/', ';',  '\n', '\r' };

        public static IQueryable<Purchase> Find(IRepositoryLibrary repo, string transactionIdFilter = null, long? userId = null, List<string> shopItemTypes = null, List<PurchaseSystemType> purchaseSystemTypes = null, List<PurchaseStatusType> purchaseStatusTypes = null, int? completedOnFrom = null, int? completedOnTo = null, long? idFrom = null, long? idTo = null)
        {
            IQueryable<Purchase> result = repo.Get<IPurchaseRepository>().Query();

            if (!string.IsNullOrEmpty(transactionIdFilter))
            {
                List<string> transactionId = GetCodeFromString(transactionIdFilter).ToList();
                // Returns here, so every other filter is ignored whenever transaction IDs are
                // given. Stored IDs are lowercased to match the lowercased codes.
                return result.Where(x => transactionId.Contains(x.TransactionId.ToLower()));
            }
            if (userId.HasValue)
            {
                result = result.Where(x => x.UserId == userId.Value);
            }
            // A null or empty list adds no condition rather than matching nothing; the two enum
            // lists below work the same way.
            if (shopItemTypes != null && shopItemTypes.Count > 0)
            {
                result = result.Where(x => shopItemTypes.Contains(x.PackageId));
            }
            if (purchaseSystemTypes != null && purchaseSystemTypes.Count > 0)
            {
                // Enum values are cast to short to compare with the stored PurchaseSystem value.
                IEnumerable<short> purchaseSystems = purchaseSystemTypes.Select(x => (short)x);
                result = result.Where(x => purchaseSystems.Contains(x.PurchaseSystem));
            }
            if (purchaseStatusTypes != null && purchaseStatusTypes.Count > 0)
            {
                result = result.Where(x => purchaseStatusTypes.Contains(x.Status));
            }
            // These bounds apply to Created, and both they and the Id bounds below are inclusive.
            if (completedOnFrom.HasValue)
            {
                result = result.Where(x => x.Created >= completedOnFrom.Value);
            }
            if (completedOnTo.HasValue)
            {
                result = result.Where(x => x.Created <= completedOnTo.Value);
            }
            if (idFrom.HasValue)
            {
                result = result.Where(x => x.Id >= idFrom.Value);
            }
            if (idTo.HasValue)
            {
                result = result.Where(x => x.Id <= idTo.Value);
            }
            return result;
        }

        public static IEnumerable<string> GetCodeFromString(string str)
        {
            // Example: " AB1, cd2;;\nX3 " gives ab1, cd2 and x3, because empty pieces from
            // repeated delimiters are dropped.
            return str.Trim(Separate).Split(Separate, StringSplitOptions.RemoveEmptyEntries).Select(x => x.ToLower().Trim(Separate));
        }

    }
}
