using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu
{
    /// <summary>
    /// The header of a firmware update parcel: the size of its data, its type and its place in the
    /// parcel sequence.
    /// </summary>
    public interface IDeviceFirmwareUpdateParcelHeader : IEquatable<IDeviceFirmwareUpdateParcelHeader>
    {
        ParcelDataByteLength DataParcelSize { get; }

        DfuParcelTypes DfuParcelTypes { get; }

        int SequenceNumber { get; }
    }
}
