/*
 * Splits parameter script bytes into parcels. The constructor computes a CRC32 over the bytes and
 * hands it to ContentParcelizer with the first sequence number fixed at 1 and no NVM encoding. The
 * base class builds the fixed-size data parcels. This class supplies the begin parcel, which
 * carries the data length at sequence 1, and the end parcel, which carries the checksum at
 * FirstSequenceNumber + TotalParcelCount - 1. For example, 300 bytes at a 256-byte payload give
 * 300/256 = 1 parcel, plus 1 for the remainder, plus 2 control parcels, so 4 in total. The data
 * parcels take sequences 2 and 3, and the end parcel takes 4.
 */
namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization.Parcelizers
{
    using Force.Crc32;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels;
    using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    
    /// <summary>
    /// A concrete, non-abstract parameter script parcelizer
    /// </summary>
    public class ParameterScriptDataParcelizer : ContentParcelizer
    {
        /// <summary>
        /// See <see cref="IContentParcelizer.ContentIdentifier"/>
        /// </summary>
        public override string ContentIdentifier => FormattableString.Invariant($"{this.TotalParcelCount} parcels of parameter script data");

        /// <summary>
        /// Ctor; computes the CRC32 checksum of the parameter script data.
        /// </summary>
        public ParameterScriptDataParcelizer(
            IReadOnlyList<byte> parameterScriptData,
            IDeviceFirmwareUpdateParcelFactory parcelFactory,
            ParcelDataByteLength dataParcelPayloadLength)
        : base(parcelFactory, dataParcelPayloadLength, (int)Crc32Algorithm.Compute(parameterScriptData.ToArray()), parameterScriptData, 1, NvmParcelDataEncoding.None)
        { }

        /// <summary>
        /// See <see cref="ContentParcelizer.StartDataControlParcel"/>
        /// </summary>
        /// <returns></returns>
        public override IDeviceFirmwareUpdateParcel StartDataControlParcel()
            => ParcelFactory.CreateBeginParameterScriptDataControlParcel(this.FirstSequenceNumber, NonvolatileData.Count);

        /// <summary>
        /// See <see cref="ContentParcelizer.EndDataControlParcel"/>
        /// </summary>
        /// <returns></returns>
        public override IDeviceFirmwareUpdateParcel EndDataControlParcel()
            => ParcelFactory.CreateEndParameterScriptDataControlParcel(this.FirstSequenceNumber + TotalParcelCount - 1, DataParcelContentChecksum.Value);
        
        /// <summary>
        /// Builds diagnostic text only. The script length comes from NonvolatileData, which the
        /// base constructor has already checked is not null.
        /// </summary>
        public override string ToString()
            => $"{nameof(ParameterScriptDataParcelizer)} sequence number: {this.FirstSequenceNumber},  parcel count: {this.TotalParcelCount}, script data length: {this.NonvolatileData?.Count}, sequence number: {FirstSequenceNumber}";
    }
}
