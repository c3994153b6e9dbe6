using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization.Parcelizers
{
    /// <summary>
    /// Parcelizer for NVM transfers that support variable parcel lengths to
    /// control retry for different length length parcels based on historical result.
    /// </summary>
    public interface IVariableLengthMaximumParcelLengthParcelizer : IContentParcelizer
    {
        /// <summary>
        /// Maximum data parcel length after requesting ratcheting it down in step size of 1 byte until a retry error does not occur.
        /// The maximum length value persists for the remainder of the transfer when requested, and can only ratchet down in 1 byte increment steps.
        /// </summary>
        ParcelDataByteLength MostRecentMaximumParcelLengthUsedAtEndOfAsset { get; }
    }
}
