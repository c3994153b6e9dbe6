/*
 * Decides whether a DFU error code reported by the device's update agent is one that calls for an
 * agent reset before a package can be transferred again.
 */
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer
{
    public static class DfuErrorsExtensions
    {
        /// <summary>
        /// Returns true only when the code equals one of nine distinct error codes covering DFU ID,
        /// package version, CRC, integrity, NVM data, parcel sequence, parcel data, script file ID
        /// and script data validation; every other code gives false.
        /// </summary>
        public static bool GetIsUpdateAgentResetRequired(this DfuErrors errorCode)
        {
            var needsReset = (errorCode == DfuErrors.BadDfuId)
                          || (errorCode == DfuErrors.UnsupportedPackageVersion)
                          || (errorCode == DfuErrors.UnsupportedPackageVersion)
                          || (errorCode == DfuErrors.BadPackageCrc)
                          || (errorCode == DfuErrors.PackageIntegrityFailed)
                          || (errorCode == DfuErrors.BadDfuId)
                          || (errorCode == DfuErrors.UnsupportedPackageVersion)
                          || (errorCode == DfuErrors.NvmDataValidationFailed)
                          || (errorCode == DfuErrors.BadParcelSequenceNumber)
                          || (errorCode == DfuErrors.ParcelDataError)
                          || (errorCode == DfuErrors.PackageIntegrityFailed)
                          || (errorCode == DfuErrors.BadScriptFileId)
                          || (errorCode == DfuErrors.ScriptDataValidationFailed)
                          || (errorCode == DfuErrors.ScriptDataValidationFailed);

            return needsReset;
        }
    }
}
