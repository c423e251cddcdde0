using SmartAssembly.Attributes.Integration;
using System;

// <summary>
// Defines Calveria' Firm Type Enumeration.
// </summary>
namespace Integration
{
    /// <summary>
    /// Enumeration for Calveria Firm Types holding the Constitution names.
    /// </summary>
    [DoNotObfuscateType, DoNotObfuscate]
    public enum AbFirmType
    {
        /// <summary>
        /// None is zero, so an unset field reads as None and not Individual.
        /// </summary>
        None,
        Individual,
        Proprietor,
        Partner,
        LLP,
        Company,
        Overseas,
        CooperativeSociety
    }
}
