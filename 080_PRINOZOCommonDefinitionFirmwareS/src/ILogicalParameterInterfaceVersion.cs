using System;

namespace PRINOZO.Common.Definition.FirmwareStructures
{
    /// <summary>
    /// Version of a device's logical parameter interface (LPI): "DeviceClass.Family.Major.Minor.Identifier".
    /// Versions of one family (same device class and family) order by the remaining parts.
    /// </summary>
    public interface ILogicalParameterInterfaceVersion : IComparable<ILogicalParameterInterfaceVersion>, IEquatable<ILogicalParameterInterfaceVersion>
    {
        int DeviceClass { get; }

        int Family { get; }

        int Major { get; }

        int Minor { get; }

        int Identifier { get; }

        long AsInt64();

        static bool operator <(ILogicalParameterInterfaceVersion left, ILogicalParameterInterfaceVersion right) => left.CompareTo(right) < 0;

        static bool operator >(ILogicalParameterInterfaceVersion left, ILogicalParameterInterfaceVersion right) => left.CompareTo(right) > 0;

        static bool operator <=(ILogicalParameterInterfaceVersion left, ILogicalParameterInterfaceVersion right) => left.CompareTo(right) <= 0;

        static bool operator >=(ILogicalParameterInterfaceVersion left, ILogicalParameterInterfaceVersion right) => left.CompareTo(right) >= 0;
    }
}
