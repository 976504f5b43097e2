/*
 * A single language, English, which is also the default value, 0.
 */
namespace Sellerix.Purchases.Global.Common.Enums
{
    public enum LanguageCodeType
    {
        English
    }
}
