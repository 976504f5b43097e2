/*
 * Maps a receipt and store to the purchase class that checks it. Google Play gives a
 * GooglePlayPurchase with the receipt as its token. Every failure is logged as an error and gives
 * null rather than throwing.
 */
using Microsoft.Extensions.Logging;
using Sellerix.Purchases.Global.Common.Enums;
using Sellerix.Purchases.Web.Area.Areas.Purchase;

namespace Sellerix.Purchases.Common.Models
{
    public static class PurchaseLibrary
    {
        /// <summary>
        /// Gives the purchase of the client's store for a receipt; null for an empty receipt or a
        /// store it doesn't know.
        /// </summary>
        public static AbstractPurchase? GetPurchase(
            PurchaseSystemType purchaseSystem,
            string receipt,
            string productId,
            float price,
            string fullPrice,
            LanguageCodeType language,
            PurchasesConfiguration configuration,
            ILogger logger)
        {
            // IsNullOrEmpty lets a receipt of only spaces through to the store.
            if (string.IsNullOrEmpty(receipt))
            {
                logger.LogError("Empty receipt for product {ProductId}", productId);
                return null;
            }

            switch (purchaseSystem)
            {
                case PurchaseSystemType.GooglePlay:
                    return new GooglePlayPurchase(receipt, productId, price, fullPrice, configuration);
                // Any value of PurchaseSystemType other than GooglePlay ends here.
                default:
                    logger.LogError("Unknown purchase system {PurchaseSystem}", purchaseSystem);
                    return null;
            }
        }
    }
}
