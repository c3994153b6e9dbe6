using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer
{
    public static class DfuErrorsExtensions
    {
        /// <summary>
        /// Only the listed load, init and package errors need an update-agent reset; any other
        /// error code, including one added to DfuErrors later, gives false until it is added here.
        /// </summary>
        public static bool GetIsUpdateAgentResetRequired(this DfuErrors errorCode)
        {
            var needsReset = (errorCode == DfuErrors.SwLoadLddAppId)
                          || (errorCode == DfuErrors.SwLoadLddHwVer)
                          || (errorCode == DfuErrors.SwLoadLddSwVer)
                          || (errorCode == DfuErrors.SwLoadLddDataChk)
                          || (errorCode == DfuErrors.SwLoadLddInitProcess)
                          || (errorCode == DfuErrors.SwLoadInitDeviceIdMismatch)
                          || (errorCode == DfuErrors.SwLoadInitSoftwareVersionInconsistent)
                          || (errorCode == DfuErrors.SwLoadInitDataInitFailed)
                          || (errorCode == DfuErrors.AppPackageInvalidSequence)
                          || (errorCode == DfuErrors.AppPackageParcelSize)
                          || (errorCode == DfuErrors.AppPackageIncomplete)
                          || (errorCode == DfuErrors.PsInitAppHeaderInvalid)
                          || (errorCode == DfuErrors.PsInitTransferFailure)
                          || (errorCode == DfuErrors.PsPackageIncomplete);

            return needsReset;
        }
    }
}
