/*
 * Defines a byte flags enum whose only named bit besides None is 0x01.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.InertialMeasurementUnit
{
    [Flags]
    public enum ImuStatusFlags : byte
    {
        None = 0x00,
        IsInertialMeasurementUnitReady = 0x01
    }
}
