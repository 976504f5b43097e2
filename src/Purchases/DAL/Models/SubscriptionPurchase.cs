/*
 * A stored subscription of one user, tied to a purchase id, with its expiry.
 */
namespace Sellerix.Purchases.DAL.Models
{
    public class SubscriptionPurchase
    {
        public long Id { get; set; }
        public long UserId { get; set; }
        public long PurchaseId { get; set; }
        // Seconds since CustomDate's reference date.
        public int ExpiredAt { get; set; }
    }
}
