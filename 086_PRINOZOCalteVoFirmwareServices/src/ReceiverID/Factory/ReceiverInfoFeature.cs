/*
 * Detects the receiver attached to a hearing aid and identifies it. DetectReceiverId starts
 * detection and records whether the receiver is digital. GetReceiverInfo then refreshes status and
 * reads either digital receiver data or the two A2D resistor counts. It resolves them through
 * IReceiverInfoProvider and returns a status code instead of throwing. The two optional commands
 * decide the path: without a receiver type command every receiver is treated as resistive.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.TeldeLia.DataAccess;

namespace PRINOZO.CalteVo.FirmwareServices.ReceiverID.Factory
{
    public class ReceiverInfoFeature : IReceiverInfoFeature
    {
        [NeedsDependency]
        private readonly IRefreshStatusCommand _refreshStatusCommand;

        [NeedsDependency]
        private readonly INewReceiverIdAvailableStatus _newReceiverIdStatus;

        [NeedsDependency]
        private readonly IGetReceiverIdCommand _getReceiverIdCommand;

        /// <summary>
        /// May be absent; a null command makes every receiver count as resistive.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IGetReceiverTypeCommand _getReceiverTypeCommand;

        [NeedsDependency(Required = false)]
        private readonly IGetDigitalReceiverDataCommand _getDigitalReceiverDataCommand;

        [NeedsDependency]
        private readonly IReceiverInfoProvider _receiverInfoProvider;

        [NeedsDependency]
        private readonly IStartReceiverIdDetectionCommand _startReceiverIdDetectionCommand;

        /// <summary>
        /// Set by DetectReceiverId for digital receivers so the next GetReceiverInfo skips the
        /// new-ID-available check; cleared once that check is passed.
        /// </summary>
        private bool _ignoreReadyCheck;
        private ReceiverIDType _receiverType;

        public void DetectReceiverId()
        {
            _startReceiverIdDetectionCommand.StartReceiverIdDetection();
            // The type is stored here only to decide on the ready-check bypass; GetReceiverInfo
            // asks for it again.
            _receiverType = _getReceiverTypeCommand == null
                            ? ReceiverIDType.ResistiveID
                            : _getReceiverTypeCommand.GetReceiverType();
            if (_receiverType == ReceiverIDType.DigitalID)
            {
                _ignoreReadyCheck = true;
            }
        }

        public ResistiveIDResults GetReceiverInfo(ResistiveIDCatalog catalog)
        {
            _refreshStatusCommand.RefreshStatus();
            // The read is skipped while the device reports no new receiver ID, unless a digital
            // detection has set the bypass flag.
            if (!_newReceiverIdStatus.IsNewReceiverIdAvailable && !_ignoreReadyCheck)
            {
                return new ResistiveIDResults {Status = ResistiveIDStatus.DataNotReady};
            }
            _ignoreReadyCheck = false;

            ReceiverInfo receiverInfo;
            // The digital path never assigns this, so its successful results report both counts as
            // 0.
            var receiverId = new FCP.Protocols.SSI.Wired.ReceiverId(0, 0);
            _receiverType = _getReceiverTypeCommand == null
                            ? ReceiverIDType.ResistiveID
                            : _getReceiverTypeCommand.GetReceiverType();
            if (_receiverType == ReceiverIDType.DigitalID)
            {
                // The digital data command is optional; without it the receiver cannot be determined.
                if (_getDigitalReceiverDataCommand == null)
                {
                    return new ResistiveIDResults { Status = ResistiveIDStatus.UnableToDetermineReceiver };
                }

                var digitalReceiverData = _getDigitalReceiverDataCommand.GetDigitalReceiverData();
                receiverInfo = _receiverInfoProvider.GetReceiverInfo(digitalReceiverData);
            }
            else
            {
                // Any exception from the command is reported as InvalidData instead of being
                // passed to the caller.
                try
                {
                    receiverId = _getReceiverIdCommand.GetReceiverId();
                }
                catch
                {
                    return new ResistiveIDResults { Status = ResistiveIDStatus.InvalidData };
                }

                // check for zeros
                if (receiverId.A2DCount1 == 0 && receiverId.A2DCount2 == 0)
                {
                    return new ResistiveIDResults { Status = ResistiveIDStatus.DeviceIsBusy };
                }

                receiverInfo = _receiverInfoProvider.GetReceiverInfo(receiverId.A2DCount1, receiverId.A2DCount2, catalog);
            }

            // A null lookup result from either path becomes UnableToDetermineReceiver.
            if (receiverInfo == null)
            {
                return new ResistiveIDResults { Status = ResistiveIDStatus.UnableToDetermineReceiver };
            }

            return new ResistiveIDResults
                   {
                       Status = ResistiveIDStatus.Successful,
                       A2DCount1 = receiverId.A2DCount1,
                       A2DCount2 = receiverId.A2DCount2,
                       ReceiverInfo = receiverInfo
                   };
        }
    }
}
