/*
 * Names the bank transfer modes a payment can use; RTGS is 0.
 */
using SmartAssembly.Attributes.Integration;

namespace Integration
{
    [DoNotObfuscateType, DoNotObfuscate]
    public enum AbPaymentMode
    {
        RTGS,
        NEFT,
        IMPS,
        A2A
    }
}
