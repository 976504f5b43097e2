namespace Sellerix.Purchases.Web.Area.Areas.Purchase
{
    /// <summary>
    /// Store settings, bound from the "Purchases" configuration section.
    /// </summary>
    public class PurchasesConfiguration
    {
        public string GooglePlayApiUrl { get; set; } = string.Empty;

        public string GooglePlayPackageName { get; set; } = string.Empty;
    }
}
