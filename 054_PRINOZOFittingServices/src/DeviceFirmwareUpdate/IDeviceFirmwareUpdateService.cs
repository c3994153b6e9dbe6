/*
 * Declares a disposable firmware update service that joins the package transfer, image
 * confirmation, image transfer and image switch contracts. On top of these it adds calls that set
 * target image parameters and switch images for one device or for a pair, and one that snapshots
 * the expected target parameter values.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate;
using PRINOZO.FCP.Protocols.Piccolo;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate
{
    public interface IDeviceFirmwareUpdateService : IDisposable,
        IApplicationPackageTransfer,
        IDeviceFirmwareUpdateImageConfirmation,
        IHasDeviceFirmwareUpdateImageTransferOperation,
        IFittingService,
        IDeviceFirmwareUpdateStartImageSwitch
    {
        /// <summary>
        /// Both switching calls chain at most 16 parcels by default and take optional parameter
        /// overrides; only the single-device call can hold back the update start after the
        /// parameter script is validated.
        /// </summary>
        Task SetTargetImageParametersAndSwitchImageAsync(
            DigitalInstrumentValues parameterValueOverrides = null,
            CancellationToken cancellationToken = default,
            int maximumCountOfParcelsToChain = 16,
            bool startUpdateProcessImmediatelyAfterParameterScriptValidated = true
            );

        Task SetPairedTargetImageParametersAndSwitchImagesAsync(
            IDeviceFirmwareUpdateService otherDeviceUpdateService,
            DigitalInstrumentValues thisDeviceParameterValueOverrides = null,
            DigitalInstrumentValues otherDeviceParameterValueOverrides = null,
            CancellationToken cancellationToken = default,
            int maximumCountOfParcelsToChain = 16
            );

        Task<DigitalInstrumentValues> GetSnapshotOfExpectedTargetFirmwareParameterValuesAsync(DigitalInstrumentValues deviceParameterValueOverrides);
        
    }
}
