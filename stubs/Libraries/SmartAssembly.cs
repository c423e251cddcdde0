// Stand-in for the SmartAssembly obfuscator's marker attributes (no registry serves them).
// They only mark types and members to be left alone by the obfuscator; they do nothing at run time.
using System;

namespace SmartAssembly.Attributes.Integration
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public sealed class DoNotObfuscateTypeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public sealed class DoNotObfuscateAttribute : Attribute
    {
    }
}
