namespace Sellerix.Purchases.Global.Common.Enums
{
    /// <summary>
    /// The client's store; stored as a short.
    /// </summary>
    public enum PurchaseSystemType
    {
        GooglePlay = 1
    }
}
