/*
 * Creates image parcelizers for the application package and the parameter script package, with the
 * package id and format version taken from the inherited interfaces.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Strategies;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization
{
    public interface IDeviceFirmwareUpdateImageParcelizerFactory : IHasPackageFormatVersion, IHasPackageId
    {
        /// <summary>
        /// The result tuple pairs the parcelizer with a PackageParcelizerCreationError value: None,
        /// AgentMustBeReset or DisableDifferentialDfuAndResetAgent.
        /// </summary>
        Task<(PackageParcelizerCreationError error, IDeviceFirmwareUpdateImageParcelizer parcelizer)> TryGetImageApplicationPackageParcelizerAsync(IDfuGetPackageInfoV1aResponse packageInformation,
                PackageParcelizationConfiguration parcelizerSettings = null);
        /// <summary>
        /// Script parcels default to the TwoFiftySix maximum data length; the script generator and
        /// the voice data migration may be left null.
        /// </summary>
        Task<IDeviceFirmwareUpdateImageParcelizer> GetImageParameterScriptPackageParcelizerAsync(IParameterScriptPackageDataGenerator deviceFirmwareUpdateScriptGenerator = null,
            IVoiceDataFileMigration voiceDataMigration = null,
            ParcelDataByteLength parameterScriptPackageMaxParcelDataLength = ParcelDataByteLength.TwoFiftySix);
    }
}
