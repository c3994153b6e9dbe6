/*
 * For one side of a fitting, tracks the receiver physically fitted to a RIC instrument against the
 * receiver type and matrix chosen through two adjustment objects, and reconciles the two with
 * resistive ID (RID) readings from the hardware. BindToInstrument must run first: it snapshots the
 * device matrix and receiver type, creates both adjustments and subscribes to instrument,
 * configuration-change and receiver-change-service events, and UnbindFromInstrument reverses this.
 * Polling through ReadAndUpdateRIDReceiver stores each RID reading. ResistiveIDReceiverInfoChanged
 * then pushes the stored reading into the adjustments, or cancels pending changes when no receiver
 * is present. The poll and the event handlers share state under one lock object, and the class
 * raises events for type, matrix, RID and completion changes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;
using PRINOZO.Fitting.Services.ReceiverChange;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Framework.Components;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Utils;
using PRINOZO.Common.Logging;
using ProFit.DataTracking;
using Newtonsoft.Json;

namespace ProFit.Application.FittingLogicCore.Managers
{
    /// <summary>
    /// Business logic class for managing receiver change in fitting
    /// </summary>
    public class ReceiverChangeSideManager
    {
        #region Private members

        private IFittingInstrument _fittingInstrument;
        private IFittingConfigurationFeature _fittingConfigurationFeature;
        private IReceiverChangeFittingService _receiverChangeFittingService;
        /// <summary>
        /// Single monitor for all receiver state. Members that take it call other members that take
        /// it again, such as HasResistiveIDReceiver inside ResistiveIDReceiverInfoChanged, which
        /// works because C# lock is reentrant on the same thread.
        /// </summary>
        private readonly object _lockReceiverState = new object();
        /// <summary>
        /// True while the receiver-change service reports progress below 100 percent. The
        /// disconnect handler clears it on reconnect, and CancelPendingChanges refuses to act while
        /// it is set.
        /// </summary>
        private bool _liveReceiverChangeInProgress;
        private int? _ricCableSize;
        private Matrix _deviceMatrix;
        /// <summary>
        /// Holds the type adjustment position captured on the first UpdateReceiverAdjustments after
        /// the last log. It stays fixed across later updates until LogReceiverChangeComplete
        /// reports it and resets it to null.
        /// </summary>
        private RicReceiverType _oldReceiverType;
        /// <summary>
        /// Matrix counterpart of _oldReceiverType, captured and reset at the same points.
        /// </summary>
        private Matrix _oldMatrix;
        private RicReceiverType _deviceReceiverType;
        private ResistiveIDReceiver _resistiveIDReceiver;
        /// <summary>
        /// Set to true by the first RID reading that UpdateRIDReceiver processes. Nothing in this
        /// class sets it back to false.
        /// </summary>
        private bool _ridPollingHasBegun;

        /// <summary>
        /// Wraps the flag in the lock because ReceiverChangeFittingService_ProgressChanged writes
        /// it from the service's event, while other paths read it.
        /// </summary>
        private bool LiveReceiverChangeInProgress
        {
            get
            {
                lock (_lockReceiverState)
                    return _liveReceiverChangeInProgress;
            }
            set
            {
                lock (_lockReceiverState)
                    _liveReceiverChangeInProgress = value;
            }
        }

        #endregion Private members

        #region Public properties

        /// <summary>
        /// returns the IFittingInstrument.Side value
        /// </summary>
        public ProFit.Framework.Components.FittingSide Side => _fittingInstrument?.Side.ToFittingSide() ?? ProFit.Framework.Components.FittingSide.Right;

        /// <summary>
        /// returns true if the hearing aid is a RIC
        /// </summary>
        public bool IsARic => _fittingInstrument?.VirtualHearingAid?.HearingAidConfiguration.ShellCode == ShellCode.Ric;

        /// <summary>
        /// returns true if the hearing aid is a Live Fitting
        /// </summary>
        public bool IsLiveFitting => _fittingInstrument?.Source == FittingInstrumentSource.Live;

        /// <summary>
        /// returns true if the live hearing aid supports receiver change (is a RIC in live fitting)
        /// </summary>
        public bool SupportsReceiverChange => IsARic && IsLiveFitting;

        /// <summary>
        /// returns true if the live instrument can be communicated with
        /// </summary>
        public bool IsConnected => _fittingInstrument?.CanCommunicateWithLiveInstrument ?? false;

        /// <summary>
        /// RIC cable size in hundreds of picofarads as detected by receiver validation/change
        /// </summary>
        public int? RicCableSize
        {
            get
            {
                lock (_lockReceiverState)
                    return _ricCableSize;
            }

            // The setter does not lock; callers that need consistency assign it inside
            // _lockReceiverState themselves.
            private set => _ricCableSize = value;
        }

        /// <summary>
        /// Matrix of the current LRA... should the output stored in LRA as 1/10ths dB
        /// </summary>
        public Matrix DeviceMatrix
        {
            get
            {
                lock (_lockReceiverState)
                    return _deviceMatrix;
            }

            private set => _deviceMatrix = value;
        }

        /// <summary>
        /// Matrix of the current LRA adjustment... should the output stored in LRA as 1/10ths dB
        /// </summary>
        public Matrix AdjustmentMatrix => ReceiverMatrixAdjustment?.Position;

        /// <summary>
        /// Receiver type the device reports, not the pending choice. It is set from the acoustic
        /// options service at bind time and after every device configuration change, and cleared on
        /// unbind.
        /// </summary>
        public RicReceiverType DeviceReceiverType
        {
            get
            {
                lock (_lockReceiverState)
                    return _deviceReceiverType;
            }

            private set => _deviceReceiverType = value;
        }

        /// <summary>
        /// Reads the pending type from ReceiverTypeAdjustment, which exists only after
        /// BindToInstrument has bound a RIC whose hearing aid supports the acoustic options
        /// service.
        /// </summary>
        public RicReceiverType AdjustmentReceiverType => ReceiverTypeAdjustment.Position;

        /// <summary>
        /// Adjustment class for Constant voltage/variable current receivers 
        /// This allows the side's process to block if no cv/vci exists
        /// </summary>
        public RicReceiverTypeAdjustment ReceiverTypeAdjustment { get; private set; }

        /// <summary>
        /// Adjustment class for power levels for Receiver
        /// </summary>
        public RicReceiverMatrixAdjustment ReceiverMatrixAdjustment { get; private set; }

        /// <summary>
        /// Determines if there is a need to sync.
        /// </summary>
        public bool HasHardwareChange => !DeviceMatrix.Equals(AdjustmentMatrix) ||
                                         !DeviceReceiverType.Equals(ReceiverTypeAdjustment.Position);

        /// <summary>
        /// Compares only the matrices, unlike HasHardwareChange, which also treats a differing
        /// receiver type as a change.
        /// </summary>
        public bool IsReceiverChangeRequired => !DeviceMatrix.Equals(AdjustmentMatrix);

        /// <summary>
        /// Returns true if receiver change is in progress
        /// </summary>
        public bool IsReceiverChangeInProgress => _fittingConfigurationFeature?.ReceiverChangeInProgress ?? false;

        /// <summary>
        /// returns if the promp has occurred for receiver change
        /// </summary>
        public bool InitialReceiverChangePromptHasOccurred => _fittingConfigurationFeature.AcousticOptionsPromptOccurred;

        /// <summary>
        /// The resistive ID receiver information, if available
        /// </summary>
        public ResistiveIDReceiver ResistiveIDReceiver
        {
            get
            {
                lock (_lockReceiverState)
                    return _resistiveIDReceiver;
            }
        }

        /// <summary>
        /// A stored reading whose type is Unknown counts as no receiver, so callers treat it the
        /// same as null.
        /// </summary>
        public bool HasResistiveIDReceiver
        {
            get
            {
                lock (_lockReceiverState)
                    return _resistiveIDReceiver != null && _resistiveIDReceiver.ReceiverType != RicReceiverType.Unknown;
            }
        }

        public bool RIDPollingHasBegun
        {
            get
            {
                lock (_lockReceiverState)
                    return _ridPollingHasBegun;
            }
        }

        /// <summary>
        /// Indicates that the Resistive ID Polling has first occurred
        /// </summary>
        public event EventHandler RIDPollingHasOccurred;

        /// <summary>
        /// Reports whether the stored RID reading disagrees with what the device is currently
        /// configured for, in power level, receiver type or side. It returns false when there is no
        /// reading.
        /// </summary>
        public bool HasUnprocessedRIDReceiverChanges
        {
            get
            {
                lock (_lockReceiverState)
                {
                    if (_resistiveIDReceiver == null)
                        return false;

                    // Compares power levels rather than matrices, so an RID output and gain that
                    // map to the same power level as the device matrix do not count as a change.
                    if (DeviceMatrix != null &&
                        DeviceMatrix.RicMatrixToPowerLevel() !=
                        new Matrix(_resistiveIDReceiver.Matrix.Output, _resistiveIDReceiver.Matrix.Gain).RicMatrixToPowerLevel())
                        return true;

                    if (DeviceReceiverType != null && DeviceReceiverType != _resistiveIDReceiver.ReceiverType)
                        return true;

                    // A side mismatch counts only when RID reported a side. With the default Side
                    // value the check is false, for example when the reading carries no side.
                    return Side.ToPrinozo() != _resistiveIDReceiver.Side && _resistiveIDReceiver.Side != default(Side);
                }
            }
        }

        #endregion Public properties

        #region Public methods part of the API

        /// <summary>
        /// Reads the current RID receiver (if present) and updates it.
        /// Returns true if the receiver has changed.
        /// </summary>
        public async Task<bool> ReadAndUpdateRIDReceiver()
        {
            // Only a RIC in live fitting is polled. Any other instrument, a failed or empty task
            // result, or a logged and swallowed exception all yield false.
            if (SupportsReceiverChange)
            {
                try
                {
                    // Asks for the receiver ID on this manager's side, converted to the firmware
                    // Side type, and runs the request through the instrument's task runner.
                    TaskGetReceiverId getReceiverIdTask = new TaskGetReceiverId(Side.ToPrinozo());
                    if (await _fittingInstrument.CommServices.CommunicationsManager.TaskRunner.ExecuteTaskAsync(getReceiverIdTask) &&
                        getReceiverIdTask.Result != null)
                    {
                        return UpdateRIDReceiver(getReceiverIdTask.Result);
                    }
                }
                catch (Exception error)
                {
                    BasicLogManager.GetLogger(typeof(ReceiverChangeSideManager)).Warn("Error checking receiver ID", error);
                }
            }
            return false;
        }

        /// <summary>
        /// Updates the RID Receiver passed in. Returns true if the receiver has changed.
        /// </summary>
        private bool UpdateRIDReceiver(ReceiverTaskIdResults newReceiver)
        {
            bool receiverChanged = false;
            bool refreshRicCableSize = false;

            lock (_lockReceiverState)
            {
                // A timeout that still carries non-default ADC counts is recorded for data
                // tracking as a missed read, formatted culture-invariantly as "count1,count2".
                if (newReceiver.Status == PRINOZO.CalteVo.FirmwareServices.ReceiverID.ResistiveIDStatus.ReceiverTimeout
                    && !newReceiver.HasDefaultValues)
                {
                    string adcValues = string.Format(CultureInfo.InvariantCulture, "{0},{1}", newReceiver.A2DCount1, newReceiver.A2DCount2);
                    TrackData.TrackGenericDictionarySingleEntry("Resistive ID Missed Read", "Resistive ID Missed Read", adcValues);
                }
                // A timeout while a receiver was known means the receiver is no longer read, so
                // the stored reading is dropped and the call reports a change.
                if (newReceiver.Status == PRINOZO.CalteVo.FirmwareServices.ReceiverID.ResistiveIDStatus.ReceiverTimeout
                    && _resistiveIDReceiver != null)
                {
                    _resistiveIDReceiver = null;
                    receiverChanged = true;
                }
                // First-poll bookkeeping, done once. It records whether a reading was already
                // stored before this one, after any clearing above, then raises
                // RIDPollingHasOccurred while the lock is still held.
                if (!_ridPollingHasBegun)
                {
                    bool ridPresent = _resistiveIDReceiver != null;
                    Side side = _fittingInstrument.Side;
                    TrackData.TrackRIDState(ridPresent, side.ToString(), true);
                    _ridPollingHasBegun = true;
                    RIDPollingHasOccurred?.Invoke(this, EventArgs.Empty);
                }
                // Stops without storing anything when the status is not ValidResult. It also stops
                // for a healthable receiver when the type map offers CustomHealthable, so the
                // stored reading stays as it was, possibly cleared above.
                if (newReceiver.Status != PRINOZO.CalteVo.FirmwareServices.ReceiverID.ResistiveIDStatus.ValidResult ||
                    (newReceiver.ReceiverType == PRINOZO.TeldeLia.Definition.ProductStructures.RICReceiverType.HealthableReceiver
                    && ReceiverTypeAdjustment.PositionMap.ContainsPosition(RicReceiverType.CustomHealthable)))
                {
                    return receiverChanged;
                }

                ResistiveIDReceiver newResistiveIDReceiver = new ResistiveIDReceiver
                {
                    Matrix = new Matrix(newReceiver.Output, newReceiver.Gain),
                    ReceiverType = newReceiver.ReceiverType.ToPrinozo(),
                    Side = newReceiver.Side,
                    RicCableSize = newReceiver.RicCableSize,
                    ReceiverSensitivity = newReceiver.ReceiverSensitivity,
                    InwardFacingMicrophoneSensitivity = newReceiver.InwardFacingMicrophoneSensitivity,
                };

                // Static object.Equals returns true for two nulls and false when only the old
                // value is null, so the first valid reading always counts as a change. Otherwise
                // the result depends on ResistiveIDReceiver's own equality.
                receiverChanged = !Equals(newResistiveIDReceiver, _resistiveIDReceiver);
                // Evaluated before the new reading is stored, so HasUnprocessedRIDReceiverChanges
                // compares the previous reading against the device. For example, a cable size of 3
                // changing to 4, with no other pending difference, triggers a refresh.
                refreshRicCableSize = newResistiveIDReceiver.RicCableSize != _resistiveIDReceiver?.RicCableSize
                                      && !HasUnprocessedRIDReceiverChanges;

                _resistiveIDReceiver = newResistiveIDReceiver;
            }
            // Runs outside the lock. CommitRicCableSizeChange takes the lock itself and raises its
            // event after releasing it.
            if (refreshRicCableSize)
            {
                CommitRicCableSizeChange();
            }
            return receiverChanged;
        }

        /// <summary>
        /// Applies the stored RID reading to the adjustments under the lock, first raising
        /// ResistiveIDStateChange. A present receiver moves the type and matrix positions and fills
        /// the cable size only when none is known yet. With no receiver, pending changes are
        /// cancelled.
        /// </summary>
        public void ResistiveIDReceiverInfoChanged()
        {
            lock (_lockReceiverState)
            {
                if (!SupportsReceiverChange)
                    return;

                OnResistiveIDStateChange();

                if (_resistiveIDReceiver != null)
                {
                    UpdateReceiverAdjustments(_resistiveIDReceiver.ReceiverType, _resistiveIDReceiver.Matrix);
                    if (!RicCableSize.HasValue)
                    {
                        RicCableSize = _resistiveIDReceiver.RicCableSize;
                    }
                }
                else
                {
                    CancelPendingChanges();
                }
            }
        }

        /// <summary>
        /// Unbinds first so repeated binding never leaves duplicate handlers. For a non-RIC, or a
        /// RIC without the acoustic options service, only the instrument and configuration feature
        /// are stored and both adjustments stay null.
        /// </summary>
        public void BindToInstrument(IFittingInstrument fittingInstrument, int? ricReceiverCableSize)
        {
            UnbindFromInstrument();

            _fittingInstrument = fittingInstrument;
            IVirtualHearingAid vha = _fittingInstrument.VirtualHearingAid;
            _fittingConfigurationFeature = vha?.GetComponent<IFittingConfigurationFeature>();

            // on receiver change we only care about RICs
            if (vha != null && IsARic)
            {
                if (!vha.IsComponentSupported<IAcousticOptionsSelectionService>())
                    return;

                IAcousticOptionsSelectionService acousticOptionsSelectionService = vha.GetComponent<IAcousticOptionsSelectionService>();

                lock (_lockReceiverState)
                {
                    // Snapshot of what the device currently has; both adjustments are constructed
                    // from these values.
                    DeviceMatrix = vha.HearingAidConfiguration.Matrix;
                    DeviceReceiverType = acousticOptionsSelectionService.RicReceiverTypeSelected;
                }

                ReceiverTypeAdjustment = new RicReceiverTypeAdjustment(acousticOptionsSelectionService,
                                                                       DeviceReceiverType, IsLiveFitting);
                ReceiverTypeAdjustment.PositionChanged += ReceiverTypeAdjustment_PositionChanged;

                ReceiverMatrixAdjustment = new RicReceiverMatrixAdjustment(acousticOptionsSelectionService,
                                                                           DeviceMatrix, IsLiveFitting);
                ReceiverMatrixAdjustment.PositionChanged += ReceiverMatrixAdjustment_PositionChanged;
                ReceiverMatrixAdjustment.PositionListChanged += ReceiverMatrixAdjustment_PositionListChanged;

                // A null cable size keeps any earlier value, since unbinding does not clear
                // _ricCableSize.
                if (ricReceiverCableSize.HasValue)
                {
                    RicCableSize = ricReceiverCableSize;
                }
                _fittingInstrument.LiveDisconnectedModeChanged += FittingInstrument_LiveDisconnectedModeChanged;

                BindReceiverChangeService();

                // A receiver change left in progress with no RID receiver present puts the type
                // adjustment into its incomplete position.
                if (IsReceiverChangeInProgress && !HasResistiveIDReceiver)
                {
                    SelectIncompletePosition();
                }
                // Applies any RID reading already stored, before this binding, to the new
                // adjustments.
                ResistiveIDReceiverInfoChanged();
            }
        }

        /// <summary>
        /// The matrix adjustment is the marker for both adjustments, because BindToInstrument
        /// creates them together. _fittingInstrument is kept, and removing a handler that was never
        /// added is a no-op in C#.
        /// </summary>
        internal void UnbindFromInstrument()
        {
            if (ReceiverMatrixAdjustment != null)
            {
                ReceiverTypeAdjustment.PositionChanged -= ReceiverTypeAdjustment_PositionChanged;
                ReceiverMatrixAdjustment.PositionChanged -= ReceiverMatrixAdjustment_PositionChanged;
                ReceiverMatrixAdjustment.PositionListChanged -= ReceiverMatrixAdjustment_PositionListChanged;

                ReceiverTypeAdjustment.Dispose();
                ReceiverTypeAdjustment = null;

                ReceiverMatrixAdjustment.Dispose();
                ReceiverMatrixAdjustment = null;

                lock (_lockReceiverState)
                {
                    DeviceMatrix = null;
                    DeviceReceiverType = null;
                }
            }
            UnbindReceiverChangeService();

            if (_fittingInstrument != null)
            {
                _fittingInstrument.LiveDisconnectedModeChanged -= FittingInstrument_LiveDisconnectedModeChanged;
            }
            _fittingConfigurationFeature = null;
        }

        /// <summary>
        /// Bind the device and receiver change service events only if we have an LRA/ATHI/EHI.
        /// </summary>
        private void BindReceiverChangeService()
        {
            // Unsubscribing first keeps reconnect and rebind paths from attaching the same
            // handlers twice.
            UnbindReceiverChangeService();
            if (_fittingInstrument.VirtualHearingAid != null)
            {
                _fittingInstrument.VirtualHearingAid.HearingAidConfigurationChangeComplete += DeviceReceiverChanged;
            }
            // Stays unbound when there is no marketed controller or the controller lacks the
            // receiver-change service.
            var receiverChangeFittingService = _fittingInstrument.MarketedHearingAidController?.HearingAidController.GetComponent<IReceiverChangeFittingService>();
            if (receiverChangeFittingService != null)
            {
                _receiverChangeFittingService = receiverChangeFittingService;
                _receiverChangeFittingService.ProgressChanged += ReceiverChangeFittingService_ProgressChanged;
            }
        }

        private void UnbindReceiverChangeService()
        {
            if (_fittingInstrument?.VirtualHearingAid != null)
            {
                _fittingInstrument.VirtualHearingAid.HearingAidConfigurationChangeComplete -= DeviceReceiverChanged;
            }
            if (_receiverChangeFittingService != null)
            {
                _receiverChangeFittingService.ProgressChanged -= ReceiverChangeFittingService_ProgressChanged;
                _receiverChangeFittingService = null;
            }
        }

        /// <summary>
        /// Cancels the pending receiver change and if required, resets the fitting's receiver positions
        /// </summary>
        public void CancelPendingChanges()
        {
            // Can't cancel a pending change if a receiver is in the ear
            if (ResistiveIDReceiver != null)
            {
                // Returns when a stored reading exists, even one of Unknown type.
                return;
            }

            // Don't try to cancel the pending change until after the pending receiver change has finished
            if (LiveReceiverChangeInProgress)
            {
                // Deferred while the service reports progress below 100; the reconnect handler
                // settles the state later.
                return;
            }

            if (IsReceiverChangeInProgress)
            {
                // An unfinished receiver change falls back to the incomplete position. Otherwise a
                // difference between device and adjustments is undone by resetting both positions.
                SelectIncompletePosition();
            }
            else if (HasHardwareChange)
            {
                ReceiverTypeAdjustment?.PositionReset();
                ReceiverMatrixAdjustment?.PositionReset();
            }
        }

        /// <summary>
        /// Acts only before the initial acoustic options prompt. It refreshes the device receiver
        /// type and, once polling has begun and a receiver is known, moves the adjustments to the
        /// RID values before asking the recommendation service.
        /// </summary>
        public void SetToRecommendedReceiverType()
        {
            if (InitialReceiverChangePromptHasOccurred == false)
            {
                UpdateDeviceReceiverTypeFromDevice();

                if (SupportsReceiverChange)
                {
                    lock (_lockReceiverState)
                    {
                        if (_ridPollingHasBegun)
                        {
                            if (HasResistiveIDReceiver)
                            {
                                UpdateReceiverAdjustments(_resistiveIDReceiver.ReceiverType, _resistiveIDReceiver.Matrix);
                            }
                        }
                    }
                }
                // Tells the recommendation service whether a RID receiver is present. Every link
                // in the chain is null-conditional, so a missing controller or service skips the
                // call.
                _fittingInstrument.MarketedHearingAidController?.HearingAidController?.GetComponent<IAcousticOptionRecommendationService>()?.SetAcousticOptionsToRecommendations(HasResistiveIDReceiver, false);
            }
        }

        /// <summary>
        /// Re-reads the selected receiver type from the acoustic options service and passes it to
        /// the type adjustment as the actual receiver type.
        /// </summary>
        public void UpdateDeviceReceiverTypeFromDevice()
        {
            if (IsARic)
            {
                lock (_lockReceiverState)
                {
                    IAcousticOptionsSelectionService acousticOptionsSelectionService = _fittingInstrument.VirtualHearingAid.GetComponent<IAcousticOptionsSelectionService>();

                    DeviceReceiverType = acousticOptionsSelectionService.RicReceiverTypeSelected;

                    ReceiverTypeAdjustment.RefreshActualReceiverType(DeviceReceiverType);
                }
            }
        }

        public void SelectIncompletePosition()
        {
            ReceiverTypeAdjustment.SelectIncompletePosition();
        }

        /// <summary>
        /// With no usable RID receiver this returns true; otherwise the RID type must be one of the
        /// positions the type adjustment offers.
        /// </summary>
        public bool IsResistiveIdReceiverValid()
        {
            lock (_lockReceiverState)
            {
                if (HasResistiveIDReceiver)
                {
                    return ReceiverTypeAdjustment.PositionMap.ContainsPosition(_resistiveIDReceiver.ReceiverType);
                }

                return true;
            }
        }

        #endregion Public methods part of the API

        #region ReceiverChangeSideManager internal supporting methods

        /// <summary>
        /// Checks HasResistiveIDReceiver before a timeout can clear it, so listeners hear about the
        /// RID state on every mode change while a receiver was known. Both adjustments follow the
        /// connection state.
        /// </summary>
        private void FittingInstrument_LiveDisconnectedModeChanged(object sender, LiveDisconnectedModeChangedEventArgs e)
        {
            if (HasResistiveIDReceiver)
            {
                // FittingInstrument_LiveDisconnectedModeChanged can raise before HasResistiveIDReceiver is set to null in UpdateRIDReceiver
                OnResistiveIDStateChange();
            }

            bool connected = e.IsConnected;
            ReceiverTypeAdjustment.Enabled = connected;
            ReceiverMatrixAdjustment.Enabled = connected;

            if (connected)
            {
                // Reconnect the event handlers to the DSL
                BindReceiverChangeService();
                // After rebinding, the stored RID reading is applied again, and a live change
                // interrupted by the disconnect is closed out.
                ResistiveIDReceiverInfoChanged();

                if (LiveReceiverChangeInProgress)
                {
                    LiveReceiverChangeInProgress = false;
                    if (HasResistiveIDReceiver == false)
                    {
                        // With no receiver read back, the interrupted change is marked incomplete
                        // rather than left pending.
                        SelectIncompletePosition();
                    }
                }
            }
            else
            {
                UnbindReceiverChangeService();
            }
        }

        /// <summary>
        /// Moves both adjustments to a detected receiver. An Unknown type or a type absent from the
        /// map leaves everything untouched. The matrix is set only when its map contains it, so the
        /// type can change while the matrix stays put. The map check runs after the type is set.
        /// </summary>
        private void UpdateReceiverAdjustments(RicReceiverType receiverType, Matrix matrix)
        {
            // The new position must exist in the position map
            if (receiverType == RicReceiverType.Unknown ||
                ReceiverTypeAdjustment.PositionMap.ContainsPosition(receiverType) == false)
            {
                return;
            }
            // Only the first update since the last log records the starting positions, so a chain
            // of updates logs the overall change.
            if (_oldReceiverType == null)
            {
                _oldReceiverType = ReceiverTypeAdjustment.Position;
            }
            if (_oldMatrix == null)
            {
                _oldMatrix = ReceiverMatrixAdjustment.Position;
            }
            ReceiverTypeAdjustment.Position = receiverType;
            if (ReceiverMatrixAdjustment.PositionMap.ContainsPosition(matrix))
            {
                ReceiverMatrixAdjustment.Position = matrix;
            }
        }

        public void LogReceiverChangeComplete()
        {
            var log = BasicLogManager.GetLogger(GetType());
            // In the interpolated strings, ",5" and ",4" right-align each value to that many
            // characters, so the Old and New rows line up.
            using (var logBlock = log.CreateBlock(PRINOZO.Common.Logging.LogLevel.Basic, log.MakeSummaryString($"Receiver changed {_oldMatrix?.Gain} to {ReceiverMatrixAdjustment?.Position?.Gain} ({Side})")))
            {
                logBlock.AppendLine($"Old: {_oldMatrix,5} {_oldMatrix?.RicMatrixToPowerLevel(),5} {_oldReceiverType,4}");
                logBlock.AppendLine($"New: {ReceiverMatrixAdjustment?.Position,5} {ReceiverMatrixAdjustment?.Position?.RicMatrixToPowerLevel(),5} {ReceiverTypeAdjustment?.Position,4}");
            }
            // Clearing the baseline lets the next UpdateReceiverAdjustments capture fresh starting
            // positions.
            _oldReceiverType = null;
            _oldMatrix = null;
        }

        private void ReceiverMatrixAdjustment_PositionListChanged(object sender, EventArgs e)
        {
            OnAvailableMatricesChanged();
        }

        private void ReceiverTypeAdjustment_PositionChanged(
            object sender, PositionChangedEventArgs<RicReceiverType> e)
        {
            // Leaving the incomplete type releases the matrix adjustment's incomplete selection
            // and raises ReceiverTypeChangedFromUnSelected. Entering it makes the matrix
            // adjustment select its incomplete position too. ReceiverTypeChanged is raised in
            // every case.
            if (e.OldPosition == RicReceiverTypeAdjustment.IncompleteReceiverType)
            {
                ReceiverMatrixAdjustment.ShouldSelectIncompletePosition(false);
                ReceiverTypeChangedFromUnSelected?.Invoke(this, EventArgs.Empty);
            }
            else if (e.NewPosition == RicReceiverTypeAdjustment.IncompleteReceiverType)
            {
                ReceiverMatrixAdjustment.ShouldSelectIncompletePosition(true);
            }
            ReceiverTypeChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ReceiverMatrixAdjustment_PositionChanged(object sender, PositionChangedEventArgs<Matrix> e)
        {
            OnPendingReceiverMatrixChanged();
        }

        private void ReceiverChangeFittingService_ProgressChanged(object sender, ReceiverChangeProgressEventArgs e)
        {
            // Any value other than exactly 100 marks a change in progress, so 0 or 50 set the flag
            // and 100 clears it.
            LiveReceiverChangeInProgress = e.PercentageCompleted != 100;
        }

        #endregion ReceiverChangeSideManager internal supporting methods

        #region ReceiverChangeSideManager API events

        /// <summary>
        /// Event indicating when the receiver type adjustment value changes (after the actual receiver type from the RIC device
        /// occurs in the DeviceReceiverChanged method).
        /// It is also used when changes are made pending by the user or cleared by the user.
        /// </summary>
        public event EventHandler ReceiverTypeChanged;

        /// <summary>
        /// Event indicating when the receiver type adjustment value changes
        /// from "Select highest power"
        /// </summary>
        public event EventHandler ReceiverTypeChangedFromUnSelected;

        /// <summary>
        /// Event indicating when the selected RICThin receiver type's matrices has changed.  ie: The RIC2 MP receiver was selected which has different prescription.
        /// </summary>
        public event EventHandler AvailableMatricesChanged;

        /// <summary>
        /// Raises the <see cref="AvailableMatricesChanged"/> event.
        /// </summary>
        private void OnAvailableMatricesChanged()
        {
            AvailableMatricesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Event that occurs when a pending change occurs.
        /// ie: The payload of this event occurs when a pending change is occurring or is just cancelled by the user.
        /// </summary>
        public event EventHandler PendingReceiverChanged;

        /// <summary>
        /// Raises the <see cref="PendingReceiverChanged"/> event.
        /// </summary>
        private void OnPendingReceiverMatrixChanged()
        {
            PendingReceiverChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Event that is fired when the status of the resistive ID status changes from valid (contains ID info) to having already given
        /// information but is now without an ID.
        /// </summary>
        public event EventHandler ResistiveIDStateChange;

        private void OnResistiveIDStateChange()
        {
            ResistiveIDStateChange?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler DeviceReceiverChangeCompleted;

        /// <summary>
        /// Runs after the hearing aid configuration change completes. Under the lock it refreshes
        /// the device type and matrix, passes the matrix to the matrix adjustment and takes the RID
        /// cable size when one is known.
        /// </summary>
        private void DeviceReceiverChanged(object sender, EventArgs e)
        {
            lock (_lockReceiverState)
            {
                UpdateDeviceReceiverTypeFromDevice();
                DeviceMatrix = _fittingInstrument.VirtualHearingAid.HearingAidConfiguration.Matrix;
                ReceiverMatrixAdjustment.RefreshActualDeviceMatrix(DeviceMatrix);

                if (_resistiveIDReceiver?.RicCableSize != null)
                {
                    RicCableSize = _resistiveIDReceiver.RicCableSize;
                }
            }

            // Events and logging run after the lock is released; logging also resets the captured
            // old positions.
            OnPendingReceiverMatrixChanged();
            DeviceReceiverChangeCompleted?.Invoke(this, EventArgs.Empty);
            LogReceiverChangeComplete();
        }

        /// <summary>
        /// Copies the RID cable size when it differs from the stored one and raises
        /// DeviceReceiverChangeCompleted only then, outside the lock. For example, a stored size of
        /// 3 and an RID size of 4 set 4 and raise the event, while a null RID size does nothing.
        /// </summary>
        public void CommitRicCableSizeChange()
        {
            bool refreshRicCableSize = false;
            lock (_lockReceiverState)
            {
                if (HasResistiveIDReceiver && IsARic)
                {
                    if (_resistiveIDReceiver.RicCableSize != null
                        && RicCableSize != _resistiveIDReceiver.RicCableSize)
                    {
                        RicCableSize = _resistiveIDReceiver.RicCableSize;
                        refreshRicCableSize = true;
                    }
                }
            }
            if (!refreshRicCableSize)
                return;

            DeviceReceiverChangeCompleted?.Invoke(this, EventArgs.Empty);
        }
        #endregion ReceiverChangeSideManager API events
    }
}
