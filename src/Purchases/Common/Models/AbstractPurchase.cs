using Sellerix.Purchases.Global.Common.Enums;
using System;
using System.Collections.Generic;

namespace Sellerix.Purchases.Common.Models
{
    /// <summary>
    /// One receipt of one store, and the calls that check and settle it with that store.
    /// </summary>
    public abstract class AbstractPurchase
    {
        protected AbstractPurchase(PurchaseSystemType purchaseType, string data, string packageId, float price, string fullPrice)
        {
            PurchaseType = purchaseType;
            Data = data;
            PackageId = packageId;
            Price = price;
            FullPrice = fullPrice;
        }

        public PurchaseSystemType PurchaseType { get; }

        // The receipt as it is stored.
        public string Data { get; }

        public string PackageId { get; }

        public float Price { get; }

        public string FullPrice { get; }

        // Id of the stored purchase row.
        public long OrderId { get; set; }

        public abstract bool PurchaseItem(out List<string>? logs, out string extTransactionId, out string response);

        public abstract bool FinalizeTxn(out string extTransactionId, out string response);

        public abstract bool AcknowledgeItem();

        public abstract bool SubscriptionItem(out List<string>? logs, out DateTime expiredDate, out string response);
    }
}
