/*
 * Processing stages of a purchase row, kept by these fixed numeric values.
 */
namespace Sellerix.Purchases.Global.Common.Enums
{
    public enum PurchaseStatusType
    {
        PurchaseSended = 0,
        Bought = 1,
        BoughtAndResponseNotSended = 2,
        BoughtAndResponseSended = 3
    }
}
