/*
 * Groups DFU agent states into two transfer stages, one for the application image package and one
 * for the parameter script package, so callers can test a state against a stage instead of against
 * single states.
 */
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer
{
    public static class DfuStatesV1Extensions
    {
        /// <summary>
        /// True only for ReadyToDownload, DownloadingImagePackage and ImagePackageValidated; a
        /// state outside these three gives false.
        /// </summary>
        public static bool IsInApplicationPackageTransferStage(this DfuStatesV1 upgradeState)
        {
            var result = (upgradeState == DfuStatesV1.ReadyToDownload) ||
                         (upgradeState == DfuStatesV1.DownloadingImagePackage) ||
                         (upgradeState == DfuStatesV1.ImagePackageValidated);

            return result;
        }

        /// <summary>
        /// True only for DownloadingScriptPackage, ValidatingScriptPackage and
        /// ScriptPackageValidated; ImagePackageValidated is not counted here.
        /// </summary>
        public static bool IsInParameterScriptPackageTransferStage(this DfuStatesV1 upgradeState)
        {
            var result = (upgradeState == DfuStatesV1.DownloadingScriptPackage) ||
                         (upgradeState == DfuStatesV1.ValidatingScriptPackage) ||
                         (upgradeState == DfuStatesV1.ScriptPackageValidated);

            return result;
        }
    }
}
