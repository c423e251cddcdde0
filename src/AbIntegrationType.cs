/*
 * Names each external service an integration can be set to use; NotRequired comes first, so it
 * takes value 0 and is what an unset or default value of this enum reads as.
 */
using SmartAssembly.Attributes.Integration;

namespace Integration
{
    [DoNotObfuscateType, DoNotObfuscate]
    public enum AbIntegrationType
    {
        NotRequired,
        ICICI_Payment,
        ICICI_EasyPay,
        RazorPay,
        PayTM,
        Amazon,
        Shopify,
        ExpressTDS,
        CashFree,
        Indiamart,
        PineLab,
        OneAssist,
        ExpressGST,
        HDFC_Payment,
        Nepal_CBMS,
        BajajFinance,
        Mobikwik,
        HDBFinance,
        Shopse,
        WooCommerce,
        HSBC_Payment,
        IDFC_Finance,
        Vinculum,
        DMIFinance,
        Axis_Payment
    }

}
