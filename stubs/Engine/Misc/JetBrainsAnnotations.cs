// Stand-in for JetBrains.Annotations (ReSharper's code annotations): the namespace that src imports.
using System;

namespace JetBrains.Annotations
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }
}
