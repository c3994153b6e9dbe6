using System;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Marks a frame, response or field whose value is offered to the data providers: Name and
    /// Description label it, Source names where it is read from, Type overrides the value's type;
    /// NoProtocolClass marks a frame that no protocol class of its own stands behind; NameProvider
    /// names the type that names the items of a list value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class GenerateDataProviderAttribute : Attribute
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Source { get; set; }

        public Type Type { get; set; }

        public bool NoProtocolClass { get; set; }

        public Type NameProvider { get; set; }
    }
}
