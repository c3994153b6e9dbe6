/*
 * Declares an obsolete factory contract for the async parcel-write command. Both overloads build a
 * command whose result is typed DfuErrors.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.WriteParcelAsyncV1 instead.")]
    public interface IDeviceFirmwareUpgradeAsyncWriteParcelCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The checksum is a nullable ushort that defaults to null, so callers may leave it out.
        /// </summary>
        IPiccoloCommand<DfuErrors> CreateCommand(DfuParcelTypes    parcelType
                                               , int               sequenceNumber
                                               , IReadOnlyCollection<byte>        data
                                               , ushort?                           dataChecksum = null);

        /// <summary>
        /// Takes the parcel fields bundled in one IDeviceFirmwareUpdateParcel instead of passing
        /// them separately.
        /// </summary>
        IPiccoloCommand<DfuErrors> CreateCommand(IDeviceFirmwareUpdateParcel parcel);
    }
}
