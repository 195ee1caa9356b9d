using System;

namespace Sytebex.Core.Utils
{
    /// <summary>
    /// Marks members that are reached only through reflection, such as constructors used by the
    /// JSON deserializer, so code stripping keeps them.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class PreserveAttribute : Attribute
    {
    }
}
