/*
 * Gathers the update steps into one disposable agent. It carries the package, the progress event,
 * the package format version and the AFS compatibility metadata, transfers the application
 * package, finishes image transfer, and exposes image switch and image confirmation. Script
 * capabilities shared by the source device and the target package are offered for building
 * parameter scripts.
 */
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    public interface IDeviceFirmwareUpdateAgent : 
        IHasDeviceFirmwareUpdateImageTransferOperation, IApplicationPackageTransfer,
        IDeviceFirmwareUpdateStartImageSwitch, IDeviceFirmwareUpdateImageConfirmation,
        IHasPackageFormatVersion, System.IDisposable
    {
        Compatibility.IUpdatePathAfsCompatibility UpdatePathAfsMetadata { get; }

        System.Collections.Generic.IReadOnlyCollection<Protocols.Piccolo.Generated.DfuGetScriptCapabilities> SourceDeviceAndTargetPackageCommonScriptCapabilities { get; }


        /// <summary>
        /// This is one of three ways to finish image transfer. It sends a parameter script built by
        /// the given generator, which defaults to null, and chains up to 16 parcels by default.
        /// </summary>
        Task TransferParameterScriptAndCompleteImageTransferAsync(
            IParameterScriptPackageDataGenerator deviceFirmwareUpdateScriptGenerator = null, 
            CancellationToken cancellationToken = default(CancellationToken), 
            int maximumCountOfParcelsToChain = 16);

        /// <summary>
        /// Sends caller-supplied script bytes as they are, instead of generating a script.
        /// </summary>
        Task TransferArbitraryParameterScriptDataAndCompleteImageTransferAsync(
            System.Collections.Generic.IReadOnlyList<byte> parameterScriptPackageDataBytes,
            CancellationToken cancellationToken = default(CancellationToken),
            int maximumCountOfParcelsToChain = 16);
        

        /// <summary>
        /// Finishes image transfer with specific target parameter values; a preservation set is
        /// optional and null by default.
        /// </summary>
        Task SetSpecificTargetImageValuesAndCompleteImageTransferAsync(
            DigitalInstrumentValues targetParameterValues, 
            ILogicalEntityPreservationSet parameterPreservationSet = null,
            CancellationToken cancellationToken = default(CancellationToken),
            int maximumCountOfParcelsToChain = 16);
    }
}
