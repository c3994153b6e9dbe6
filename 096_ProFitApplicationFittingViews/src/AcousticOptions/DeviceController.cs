/*
 * Keeps one side's Device display model in step with a fitting instrument's acoustic options and
 * receiver-change state. The constructor sorts the instrument into a DeviceType and creates a
 * DeviceSetting slot only for the option kinds that type uses; the refresh, tracking and clear
 * steps later test those slots for null to decide what to touch. SetActive subscribes to
 * instrument and receiver events, fills images and values, and then snapshots the current
 * selections into dirty trackers; SetInactive removes the same subscriptions and detaches
 * adjustments, so the two are meant to be called in pairs. Dirty, CommitChanges, RollbackChanges
 * and DataTrackChanges work from that snapshot, and UpdateDeviceMatrix runs a receiver-change task
 * and records its outcome in Device.UpdatingState.
 */
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.ProductSelection;
using ProFitStringEnums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProFit.Application.FittingViews.AcousticOptions
{
    public partial class DeviceController
    {        
        /// <summary>
        /// Source of every option selection, event and communication service used here; when it or
        /// its virtual hearing aid is null, the constructor types the device as None.
        /// </summary>
        private readonly IFittingInstrument _fittingInstrument;
        /// <summary>
        /// Assigned only for RIC devices and otherwise null, so receiver handlers, UpdateRIDState
        /// and HasHardwareChange check the type or test for null first.
        /// </summary>
        private readonly ReceiverChangeSideManager _receiverChangeSideManager;
        /// <summary>
        /// Binaural adjustment composites; GetSideAdjustment picks this controller's side from each
        /// one, and DataTrackChanges uses them for receiver type and matrix.
        /// </summary>
        private readonly AdjustmentViewModels _adjustmentModels;
        /// <summary>
        /// Baseline of selected option values, built at the end of SetActive; Dirty, CommitChanges
        /// and RollbackChanges all read it, so they need SetActive to have run.
        /// </summary>
        private DirtyValueTrackerCollection _dirtyValueTrackers;

        public Device Device { get; set; }

        public DeviceController(AdjustmentViewModels adjustmentModels, IFittingInstrument fittingInstrument, Device device)
        {
            this._adjustmentModels = adjustmentModels;
            this._fittingInstrument = fittingInstrument;
            this.Device = device;

            // Without a virtual hearing aid no type can be found, so the device gets None and no
            // settings slots; every later refresh, tracker and clear step then does nothing for
            // it.
            if (fittingInstrument?.VirtualHearingAid == null)
            {
                device.DeviceType = DeviceType.None;
            }
            else
            {
                device.DeviceType = GetDeviceType(fittingInstrument);
            }

            // Slots per type as the checks below work out: RIC gets receiver type, both matrices,
            // earpiece, earbud and vent; BTE gets connector, tube size, earpiece, earbud and vent;
            // StockCustom gets only earbud; Custom gets only vent.
            if (this.Device.DeviceType == DeviceType.RIC)
            {
                _receiverChangeSideManager = _fittingInstrument.ReceiverChangeSideManager;
                
                device.ReceiverType = new DeviceSetting();
                device.ReceiverMatrix = new DeviceSetting();
                device.DeviceMatrix = new DeviceSetting();
                
                // Stays None until UpdateRIDState fills it from the detected resistive-ID
                // receiver, or from the device's own side when there is none.
                Device.ReceiverSide = PRINOZO.Common.ComponentFramework.Data.Side.None;
            }

            if (this.Device.DeviceType == DeviceType.BTE)
            {
                device.BTEConnector = new DeviceSetting();
                device.TubeSize = new DeviceSetting();
            }

            if (this.Device.DeviceType == DeviceType.RIC || this.Device.DeviceType == DeviceType.BTE)
            {
                device.Earpiece = new DeviceSetting();
            }

            if (this.Device.DeviceType == DeviceType.RIC || this.Device.DeviceType == DeviceType.BTE || this.Device.DeviceType == DeviceType.StockCustom)
            {
                device.Earbud = new DeviceSetting();
            }

            if (this.Device.DeviceType != DeviceType.None && this.Device.DeviceType != DeviceType.StockCustom)
            {
                device.ModelingVent = new DeviceSetting();
            }
        }

        /// <summary>
        /// Order matters: a Custom product type wins over any shell code. For example, a custom
        /// product with a RIC shell returns Custom. Then RIC maps to RIC, PP to BTE and ITC to
        /// StockCustom, and any other shell code gives None.
        /// </summary>
        private static DeviceType GetDeviceType(IFittingInstrument fi)
        {
            if (fi.VirtualHearingAid.HearingAidConfiguration.ProductType == ProductType.Custom)
            {
                return DeviceType.Custom;
            }

            if (fi.VirtualHearingAid.HearingAidConfiguration.ShellCode == ShellCode.RIC)
            {
                return DeviceType.RIC;
            }

            if (fi.VirtualHearingAid.HearingAidConfiguration.ShellCode == ShellCode.PP)
            {
                return DeviceType.BTE;
            }

            if (fi.VirtualHearingAid.HearingAidConfiguration.ShellCode == ShellCode.ITC)
            {
                return DeviceType.StockCustom;
            }

            return DeviceType.None;
        }

        public void SetActive()
        {
            if (this.Device.DeviceType != DeviceType.None)
            {
                // True only when the status service reports not live-disconnected; a missing
                // instrument, missing service or null result makes the comparison false.
                this.Device.Connected = _fittingInstrument?.SideCommServices?.GetInterface<ISideConnectionStatusServices>()?.IsInLiveDisconnectedMode == false;
                // Each += here is undone in SetInactive; a second SetActive without SetInactive in
                // between would attach every handler twice.
                _fittingInstrument.LiveDisconnectedModeChanged += LiveDisconnectedModeChanged;

                _fittingInstrument.AcousticOptionSideManager.SelectedAcousticOptionChanged += SelectedAcousticOptionChanged;

                if (this.Device.DeviceType == DeviceType.RIC)
                {
                    _receiverChangeSideManager.AvailableMatricesChanged += AvailableMatricesChanged;
                    _receiverChangeSideManager.ResistiveIDStateChange += ResistiveIDStateChange;
                    _receiverChangeSideManager.PendingReceiverChanged += PendingReceiverChanged;
                    _receiverChangeSideManager.ReceiverTypeChangedFromUnSelected += ReceiverTypeChangedFromUnSelected;
                }

                Device.DeviceImageSource = GetDeviceImage();
                Device.EarpieceImageSource = GetEarpieceImage();

                // Each refresh skips options whose slot is null, so the same call list fits every
                // device type.
                RefreshRicReceiverType();
                RefreshBTEConnector();
                RefreshTubeSize();
                RefreshEarpiece();
                RefreshEarbud();
                RefreshModelingVent();

                UpdateRIDState();
            }

            // Runs for None devices too, and then gives an empty tracker collection because no
            // slots exist.
            _dirtyValueTrackers = BuildStartingState();
        }

        public bool Dirty => _dirtyValueTrackers.Dirty;

        public void CommitChanges()
        {
            // The null check makes this a no-op before SetActive has built the trackers.
            _dirtyValueTrackers?.UpdateWithCurrentValue();
        }

        /// <summary>
        /// Adds one tracker per existing slot. Each tracker reads the live selection through a
        /// lambda over the side manager captured here, so later reads see current values. Receiver
        /// type and matrices are not among the tracked values.
        /// </summary>
        private DirtyValueTrackerCollection BuildStartingState()
        {
            List<IDirtyValueTracker> startingState = new List<IDirtyValueTracker>();

            var sideManager = _fittingInstrument?.AcousticOptionSideManager;

            if (this.Device.BTEConnector != null)
            {
                startingState.Add(new DirtyValueTracker<BteConnector>(() => sideManager.SelectedBTEConnector));
            }

            if (this.Device.TubeSize != null)
            {
                startingState.Add(new DirtyValueTracker<TubeSize>(() => sideManager.SelectedTubeSize));
            }

            if (this.Device.Earpiece != null)
            {
                startingState.Add(new DirtyValueTracker<Earpiece>(() => sideManager.SelectedEarpiece));
            }

            if (this.Device.Earbud != null)
            {
                startingState.Add(new DirtyValueTracker<Earbud>(() => sideManager.SelectedEarbud));
            }

            if (this.Device.ModelingVent != null)
            {
                startingState.Add(new DirtyValueTracker<ModelingVent>(() => sideManager.SelectedVent));
            }

            return new DirtyValueTrackerCollection(startingState);
        }

        /// <summary>
        /// Reports only when Dirty. Receiver matrix and type come from the side's entries in
        /// _adjustmentModels, while the other options use the adjustments the refresh methods
        /// attached to the Device slots; a slot with nothing attached yields a null unit.
        /// </summary>
        public void DataTrackChanges()
        {
            if (this.Dirty)
            {
                var fittingSide = this.Device.Side.ToFittingSide();

                var receiverMatrixTracking =
                    this.BuildDataTrackingUnitForAdjustment(_adjustmentModels.Matrix?.AdjustmentForSide(fittingSide) as AcousticOptionsAdjustmentViewModel<Matrix>);

                var receiverTypeTracking = this.BuildDataTrackingUnitForAdjustment(_adjustmentModels.ReceiverType?.AdjustmentForSide(fittingSide) as
                    AcousticOptionsAdjustmentViewModel<RicReceiverType>);

                var connectorTracking = this.BuildDataTrackingUnitForAdjustment(this.Device.BTEConnector?.Adjustment as AcousticOptionsAdjustmentViewModel<BteConnector>);
                var tubeSizeTracking = this.BuildDataTrackingUnitForAdjustment(this.Device.TubeSize?.Adjustment as AcousticOptionsAdjustmentViewModel<TubeSize>);
                var earpieceTracking = this.BuildDataTrackingUnitForAdjustment(this.Device.Earpiece?.Adjustment as AcousticOptionsAdjustmentViewModel<Earpiece>);
                var earbudTracking = this.BuildDataTrackingUnitForAdjustment(this.Device.Earbud?.Adjustment as AcousticOptionsAdjustmentViewModel<Earbud>);
                var ventTracking = this.BuildDataTrackingUnitForAdjustment(this.Device.ModelingVent?.Adjustment as AcousticOptionsAdjustmentViewModel<ModelingVent>);

                DataTracking.TrackData.TrackAcousticOptionsChanged(
                    new DataTracking.DataTrackingObjects.AcousticOptionsAndRecommendationsData
                    {
                        ReceiverMatrix = receiverMatrixTracking,
                        ReceiverType = receiverTypeTracking,
                        Connector = connectorTracking,
                        TubeSize = tubeSizeTracking,
                        EarpieceType = earpieceTracking,
                        Earbud = earbudTracking,
                        Vent = ventTracking,
                    }, Device.Side.ToString()
                );
            }
        }

        /// <summary>
        /// The tracking unit of one acoustic option: the selected choice's name, marked recommended when it is the
        /// recommended position; null when the side has no such adjustment or nothing is selected.
        /// </summary>
        private DataTracking.DataTrackingObjects.SingleAcousticOptionDataTrackingUnit BuildDataTrackingUnitForAdjustment<T>(AcousticOptionsAdjustmentViewModel<T> adjustment)
        {
            var selectedChoice = adjustment?.SelectedChoice;
            if (selectedChoice == null)
            {
                return null;
            }

            // A default (null) recommended position means there is no recommendation, so a
            // selected choice whose position is also null is not counted as recommended. For
            // example, recommended null and selected null give false.
            var comparer = System.Collections.Generic.EqualityComparer<T>.Default;
            return new DataTracking.DataTrackingObjects.SingleAcousticOptionDataTrackingUnit
            {
                AcousticOption = selectedChoice.Name,
                IsRecommended = !comparer.Equals(adjustment.RecommendedPosition, default(T)) && comparer.Equals(selectedChoice.Position, adjustment.RecommendedPosition),
            };
        }

        /// <summary>
        /// Reverses the SetActive subscriptions, then detaches every attached adjustment, so
        /// DataTrackChanges afterwards reports null units for these options.
        /// </summary>
        public void SetInactive()
        {
            _fittingInstrument.LiveDisconnectedModeChanged -= LiveDisconnectedModeChanged;
            _fittingInstrument.AcousticOptionSideManager.SelectedAcousticOptionChanged -= SelectedAcousticOptionChanged;

            if (this.Device.DeviceType == DeviceType.RIC)
            {
                _receiverChangeSideManager.AvailableMatricesChanged -= AvailableMatricesChanged;
                _receiverChangeSideManager.ResistiveIDStateChange -= ResistiveIDStateChange;
                _receiverChangeSideManager.PendingReceiverChanged -= PendingReceiverChanged;
                _receiverChangeSideManager.ReceiverTypeChangedFromUnSelected -= ReceiverTypeChangedFromUnSelected;
            }

            if (this.Device.ReceiverType != null)
            {
                this.Device.ReceiverType.Adjustment = null;
            }

            if (this.Device.BTEConnector != null)
            {
                this.Device.BTEConnector.Adjustment = null;
            }

            if (this.Device.TubeSize != null)
            {
                this.Device.TubeSize.Adjustment = null;
            }

            if (this.Device.Earpiece != null)
            {
                this.Device.Earpiece.Adjustment = null;
            }

            if (this.Device.Earbud != null)
            {
                this.Device.Earbud.Adjustment = null;
            }

            if (this.Device.ModelingVent != null)
            {
                this.Device.ModelingVent.Adjustment = null;
            }
        }

        private void ReceiverTypeChangedFromUnSelected(object sender, EventArgs e)
        {
            // Only the incomplete-change flag is refreshed here; the full receiver state is
            // refreshed through UpdateRIDState.
            Device.IncompleteReceiverChange = this._receiverChangeSideManager.IsReceiverChangeInProgress;
        }

        private void PendingReceiverChanged(object sender, EventArgs e)
        {
            // Forwards the change with its original sender and arguments to whoever listens on
            // AdjustmentChanged.
            AdjustmentChanged?.Invoke(sender, e);
        }

        private void ResistiveIDStateChange(object sender, EventArgs e)
        {
            UpdateRIDState();
        }

        private void AvailableMatricesChanged(object sender, EventArgs e)
        {
            AdjustmentChanged?.Invoke(sender, e);
        }

        public void UpdateRIDState()
        {
            // Skipped while a matrix update is Updating, so the update's display is not
            // overwritten mid-task. Non-RIC devices have no manager and never pass the check.
            if (_receiverChangeSideManager != null && Device.UpdatingState != ReceiverChangeUpdateState.Updating)
            {
                this.Device.IncompleteReceiverChange = _receiverChangeSideManager.IsReceiverChangeInProgress;
                this.Device.ReceiverConnected = this._receiverChangeSideManager.HasResistiveIDReceiver;
                this.Device.ReceiverSide = _receiverChangeSideManager.ResistiveIDReceiver?.Side ?? this.Device.Side;
                // The third argument is true when the != comparison finds the device matrix and
                // the adjustment matrix differ.
                this.Device.UpdateDeviceAndReceiverMatrix(GetMatrixDisplay(_receiverChangeSideManager.DeviceMatrix),
                    GetMatrixDisplay(_receiverChangeSideManager.AdjustmentMatrix), _receiverChangeSideManager.DeviceMatrix != _receiverChangeSideManager.AdjustmentMatrix);
            }
        }

        /// <summary>
        /// Null matrix gives an empty string, a Disconnected power level gives a localized string,
        /// and any other level gives its name, or null when no level maps.
        /// </summary>
        private string GetMatrixDisplay(Matrix matrix)
        {
            if (matrix == null)
            {
                return string.Empty;
            }

            var powerLevel = ProFit.Application.FittingLogicCore.FittingAdjustments.RicReceiverMatrixExtensions.RicMatrixToPowerLevel(matrix);

            if (powerLevel == ReceiverPowerLevel.Disconnected)
            {
                return UITranslator.GetString((ProFitStringKeys)1682039);
            }

            return powerLevel?.Name;
        }

        /// <summary>
        /// Raised when the receiver manager reports a pending-receiver change or a change in the
        /// available matrices.
        /// </summary>
        public event EventHandler AdjustmentChanged;

        /// <summary>
        /// Same refresh sequence as SetActive, but it neither resubscribes nor rebuilds the dirty
        /// baseline.
        /// </summary>
        public void RefreshAdjustmentViewModels()
        {
            RefreshRicReceiverType();
            RefreshBTEConnector();
            RefreshTubeSize();
            RefreshEarpiece();
            RefreshEarbud();
            RefreshModelingVent();
            UpdateRIDState();
        }

        private void LiveDisconnectedModeChanged(object sender, LiveDisconnectedModeChangedEventArgs e)
        {
            // The event's connection flag replaces the value SetActive read from the status
            // service.
            this.Device.Connected = e.IsConnected;
        }

        private void SelectedAcousticOptionChanged(object sender, AcousticOptionChangedArgs e)
        {
            var changeType = e.ChangeType;

            // Earpiece and earbud changes redraw only the earpiece image; connector changes redraw
            // only the device image.
            if (changeType == AcousticOptionChangeType.Earpiece
                || changeType == AcousticOptionChangeType.Earbud)
            {
                Device.EarpieceImageSource = GetEarpieceImage();
            }

            if (changeType == AcousticOptionChangeType.Connector)
            {
                Device.DeviceImageSource = GetDeviceImage();
            }
            
            // A Completed receiver update stays Completed only until some other option changes; a
            // receiver type change leaves it as it is.
            if (e.ChangeType != AcousticOptionChangeType.ReceiverType && this.Device.UpdatingState == ReceiverChangeUpdateState.Completed)
            {
                this.Device.UpdatingState = ReceiverChangeUpdateState.None;
            }
        }

        /// <summary>
        /// Null for None devices; otherwise the image depends on the configuration, the side and
        /// the selected BTE connector.
        /// </summary>
        private System.Windows.Media.ImageSource GetDeviceImage()
        {
            if (this.Device.DeviceType != DeviceType.None)
            {
                return ProductImageUtils.GetAcousticOptionDeviceImage(_fittingInstrument.VirtualHearingAid.HearingAidConfiguration, this.Device.Side, _fittingInstrument.AcousticOptionSideManager.SelectedBTEConnector);
            }

            return null;
        }

        private System.Windows.Media.ImageSource GetEarpieceImage()
        {
            if (this.Device.DeviceType != DeviceType.None)
            {
                return ProductImageUtils.GetEarpieceImage(_fittingInstrument.VirtualHearingAid, _fittingInstrument.AcousticOptionSideManager.SelectedEarpiece, _fittingInstrument.AcousticOptionSideManager.SelectedEarbud);
            }

            return null;
        }

        /// <summary>
        /// Any side other than Left, None included, takes the right adjustment. A null composite
        /// gives null, and a side adjustment of another type makes the cast throw.
        /// </summary>
        private AcousticOptionsAdjustmentViewModel<T> GetSideAdjustment<T>(BinauralOptionAdjustmentCompositeViewModel adjustment)
        {
            return (AcousticOptionsAdjustmentViewModel<T>)(this.Device.Side != PRINOZO.Common.ComponentFramework.Data.Side.Left ? adjustment?.RightAdjustment : adjustment?.LeftAdjustment);
        }

        /// <summary>
        /// Unlike the other refreshes, this sets only the displayed Value and never attaches an
        /// Adjustment to the slot.
        /// </summary>
        private void RefreshRicReceiverType()
        {
            if (this.Device.ReceiverType != null)
            {
                var adjustment = this.GetSideAdjustment<RicReceiverType>(_adjustmentModels.ReceiverType);
                if (adjustment != null)
                {
                    this.Device.ReceiverType.Value = GetSideAdjustmentPositionValue(adjustment);
                }
            }
        }

        private void RefreshBTEConnector()
        {
            if (this.Device.BTEConnector != null)
            {
                var adjustment = this.GetSideAdjustment<BteConnector>(_adjustmentModels.BteConnector);
                if (adjustment != null)
                {
                    // The adjustment is attached before the value because DataTrackChanges and
                    // SetInactive work through the attached Adjustment.
                    this.Device.BTEConnector.Adjustment = adjustment;
                    this.Device.BTEConnector.Value = GetSideAdjustmentPositionValue(adjustment);
                }
            }
        }

        private void RefreshTubeSize()
        {
            if (this.Device.TubeSize != null)
            {
                var adjustment = this.GetSideAdjustment<TubeSize>(_adjustmentModels.TubeSize);
                if (adjustment != null)
                {
                    this.Device.TubeSize.Adjustment = adjustment;
                    this.Device.TubeSize.Value = GetSideAdjustmentPositionValue(adjustment);
                }
            }
        }

        private void RefreshEarpiece()
        {
            if (this.Device.Earpiece != null)
            {
                var adjustment = this.GetSideAdjustment<Earpiece>(_adjustmentModels.Earpiece);
                if (adjustment != null)
                {
                    this.Device.Earpiece.Adjustment = adjustment;
                    this.Device.Earpiece.Value = GetSideAdjustmentPositionValue(adjustment);
                }
            }
        }

        private void RefreshEarbud()
        {
            if (this.Device.Earbud != null)
            {
                var adjustment = this.GetSideAdjustment<Earbud>(_adjustmentModels.Earbud);
                if (adjustment != null)
                {
                    this.Device.Earbud.Adjustment = adjustment;
                    this.Device.Earbud.Value = GetSideAdjustmentPositionValue(adjustment);
                }
            }
        }

        private void RefreshModelingVent()
        {
            if (this.Device.ModelingVent != null)
            {
                var adjustment = this.GetSideAdjustment<ModelingVent>(_adjustmentModels.ModelingVent);
                if (adjustment != null)
                {
                    this.Device.ModelingVent.Adjustment = adjustment;
                    this.Device.ModelingVent.Value = GetSideAdjustmentPositionValue(adjustment);
                }
            }
        }

        private static string GetSideAdjustmentPositionValue<T>(NGIOptionAdjustmentViewModel<T> sideAdjustmentViewModel) where T : class
        {
            // An adjustment with nothing selected shows as an empty string.
            return sideAdjustmentViewModel.SelectedChoice?.Name ?? string.Empty;
        }

        /// <summary>
        /// Sends the adjustment matrix and the current option choices as one side's receiver-change
        /// task. Because of ConfigureAwait(false), the Device updates after the await may run off
        /// the caller's thread. An exception from the task runner propagates after the finally
        /// block, and the state updates below are then skipped.
        /// </summary>
        public async Task<bool> UpdateDeviceMatrix(Guid? binauralSyncKey, bool suppressMirrorChanges)
        {
            bool isCompleted;

            var commsManager = _fittingInstrument.CommServices.CommunicationsManager;
            var receiverManager = _fittingInstrument.ReceiverChangeSideManager;
            var optionsManager = _fittingInstrument.AcousticOptionSideManager;

            var currentSelectedOptions = new AcousticOptionChoices(optionsManager.SelectedReceiverType,
                optionsManager.SelectedBTEConnector,
                optionsManager.SelectedTubeSize,
                optionsManager.SelectedEarpiece,
                optionsManager.SelectedEarbud,
                optionsManager.SelectedVent);

            var taskOneSide = new TaskReceiverChange(
                this.Device.Side,
                receiverManager.AdjustmentMatrix,
                currentSelectedOptions,
                binauralSyncKey,
                suppressMirrorChanges);

            taskOneSide.ProgressChanged += OnMatrixUpdateProgressChanged;

            try
            {
                await commsManager.TaskRunner.ExecuteTaskAsync(taskOneSide).ConfigureAwait(false);
            }
            finally
            {
                // Runs even when the task throws, so the progress handler is always detached from
                // the task.
                taskOneSide.ProgressChanged -= OnMatrixUpdateProgressChanged;
                isCompleted = taskOneSide.Status == CommunicationsTaskStatus.SuccessfullyCompleted;
            }

            if (isCompleted)
            {
                // Completed differs from Updating, so UpdateRIDState's guard lets the refresh
                // through right after.
                this.Device.UpdatingState = ReceiverChangeUpdateState.Completed;
                UpdateRIDState();
            }
            else
            {
                // On any status other than SuccessfullyCompleted, the change stays marked
                // incomplete and Pending.
                this.Device.IncompleteReceiverChange = true;
                this.Device.UpdatingState = ReceiverChangeUpdateState.Pending;
            }

            return isCompleted;
        }

        public void ShowFailedUpdate()
        {
            // Shows a blank device matrix beside the adjustment matrix and forces the mismatch
            // flag on.
            this.Device.UpdateDeviceAndReceiverMatrix(String.Empty, GetMatrixDisplay(_fittingInstrument.ReceiverChangeSideManager.AdjustmentMatrix), true);
        }

        /// <summary>
        /// False for non-RIC devices because they have no receiver manager.
        /// </summary>
        public bool HasHardwareChange => _receiverChangeSideManager?.HasHardwareChange ?? false;

        private void OnMatrixUpdateProgressChanged(object sender, PRINOZO.Fitting.Services.ReceiverChange.ReceiverChangeProgressEventArgs e)
        {
            Device.PercentComplete = e.PercentageCompleted;
        }

        /// <summary>
        /// Mutes only when the instrument reports not muted and live communication is possible. Returns
        /// whether it acted, so the caller knows an Unmute is due.
        /// </summary>
        public bool Mute()
        {
            var mute = !_fittingInstrument.MuteSideManager.InstrumentMuted && _fittingInstrument.CanCommunicateWithLiveInstrument;

            if (mute)
            {
                _fittingInstrument.MuteSideManager.SetMuteState(true, false);
            }

            return mute;
        }

        public void Unmute()
        {
            // Unmutes whatever the current mute state is.
            _fittingInstrument.MuteSideManager.SetMuteState(false, false);
        }

        public void RollbackChanges()
        {
            // Takes the trackers' current values as their new baseline, the same call
            // CommitChanges makes; for RIC devices, pending receiver changes are then cancelled.
            _dirtyValueTrackers.UpdateWithCurrentValue();

            if (this.Device.DeviceType == DeviceType.RIC)
            {
                _receiverChangeSideManager.CancelPendingChanges();
            }
        }

        public void UpdateReceiverTypeFromDevice()
        {
            // Reads the receiver type back only for a RIC device when both the receiver manager
            // and the device report a connection.
            if (this.Device.DeviceType == DeviceType.RIC
                && _receiverChangeSideManager.IsConnected
                && this.Device.Connected)
            {
                _receiverChangeSideManager.UpdateDeviceReceiverTypeFromDevice();
            }
        }

        public void ClearReceiverChangeFlags()
        {
            if (_fittingInstrument != null)
            {
                var deviceModel = _fittingInstrument.CommServices.CommunicationsManager.GetDeviceModel(this.Device.Side);
                if (deviceModel?.FittingConfiguration != null)
                {
                    // Sets the prompt flag on the side's device model; nothing is done when there
                    // is no instrument, device model or fitting configuration.
                    deviceModel.FittingConfiguration.AcousticOptionsPromptOccurred = true;
                }
            }
        }

        public void ClearSelfCheckBaseLineDataForBTEs()
        {
            // Only BTE devices have their self-diagnosis cleared.
            if (this._fittingInstrument != null && this.Device.DeviceType == DeviceType.BTE)
            {
                this._fittingInstrument.AcousticOptionSideManager.ClearSelfDiagnosis();
            }
        }
    }
}
