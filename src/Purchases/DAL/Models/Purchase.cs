using Sellerix.Purchases.Global.Common.Enums;

namespace Sellerix.Purchases.DAL.Models
{
    /// <summary>
    /// One store receipt and how far its processing got.
    /// </summary>
    public class Purchase
    {
        public long Id { get; set; }
        public long UserId { get; set; }
        public short PurchaseSystem { get; set; }
        public PurchaseStatusType Status { get; set; }
        // The receipt as the store gave it.
        public string Data { get; set; } = string.Empty;
        public string TransactionId { get; set; } = string.Empty;
        public string Response { get; set; } = string.Empty;
        public string PackageId { get; set; } = string.Empty;
        public string Comment { get; set; } = string.Empty;
        public float Price { get; set; }
        public string FullPrice { get; set; } = string.Empty;
        // Seconds since CustomDate's reference date.
        public int Created { get; set; }
    }
}
