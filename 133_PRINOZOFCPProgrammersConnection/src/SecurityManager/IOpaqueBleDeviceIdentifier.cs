using System;

namespace PRINOZO.FCP.Programmers.Connection.SecurityManager
{
    /// <summary>
    /// An identifier a programmer keeps for a device in place of its address.
    /// </summary>
    public interface IOpaqueBleDeviceIdentifier
    {
        Version IdentifierVersion { get; }

        object OpaqueIdentifier { get; }

        OpaqueBleDeviceIdentifierType Type { get; }
    }
}
