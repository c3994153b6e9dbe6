/*
 * Attribute for fields and properties that carries a characteristic name; the constructor throws
 * for a null, empty or whitespace name.
 */
using System;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Programmers.Connection
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class GattCharacteristicNameAttribute : Attribute
    {
        public string Name { get; }

        public GattCharacteristicNameAttribute(string name)
        {
            Name = name.ThrowIfNullOrWhiteSpace(nameof(name));
        }
    }
}
