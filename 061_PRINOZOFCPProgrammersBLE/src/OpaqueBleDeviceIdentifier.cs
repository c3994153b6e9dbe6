/*
 * Immutable record bundling a version, an untyped identifier object and its kind, exposed through
 * IOpaqueBleDeviceIdentifier.
 */
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using System;

namespace PRINOZO.FCP.Programmers.BLE
{
    public record OpaqueBleDeviceIdentifier(
            Version IdentifierVersion,
            object OpaqueIdentifier,
            OpaqueBleDeviceIdentifierType Type) : IOpaqueBleDeviceIdentifier
    {
    }
}
