using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareServices.OppositeSidePairing;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.Parameters;
using ManufacturerDataArea = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
    /// <summary>
    /// <see cref="SetWirelessPropertiesState"/> is <see cref="DeviceStatusState"/> that represents the set wireless properties state.
    /// </summary>
    public class SetWirelessPropertiesState : WirelessDeviceState
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SetWirelessPropertiesState"/> class.
        /// </summary>
        /// <param name="stateMachine">The <see cref="IWirelessDeviceStateMachine"/> that is using this <see cref="DeviceStatusState"/>.</param>
        public SetWirelessPropertiesState(IWirelessDeviceStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        /// <summary>
        /// Enters the state asynchronously.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that allows this operation to be cancelled.</param>
        /// <returns>Returns a <see cref="Task{T}"/> that represents the asynchronous enter operation.</returns>
        public override async Task<WirelessDeviceState> EnterAsync(CancellationToken cancellationToken)
        {
            // Possibly write the patient name to the device
            if (AppConfigSettings.GetAppSettingBool("DoNotPersonalizeAidWhenReading") != true)
            {
                // When the setting is true the aid keeps its current names; a missing setting
                // still personalizes the aid.
                await SetPatientAndDeviceNames(StateMachine.CommUI.TargetPatientNameForHearingAids).ConfigureAwait(false);
            }

            // The catalog id is written on every pass regardless of the personalization setting.
            await SetCatalogUsedDuringLastFittingAsync().ConfigureAwait(false);

            // The next step is always the CROS fitting check, whether or not any names were
            // written.
            return new CheckForCROSFittingState(StateMachine);
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Reads the current names first so the device is only written, committed and refreshed
        /// when something actually differs.
        /// </summary>
        private async Task SetPatientAndDeviceNames(string patientName)
        {
            // Without digital parameter access nothing can be read or written, so names are left
            // unchanged.
            var digitalParameterAccess = DeviceModel.FirmwareControl?.GetComponent<IDigitalParameterAccess>();
            if (digitalParameterAccess == null)
            {
                return;
            }

            bool isPairedWithOppositeSide = false;
            IOppositeSidePairingService oppositeSidePairingService = DeviceModel.FirmwareControl.GetComponent<IOppositeSidePairingService>();
            // The device name depends on pairing, so pairing state must be known before the name
            // is derived.
            if (oppositeSidePairingService != null)
            {
                // Not all firmware controls (some don't have a Zenrovio HAC) support having an opposite side. So, we
                // need to check if it even exists.
                isPairedWithOppositeSide = await oppositeSidePairingService.IsPairedAsync().ConfigureAwait(false);
            }

            // We need to ensure we use the correct device name for this device that is either paired or not to an opposite device
            // so that we don't inadvertently switch out the linking between the two after we write the next patients device name.
            var deviceNameParam = new ParameterIdentifier("FittingConfiguration", "DeviceName");
            // The same patient name can yield different device names for paired and unpaired aids.
            var deviceName = patientName.ToValidDeviceName(isPairedWithOppositeSide);

            // Starts empty; entries are added only for values that differ from what the device
            // already holds.
            var parameterValuesToWrite = new DigitalInstrumentValues(new Dictionary<ParameterIdentifier, object>());

            var deviceToUse = DeviceModel.FirmwareControl.GetComponent<IDigitalParameterAccess>();
            if (deviceToUse != null)
            {
                var parametersToRead = new List<ParameterIdentifier> { deviceNameParam, ManufacturerDataArea.Mda.PatientName };
                DigitalInstrumentValues parameterValues = await deviceToUse.ReadValuesAsync(parametersToRead).ConfigureAwait(false);
                var currentDeviceName = parameterValues[deviceNameParam].ToString();
                var currentPatientName = parameterValues[ManufacturerDataArea.Mda.PatientName].ToString();
                // Comparison ignores case, so a name differing only in case is not rewritten.
                if (!string.Equals(currentDeviceName, deviceName, StringComparison.InvariantCultureIgnoreCase))
                {
                    parameterValuesToWrite.Add(deviceNameParam, deviceName);
                }

                if (!string.Equals(currentPatientName, patientName, StringComparison.InvariantCultureIgnoreCase))
                {
                    parameterValuesToWrite.Add(ManufacturerDataArea.Mda.PatientName, patientName);
                }
            }

            // Only write if the patient name has changed.
            if (parameterValuesToWrite.Any())
            {
                // Writes are staged first and only reach the device on the commit that follows.
                digitalParameterAccess.WriteValues(parameterValuesToWrite);
                await digitalParameterAccess.CommitWritesAsync().ConfigureAwait(false);

                // Some firmware controls (some don't have a Zenrovio HAC) support
                // the LPI interface version 1.0 and 1.1. These require a call to
                // RefreshContextsAsync when the patient name is changed.
                ILpiRefreshContextsV1Command refreshContextsCommand = this.DeviceModel.FirmwareControl.Piccolo.Services.Programming.Lpi.RefreshContextsV1;
                // The refresh runs only when something was written and the device reports the
                // command as supported.
                if (refreshContextsCommand != null && refreshContextsCommand.IsSupported)
                {
                    await refreshContextsCommand.RefreshAllContextsAsync().ConfigureAwait(false);
                }
            }
        }

        private async Task SetCatalogUsedDuringLastFittingAsync()
        {
            // Unlike the name write, this assumes firmware control and parameter access exist and
            // throws otherwise.
            var digitalParameterAccess = DeviceModel.FirmwareControl.GetComponent<IDigitalParameterAccess>();
            var identifier = new ParameterIdentifier("Manufacturer", "CatalogUsedDuringLastFitting");
            digitalParameterAccess.WriteValues(new DigitalInstrumentValues(new Dictionary<ParameterIdentifier, object> { { identifier, NGDataUtils.GetCatalogId() } }));
            await digitalParameterAccess.CommitWritesAsync().ConfigureAwait(false);
        }
        #endregion
    }
}
