using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Attributes
{
    /// <summary>
    /// Marks a generated Piccolo event manager interface as an extension of the protocol surface.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public sealed class PiccoloEventExtensionAttribute : Attribute
    {
    }
}
