/*
 * Collects the firmware-update command objects as properties; a caller picks one, then either
 * awaits its async method or builds an IPiccoloCommand from it. The V1a members sit beside their
 * V1 counterparts and return wider responses; for example, GetStatusV1a adds
 * ParcelWriteInProgress.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDeviceFirmwareUpdateSubsystem
    {
        IDfuRequestV1Command RequestV1 { get; }

        IDfuWriteParcelV1Command WriteParcelV1 { get; }

        IDfuGetCapabilitiesV1Command GetCapabilitiesV1 { get; }

        IDfuGetControlFlagsV1Command GetControlFlagsV1 { get; }

        IDfuGetControlParcelCapabilitiesV1Command GetControlParcelCapabilitiesV1 { get; }

        IDfuGetPackageCapabilitiesV1Command GetPackageCapabilitiesV1 { get; }

        IDfuGetPackageInfoV1Command GetPackageInfoV1 { get; }

        IDfuGetPackageInfoV1aCommand GetPackageInfoV1a { get; }

        IDfuGetRequestCapabilitiesV1Command GetRequestCapabilitiesV1 { get; }

        IDfuGetScriptCapabilitiesV1Command GetScriptCapabilitiesV1 { get; }

        IDfuGetStatusV1Command GetStatusV1 { get; }

        IDfuGetStatusV1aCommand GetStatusV1a { get; }

        IDfuHashNvmBlockV1Command HashNvmBlockV1 { get; }

        IDfuNoOpV1Command NoOpV1 { get; }

        IDfuSetControlFlagsV1Command SetControlFlagsV1 { get; }

        /// <summary>
        /// Unlike WriteParcelV1, this takes an explicit parcel size, and its CRC argument is not
        /// nullable.
        /// </summary>
        IDfuWriteParcelAsyncV1Command WriteParcelAsyncV1 { get; }

    }
}
