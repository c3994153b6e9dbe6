using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.TeldeLia.DataAccess;

using JetBrains.Annotations;


namespace PRINOZO.CalteVo.FirmwareServices.RecieverID.Factory
{
    /// <summary>
    /// Class that handles getting Receiver Information UI data.
    /// </summary>
    public class ReceiverInfoFeature : IReceiverInfoFeature
    {
        /// <summary>
        /// Command interface instance.
        /// </summary>
        [NeedsDependency]
        private readonly IRefreshStatusCommand _refreshStatusCommand;

        /// <summary>
        /// Command interface instance.
        /// </summary>
        [NeedsDependency]
        private readonly INewReceiverIdAvailableStatus _newReceiverIdStatus;

        /// <summary>
        /// Command interface instance.
        /// </summary>
        [NeedsDependency]
        private readonly IGetReceiverIdCommand _getReceiverIdCommand;

        /// <summary>
        /// Command interface instance.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IGetReceiverTypeCommand _getReceiverTypeCommand;

        /// <summary>
        /// Command Id instance.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IGetDigitalReceiverDataCommand _getDigitalReceiverDataCommand;

        /// <summary>
        /// instance
        /// </summary>
        [NeedsDependency]
        private readonly IReceiverInfoProvider _receiverInfoProvider;

        /// <summary>
        /// Command interface instance.
        /// </summary>
        [NeedsDependency]
        private readonly IStartReceiverIdDetectionCommand _startReceiverIdDetectionCommand;

        /// <summary>
        /// flag for ignore
        /// </summary>
        private bool _ignoreReadyCheck;

        /// <summary>
        /// backing data
        /// </summary>
        private ReceiverIDType _receiverType;

        /// <summary>
        /// Option2 of the CRID method. Part II Of establishing a ResistiveIDResults, this tells the device to determine the RID.
        /// This should only be called once, not continuously; additional calls will not override the firmware detention
        /// schedule.
        /// Firmware protocol reference: document PN 056-9243 Section: Receiver ID: Total WL time: 20ms.
        /// </summary>
        public void DetectReceiverId()
        {
            // Starts detection once per call; the receiver type is read straight after so a
            // digital receiver can skip the ready check on the next poll.
            _startReceiverIdDetectionCommand.StartReceiverIdDetection();
            // The type command is optional, so when it is absent the type falls back to UNKNOWN
            // and the resistive path is used.
            _receiverType = _getReceiverTypeCommand?.GetReceiverType() ?? ReceiverIDType.UNKNOWN;
            if (_receiverType == ReceiverIDType.Digital)
            {
                // A digital receiver does not raise the new-ID-available status, so the next
                // GetReceiverInfo must not wait for it.
                _ignoreReadyCheck = true;
            }
        }

        /// <summary>
        /// Used to poll for a OnBoard Receiver ID.<para />
        /// <see cref="DetectReceiverId" /> Must be called before this function to execute the firmware command 12. <para />
        /// <seealso cref="ResistiveIDResults" />. <para />Firmware protocol reference: document PN 056-9243, Section: Receiver ID.
        /// </summary>
        /// <returns><see cref="ResistiveIDResults" />.</returns>
        public ResistiveIDResults GetReceiverInfo([NotNull] ResistiveIDCatalog catalog)
        {
            // Status is refreshed first so the availability flag below reflects the device's
            // current state, not a stale read.
            _refreshStatusCommand.RefreshStatus();
            // Polling returns DataNotReady until the device reports a new ID, unless a digital
            // receiver was detected.
            if (!_newReceiverIdStatus.IsNewReceiverIdAvailable && !_ignoreReadyCheck)
            {
                return new ResistiveIDResults
                {
                    Status = ResistiveIDStatus.DataNotReady
                };
            }
            // The bypass is one-shot: later polls wait for the status flag again until
            // DetectReceiverId sets it.
            _ignoreReadyCheck = false;
            ReceiverInfo receiverInfo;
            // Stays 0/0 on the digital path, so a successful digital result reports both A2D
            // counts as zero.
            var receiverID = new ReceiverId(0, 0);
            // Type is read again because the attached receiver may differ from what
            // DetectReceiverId saw.
            _receiverType = _getReceiverTypeCommand?.GetReceiverType() ?? ReceiverIDType.UNKNOWN;
            if (_receiverType == ReceiverIDType.Digital)
            {
                // This command is an optional dependency; without it the digital receiver cannot be
                // determined.
                if (_getDigitalReceiverDataCommand == null)
                {
                    return new ResistiveIDResults
                    {
                        Status = ResistiveIDStatus.UnableToDetermineReceiver
                    };
                }

                var data = _getDigitalReceiverDataCommand.GetDigitalReceiverData();
                receiverInfo= _receiverInfoProvider.GetReceiverInfo(data);
            }
            else
            {
                try
                {
                    // Any failure reading the counts becomes InvalidData rather than propagating
                    // to the poller.
                    receiverID = _getReceiverIdCommand.GetReceiverId();
                }
                catch
                {
                    return new ResistiveIDResults
                    {
                        Status = ResistiveIDStatus.InvalidData
                    };
                }

                // Both counts at zero mean the device has not assigned a result yet, reported as
                // busy so the caller polls again.
                if (receiverID.A2DCount1 == 0 && receiverID.A2DCount2 == 0) // Option 2 none assigned
                {
                    return new ResistiveIDResults
                    {
                        Status = ResistiveIDStatus.DeviceIsBusy
                    };
                }
             
                receiverInfo = _receiverInfoProvider.GetReceiverInfo(
                receiverID.A2DCount1,
                receiverID.A2DCount2,
                catalog);
            }

            // Both paths end here; a provider that cannot map the data or counts yields
            // UnableToDetermineReceiver.
            if (receiverInfo == null)
            {
                return new ResistiveIDResults
                {
                    Status = ResistiveIDStatus.UnableToDetermineReceiver
                };
            }

            return
                new ResistiveIDResults
                {
                    Status = ResistiveIDStatus.Successful,
                    A2DCount1 = receiverID.A2DCount1,
                    A2DCount2 = receiverID.A2DCount2,
                    ReceiverInfo = receiverInfo
                };
        }
    }
}
