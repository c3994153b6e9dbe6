using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.Parameters;
using ManufacturerDataArea = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
    /// <summary>
    /// <see cref="PromptForOfflinePatientDetailsState"/> is <see cref="DeviceStatusState"/> that represents the state when the desktop application must prompt
    /// for offline patient details.  This state checks to see if the current patient information is valid and if not it prompts the desktop application
    /// to ask for it. The function also checks to see if the patient information is found on the wireless device.
    /// </summary>
    public class PromptForOfflinePatientDetailsState : WirelessDeviceState
    {
        private readonly CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="PromptForOfflinePatientDetailsState"/> class.
        /// </summary>
        /// <param name="stateMachine">The <see cref="IWirelessDeviceStateMachine"/> that is using this <see cref="DeviceStatusState"/>.</param>
        /// <param name="cancellationTokenSource">An optional <see cref="CancellationTokenSource"/> to pass into the next state.</param>
        public PromptForOfflinePatientDetailsState(IWirelessDeviceStateMachine stateMachine, CancellationTokenSource cancellationTokenSource)
            : base(stateMachine)
        {
            _cancellationTokenSource = cancellationTokenSource;
        }

        /// <summary>
        /// Enters the state asynchronously.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that allows this operation to be cancelled.</param>
        /// <returns>Returns a <see cref="Task{T}"/> that represents the asynchronous enter operation.</returns>
        public override async Task<WirelessDeviceState> EnterAsync(CancellationToken cancellationToken)
        {
            // Only offline mode reads patient details from the aids; online fittings go straight
            // to the receiver-change check with the token source passed through untouched.
            if (OfficeSystemRoot.Instance.IsInOfflineMode)
            {
                // Converts each side's device model to an offline patient, so the result keeps one
                // entry per side and a side with nothing usable yields null.
                IReadOnlyPair<OfficeSystem.OfficeSystem.OfflinePatient> hearingAidPatientInfo = await StateMachine.ProgrammerModel.DeviceModels.ConvertAsync(
                    async (deviceModel, side) =>
                    {
                        // A device without firmware control, or without digital parameter access,
                        // contributes null rather than failing the whole conversion.
                        var hearingAidFwControl = deviceModel.FirmwareControl?.GetComponent<IDigitalParameterAccess>();
                        if (hearingAidFwControl != null)
                        {
                            var parameterValues = await hearingAidFwControl.ReadValuesAsync(
                                new[]
                                {
                                    ManufacturerDataArea.Mda.PatientName, ManufacturerDataArea.Mda.PediatricGroup,
                                }).ConfigureAwait(false);
                            // The device-stored patient name and pediatric group are read together
                            // in one request, so both values come from the same read.
                            var patientName = parameterValues[ManufacturerDataArea.Mda.PatientName].ToString();
                            var pediatricGroup = (PatientAgeGroup)parameterValues[ManufacturerDataArea.Mda.PediatricGroup];
                            // An empty stored name is treated as no patient on that side, so null
                            // is returned for it.
                            if (!string.IsNullOrEmpty(patientName))
                            {
                                // Return this as OfflinePatient. Can't just return it because the wireless device and Noahlink base
                                // have separate versions of the OfflinePatient class, and the two are incompatible.
                                return new OfficeSystem.OfficeSystem.OfflinePatient(patientName, pediatricGroup, OfficeSystemClientGender.Male);
                            }
                        }

                        return null;
                    });

                // Any exception from the prompt, including the user declining, aborts the fitting
                // rather than continuing the connect sequence.
                try
                {
                    // We don't want the communications manager to abort prematurely with a timeout while we're asking the user a question.
                    using (StateMachine.CommUI.AcquirePauseConnectTimeoutScope())
                    {
                        OfficeSystemRoot.Instance.PromptForOfflinePatientIfNecessary(
                            hearingAidPatientInfo,
                            OfficeSystemRoot.Instance.CurrentClient.FullName.ToValidPatientName());
                    }
                }
                catch
                {
                    // We need to exit without prompting for the next state.
                    await StateMachine.AbortFittingAsync(null).ConfigureAwait(false);
                    // Cancelling the shared source releases anything else waiting on its token
                    // before it is disposed; the source may be null when no synchronization ran.
                    _cancellationTokenSource?.Cancel();
                    _cancellationTokenSource?.Dispose();
                    // Returning null ends the state machine instead of moving to a next state.
                    return null;
                }
            }

            // The same cancellation source is handed on so the next state can still cancel or
            // dispose it.
            return new CheckForReceiverChangeState(StateMachine, _cancellationTokenSource);
        }
    }
}
