using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu
{
    /// <summary>
    /// The data a firmware update parcel carries and the checksum over it.
    /// </summary>
    public interface IDeviceFirmwareUpdateParcelData : IEquatable<IDeviceFirmwareUpdateParcelData>
    {
        IReadOnlyList<byte> ParcelData { get; }

        ushort DataChecksum { get; }
    }
}
