using SmartAssembly.Attributes.Integration;

// <summary>
// Defines Calveria' Constitution Enumeration.
// </summary>
namespace Integration
{
    /// <summary>
    /// Enumeration for Calveria Constitution holding the Constitution names.
    /// </summary>
    [DoNotObfuscateType, DoNotObfuscate]
    public enum ABConstitution
    {
        /// <summary>
        /// Names are kept by the attributes, so they stay stable when stored or bound by name.
        /// </summary>
        Individual,
        Partnership,
        PrivateLtd,
        PublicLtd,
        Proprietorship
    }
}
