using System;

// ReSharper disable once CheckNamespace
namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Marks compiler-generated types as embedded in this assembly.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    { }
}
