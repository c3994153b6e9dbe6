/*
 * Runs one side's acoustic options panel. It works out from the hearing aid configuration which
 * option settings the side has, fills them from the shared adjustment view models, and keeps
 * images, connection state and receiver-matrix state current through events raised by the
 * instrument's side managers. The constructor chooses the settings, SetActive subscribes and takes
 * a change baseline, and SetInactive unsubscribes and detaches the adjustments, so the last two
 * must be called in pairs. A setting left null marks an option the side does not have, and the
 * refresh, tracking and teardown steps all test for it. UpdateDeviceMatrix runs a receiver change
 * task and sets the view model's updating state to Completed or Pending, which UpdateRIDState and
 * SelectedAcousticOptionChanged then read.
 */
namespace ProFit.Application.FittingViews.AcousticOptions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Media;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Fitting.Services.ReceiverChange;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features.AcousticOptions;
    using ProFit.Application.FittingLogicCore;
    using ProFit.Application.FittingLogicCore.Extensions;
    using ProFit.Application.FittingLogicCore.FittingAdjustments;
    using ProFit.Application.FittingLogicCore.Managers;
    using ProFit.Controls.General.WPF;
    using ProFit.DataTracking;
    using DataTrackingObjects = ProFit.DataTracking.DataTrackingObjects;
    using ProFit.Framework.Communications;
    using ProFit.Framework.Communications.FittingInterfacesAndTypes;
    using ProFit.Framework.Communications.TasksAndTaskRunner;
    using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
    using ProFit.Framework.Components;
    using ProFit.Framework.Configuration;
    using ProFit.Framework.Preferences.UserPreferencesLogicCore;
    using ProFit.Framework.Undo;
    using ProFit.ProductSelection;

    /// <summary>
    /// Class for the side specific acoustic options properties and commands.
    /// </summary>
    public partial class AcousticOptionsDeviceController
    {
        /// <summary>
        /// These four values are the configuration codes that GetDeviceType maps to
        /// DeviceType.Custom, RIC, BTE and StockCustom.
        /// </summary>
        private const ProductType CustomProductType = ProductType.Custom;
        private const ShellCode RicShellCode = ShellCode.RIC;
        private const ShellCode BteShellCode = ShellCode.BTE;
        private const ShellCode StockCustomShellCode = ShellCode.CICStock;

        /// <summary>
        /// Source of the side's virtual hearing aid, communication services and side managers; the
        /// constructor accepts null here and then treats the side as DeviceType.None.
        /// </summary>
        private readonly IFittingInstrument _fittingInstrument;
        /// <summary>
        /// Set only when the side is RIC and null otherwise, so every non-RIC path must test
        /// DeviceType or null before using it (UpdateRIDState and HasHardwareChange do).
        /// </summary>
        private readonly ReceiverChangeSideManager _receiverChangeSideManager;
        /// <summary>
        /// Shared adjustment view models for both sides; this controller picks out its own side's
        /// half through GetSideAdjustment.
        /// </summary>
        private readonly AdjustmentViewModels _adjustmentModels;

        /// <summary>
        /// Built by SetActive and re-baselined by CommitChanges and RollbackChanges; Dirty reads
        /// it, so Dirty is only meaningful after SetActive has run.
        /// </summary>
        private DirtyValueTrackerCollection _dirtyValueTrackers;

        /// <summary>
        /// Initializes a new instance of the <see cref="AcousticOptionsDeviceController"/> class.
        /// </summary>
        /// <param name="adjustmentModels">The adjustment data.</param>
        /// <param name="fittingInstrument">The fitting instrument.</param>
        /// <param name="device">Users of this class simply need to properly configure ViewModel values.</param>
        public AcousticOptionsDeviceController(AdjustmentViewModels adjustmentModels, IFittingInstrument fittingInstrument, AcousticOptionsDeviceViewModel device)
        {
            _adjustmentModels = adjustmentModels;
            _fittingInstrument = fittingInstrument;
            this.Device = device;

            // A null instrument or one with no virtual hearing aid gives DeviceType.None, which
            // leaves every option setting null and turns SetActive into little more than building
            // an empty tracker set.
            if (fittingInstrument?.VirtualHearingAid == null)
            {
                device.DeviceType = DeviceType.None;
            }
            else
            {
                device.DeviceType = GetDeviceType(fittingInstrument);
            }

            // The settings made below follow this table: RIC gets receiver type, receiver matrix,
            // device matrix, earpiece, earbud and vent; BTE gets connector, tube size, earpiece,
            // earbud and vent; StockCustom gets only earbud; Custom gets only the vent.
            if (this.Device.DeviceType == DeviceType.RIC)
            {
                _receiverChangeSideManager = _fittingInstrument.ReceiverChangeSideManager;
                device.ReceiverType = new DeviceSetting();
                device.ReceiverMatrix = new DeviceSetting();
                device.DeviceMatrix = new DeviceSetting();
                this.Device.ReceiverSide = default(Side);
            }

            // The connector and tube size exist only for BTE, so RefreshBTEConnector and
            // RefreshTubeSize do nothing for any other type.
            if (this.Device.DeviceType == DeviceType.BTE)
            {
                device.BTEConnector = new DeviceSetting();
                device.TubeSize = new DeviceSetting();
            }

            // Both RIC and BTE devices carry an earpiece setting.
            if (this.Device.DeviceType == DeviceType.RIC || this.Device.DeviceType == DeviceType.BTE)
            {
                device.Earpiece = new DeviceSetting();
            }

            // The earbud is the one option shared by RIC, BTE and StockCustom; Custom devices do
            // not get it.
            if (this.Device.DeviceType == DeviceType.RIC || this.Device.DeviceType == DeviceType.BTE || this.Device.DeviceType == DeviceType.StockCustom)
            {
                device.Earbud = new DeviceSetting();
            }

            // This excludes StockCustom as well as None, so Custom devices end up with the vent as
            // their only option setting.
            if (this.Device.DeviceType != DeviceType.None && this.Device.DeviceType != DeviceType.StockCustom)
            {
                device.ModelingVent = new DeviceSetting();
            }
        }

        /// <summary>
        /// Raised when the receiver adjustment data of this side changes.
        /// </summary>
        public event EventHandler AdjustmentChanged;

        /// <summary>
        /// The side specific acoustic options adjustment model data.
        /// </summary>
        public AcousticOptionsDeviceViewModel Device
        {
            get; set;
        }

        /// <summary>
        /// Classifies the side by testing ProductType before ShellCode, so a custom product is
        /// reported as Custom whatever its shell code is; a shell code outside the three constants
        /// yields None.
        /// </summary>
        private static DeviceType GetDeviceType(IFittingInstrument fi)
        {
            if (fi.VirtualHearingAid.HearingAidConfiguration.ProductType == CustomProductType)
            {
                return DeviceType.Custom;
            }

            if (fi.VirtualHearingAid.HearingAidConfiguration.ShellCode == RicShellCode)
            {
                return DeviceType.RIC;
            }

            if (fi.VirtualHearingAid.HearingAidConfiguration.ShellCode == BteShellCode)
            {
                return DeviceType.BTE;
            }

            if (fi.VirtualHearingAid.HearingAidConfiguration.ShellCode == StockCustomShellCode)
            {
                return DeviceType.StockCustom;
            }

            // Reached when the product is not custom and its shell code is none of RIC, BTE or
            // CICStock.
            return DeviceType.None;
        }

        /// <summary>
        /// Sets this object active to the point it can be an active share of its side.
        /// </summary>
        public void SetActive()
        {
            // A None side gets no subscriptions or refresh, but it still gets a tracker collection
            // below, so Dirty and CommitChanges can be called on it.
            if (this.Device.DeviceType != DeviceType.None)
            {
                var sideConnectionStatusServices = _fittingInstrument?.SideCommServices?.GetInterface<ISideConnectionStatusServices>();
                // Comparing the nullable result with false makes a missing service count as
                // disconnected: null == false is false, so Connected is false when the interface
                // cannot be found.
                this.Device.Connected = sideConnectionStatusServices?.IsInLiveDisconnectedMode == false;
                // These handlers stay attached until SetInactive removes them, so calling
                // SetActive twice without SetInactive in between attaches each handler twice.
                _fittingInstrument.LiveDisconnectedModeChanged += LiveDisconnectedModeChanged;
                _fittingInstrument.AcousticOptionSideManager.SelectedAcousticOptionChanged += SelectedAcousticOptionChanged;

                // Receiver change events exist only on the receiver change side manager, which
                // only RIC sides hold.
                if (this.Device.DeviceType == DeviceType.RIC)
                {
                    _receiverChangeSideManager.AvailableMatricesChanged += AvailableMatricesChanged;
                    _receiverChangeSideManager.ResistiveIDStateChange += ResistiveIDStateChange;
                    _receiverChangeSideManager.PendingReceiverChanged += PendingReceiverChanged;
                    _receiverChangeSideManager.ReceiverTypeChangedFromUnSelected += ReceiverTypeChangedFromUnSelected;
                }

                // The device image depends on the selected BTE connector and the earpiece image on
                // the selected earpiece and earbud; SelectedAcousticOptionChanged recomputes them
                // when those selections change.
                this.Device.DeviceImageSource = this.GetDeviceImage();
                this.Device.EarpieceImageSource = this.GetEarpieceImage();
                // Each refresh returns at once when its setting is null, so calling all six is
                // harmless for any device type.
                RefreshRicReceiverType();
                RefreshBTEConnector();
                RefreshTubeSize();
                RefreshEarpiece();
                RefreshEarbud();
                RefreshModelingVent();

                UpdateRIDState();
            }

            // The baseline is taken after the refreshes, so what SetActive itself loads does not
            // count as an unapplied change.
            _dirtyValueTrackers = BuildStartingState();
        }

        /// <summary>
        /// Gets a flag indicating if this acoustic options adjustment has unapplied changes.
        /// </summary>
        public bool Dirty => _dirtyValueTrackers.Dirty;

        /// <summary>
        /// Stores the state of the device after having committed all changes, to prepare for the next modification cycle.
        /// </summary>
        public void CommitChanges()
        {
            // The null-conditional lets CommitChanges run before SetActive has built the trackers.
            _dirtyValueTrackers?.UpdateWithCurrentValue();
        }

        /// <summary>
        /// Adds one tracker per option setting that exists on this side, reading the side manager's
        /// current selection; receiver type and matrix are not tracked here, so they never make
        /// Dirty true.
        /// </summary>
        private DirtyValueTrackerCollection BuildStartingState()
        {
            List<IDirtyValueTracker> valueTrackers = new List<IDirtyValueTracker>();
            // The selections are read through delegates instead of being copied now, so each
            // tracker can sample the live value from the side manager later.
            var sideManager = _fittingInstrument?.AcousticOptionSideManager;
            if (this.Device.BTEConnector != null)
            {
                valueTrackers.Add(
                    new DirtyValueTracker<BteConnector>(() => sideManager.SelectedBTEConnector));
            }

            if (this.Device.TubeSize != null)
            {
                valueTrackers.Add(
                    new DirtyValueTracker<TubeSize>(() => sideManager.SelectedTubeSize));
            }

            if (this.Device.Earpiece != null)
            {
                valueTrackers.Add(
                    new DirtyValueTracker<Earpiece>(() => sideManager.SelectedEarpiece));
            }

            if (this.Device.Earbud != null)
            {
                valueTrackers.Add(
                    new DirtyValueTracker<Earbud>(() => sideManager.SelectedEarbud));
            }

            if (this.Device.ModelingVent != null)
            {
                valueTrackers.Add(
                    new DirtyValueTracker<ModelingVent>(() => sideManager.SelectedVent));
            }

            // On a None or StockCustom side only zero or one trackers are added here.
            return new DirtyValueTrackerCollection(valueTrackers);
        }

        /// <summary>
        /// Sends out data tracking messages when changes are detected.
        /// </summary>
        public void DataTrackChanges()
        {
            // Nothing is sent unless a tracked option differs from the baseline, so an untouched
            // panel emits no tracking message.
            if (this.Dirty)
            {
                // Extract side specific data
                FittingSide fSide = this.Device.Side.ToFittingSide();

                // Receiver matrix and receiver type come from the shared adjustment models for
                // this side, the other options from the side's own settings; an absent setting or
                // an adjustment of another generic type becomes null through the as cast, and so
                // gives a null unit.
                DataTrackingObjects.AcousticOptionsAndRecommendationsData acousticOptionsData = new DataTrackingObjects.AcousticOptionsAndRecommendationsData()
                {
                    ReceiverMatrix = BuildDataTrackingUnitForAdjustment(_adjustmentModels.Matrix?.AdjustmentForSide(fSide) as AcousticOptionsAdjustmentViewModel<PRINOZO.TeldeLia.Definition.ProductStructures.Matrix>),
                    ReceiverType = BuildDataTrackingUnitForAdjustment(_adjustmentModels.ReceiverType?.AdjustmentForSide(fSide) as AcousticOptionsAdjustmentViewModel<PRINOZO.VirtualFitting.ComponentFramework.Data.RicReceiverType>),
                    Connector = BuildDataTrackingUnitForAdjustment(this.Device.BTEConnector?.Adjustment as AcousticOptionsAdjustmentViewModel<PRINOZO.VirtualFitting.ComponentFramework.Data.BteConnector>),
                    TubeSize = BuildDataTrackingUnitForAdjustment(this.Device.TubeSize?.Adjustment as AcousticOptionsAdjustmentViewModel<PRINOZO.VirtualFitting.ComponentFramework.Data.TubeSize>),
                    EarpieceType = BuildDataTrackingUnitForAdjustment(this.Device.Earpiece?.Adjustment as AcousticOptionsAdjustmentViewModel<PRINOZO.VirtualFitting.ComponentFramework.Data.Earpiece>),
                    Earbud = BuildDataTrackingUnitForAdjustment(this.Device.Earbud?.Adjustment as AcousticOptionsAdjustmentViewModel<Earbud>),
                    Vent = BuildDataTrackingUnitForAdjustment(this.Device.ModelingVent?.Adjustment as AcousticOptionsAdjustmentViewModel<PRINOZO.VirtualFitting.ComponentFramework.Data.ModelingVent>)
                };

                // The side's enum name labels the message.
                TrackData.TrackAcousticOptionsChanged(acousticOptionsData, this.Device.Side.ToString());
            }
        }

        /// <summary>
        /// The tracking unit of one acoustic option: the selected choice's name, marked recommended when it is the
        /// recommended position; null when the side has no such adjustment or nothing is selected.
        /// </summary>
        private DataTrackingObjects.SingleAcousticOptionDataTrackingUnit BuildDataTrackingUnitForAdjustment<T>(AcousticOptionsAdjustmentViewModel<T> adjustment)
        {
            // A missing adjustment and an adjustment with nothing selected both give null, so
            // options the side lacks are left out of the tracking data.
            var selectedChoice = adjustment?.SelectedChoice;
            if (selectedChoice == null)
            {
                return null;
            }

            // IsRecommended needs a recommended position that is not default(T) and a selected
            // position equal to it, so for a reference type with no recommendation, where both
            // positions are null, it stays false even though they match.
            var comparer = System.Collections.Generic.EqualityComparer<T>.Default;
            return new DataTrackingObjects.SingleAcousticOptionDataTrackingUnit
            {
                AcousticOption = selectedChoice.Name,
                IsRecommended = !comparer.Equals(adjustment.RecommendedPosition, default(T)) && comparer.Equals(selectedChoice.Position, adjustment.RecommendedPosition),
            };
        }

        /// <summary>
        /// Sets this object inactive.
        /// </summary>
        public void SetInactive()
        {
            // Undoes the subscriptions made in SetActive; removing a handler that was never added
            // does nothing for an event.
            _fittingInstrument.LiveDisconnectedModeChanged -= LiveDisconnectedModeChanged;
            _fittingInstrument.AcousticOptionSideManager.SelectedAcousticOptionChanged -= SelectedAcousticOptionChanged;
            if (this.Device.DeviceType == DeviceType.RIC)
            {
                _receiverChangeSideManager.AvailableMatricesChanged -= AvailableMatricesChanged;
                _receiverChangeSideManager.ResistiveIDStateChange -= ResistiveIDStateChange;
                _receiverChangeSideManager.PendingReceiverChanged -= PendingReceiverChanged;
                _receiverChangeSideManager.ReceiverTypeChangedFromUnSelected -= ReceiverTypeChangedFromUnSelected;
            }

            // Dropping each adjustment reference detaches the view settings from the shared
            // adjustment models until the next refresh sets them again.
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

        /// <summary>
        /// Only the incomplete-change flag is refreshed here; UpdateRIDState refreshes the full
        /// receiver state.
        /// </summary>
        private void ReceiverTypeChangedFromUnSelected(object sender, EventArgs e)
        {
            this.Device.IncompleteReceiverChange = _receiverChangeSideManager.IsReceiverChangeInProgress;
        }

        /// <summary>
        /// Forwarded through AdjustmentChanged so the owner can rebuild the receiver adjustment
        /// data.
        /// </summary>
        private void PendingReceiverChanged(object sender, EventArgs e)
        {
            AdjustmentChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// A resistive ID change can alter whether a receiver is connected, its side and the device
        /// matrix, all of which UpdateRIDState recomputes.
        /// </summary>
        private void ResistiveIDStateChange(object sender, EventArgs e)
        {
            this.UpdateRIDState();
        }

        /// <summary>
        /// Forwarded like a pending receiver change, because a new set of available matrices
        /// changes the receiver adjustment data.
        /// </summary>
        private void AvailableMatricesChanged(object sender, EventArgs e)
        {
            AdjustmentChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Update the state of the RID matrix properties.
        /// </summary>
        public void UpdateRIDState()
        {
            // Skipped while a matrix update is in progress, so the progress display is not
            // overwritten halfway through; UpdateDeviceMatrix sets Completed before calling this
            // for that reason.
            if (_receiverChangeSideManager != null && this.Device.UpdatingState != ReceiverChangeUpdateState.Updating)
            {
                this.Device.IncompleteReceiverChange = _receiverChangeSideManager.IsReceiverChangeInProgress;
                this.Device.ReceiverConnected = _receiverChangeSideManager.HasResistiveIDReceiver;
                // With no resistive ID receiver attached, the receiver is shown on this
                // controller's own side.
                this.Device.ReceiverSide = _receiverChangeSideManager.ResistiveIDReceiver?.Side ?? this.Device.Side;

                // True when the matrix programmed in the device is not the one currently chosen in
                // the adjustment.
                var matrixChanged = _receiverChangeSideManager.DeviceMatrix != _receiverChangeSideManager.AdjustmentMatrix;

                // A receiver type change counts only when StockWithMic is on one side of it: a
                // device on StockWithMic with a different adjusted type gives true even if both
                // matrices are the same.
                var receiversTypeChangeToOrFromRIRWithMic = _receiverChangeSideManager.DeviceReceiverType != _receiverChangeSideManager.AdjustmentReceiverType &&
                    (_receiverChangeSideManager.DeviceReceiverType == RicReceiverType.StockWithMic || _receiverChangeSideManager.AdjustmentReceiverType == RicReceiverType.StockWithMic);

                // Either condition marks the device and receiver matrix display as changed, so a
                // change of matrix or of mic receiver type shows as pending.
                this.Device.UpdateDeviceAndReceiverMatrix(GetMatrixDisplay(_receiverChangeSideManager.DeviceMatrix), GetMatrixDisplay(_receiverChangeSideManager.AdjustmentMatrix), matrixChanged || receiversTypeChangeToOrFromRIRWithMic);
            }
        }

        /// <summary>
        /// Turns a matrix into its display text: empty for null, the translated disconnected text
        /// for a disconnected power level, and otherwise the power level's name, which is null if
        /// no power level is returned.
        /// </summary>
        private string GetMatrixDisplay(PRINOZO.TeldeLia.Definition.ProductStructures.Matrix matrix)
        {
            if(matrix == null)
            {
                return string.Empty;
            }

            ReceiverPowerLevel receivePowerLevel =  RicReceiverMatrixExtensions.RicMatrixToPowerLevel(matrix);
            
            // Disconnected is matched by equality with a shared ReceiverPowerLevel value and shown
            // as a translated string instead of a level name.
            if(receivePowerLevel == ReceiverPowerLevel.Disconnected)
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.INFO_SETTING_DISCONNECTED);
            }

            return receivePowerLevel?.Name;
        }

        /// <summary>
        /// Refreshes the values in each acoustic component's view models.
        /// </summary>
        /// <remarks>
        /// <para>The existing adjustment view models remain in loaded XAML, our view model just sticks around until view unload.</para>
        /// </remarks>
        public void RefreshAdjustmentViewModels()
        {
            // Uses the same refresh order as SetActive, but leaves images and subscriptions as
            // they are.
            RefreshRicReceiverType();
            RefreshBTEConnector();
            RefreshTubeSize();
            RefreshEarpiece();
            RefreshEarbud();
            RefreshModelingVent();
            // The RID state runs last, and its own Updating guard skips it during a matrix update.
            UpdateRIDState();
        }

        private void LiveDisconnectedModeChanged(object sender, LiveDisconnectedModeChangedEventArgs e)
        {
            // The event arguments carry the new connection flag directly, so the service is not
            // queried again.
            this.Device.Connected = e.IsConnected;
        }

        private void SelectedAcousticOptionChanged(object sender, AcousticOptionChangedArgs e)
        {
            // Earpiece and earbud changes redraw the earpiece image, and connector changes redraw
            // the device image, because each image is built from those selections.
            switch (e.ChangeType)
            {
                case AcousticOptionChangeType.Earpiece:
                case AcousticOptionChangeType.Earbud:
                    this.Device.EarpieceImageSource = this.GetEarpieceImage();
                    break;
                case AcousticOptionChangeType.Connector:
                    this.Device.DeviceImageSource = this.GetDeviceImage();
                    break;
                default:
                    break;
            }

            // A non-matrix change after a successful update moves the state from Completed back to
            // None, which ends the success notice; matrix changes leave it in place.
            if (e.ChangeType != AcousticOptionChangeType.Matrix && this.Device.UpdatingState == ReceiverChangeUpdateState.Completed)
            {
                // Cancel success notification if we receive any other Acoustic Options change message.
                this.Device.UpdatingState = ReceiverChangeUpdateState.None;
            }
        }

        /// <summary>
        /// None devices have no image; all other types are drawn from the configuration, the side
        /// and the selected BTE connector.
        /// </summary>
        private ImageSource GetDeviceImage()
        {
            if (this.Device.DeviceType != DeviceType.None)
            {
                return ProductImageUtils.GetAcousticOptionDeviceImage(
                    _fittingInstrument.VirtualHearingAid.HearingAidConfiguration,
                    this.Device.Side,
                    _fittingInstrument.AcousticOptionSideManager.SelectedBTEConnector);
            }

            return null;
        }

        /// <summary>
        /// Earpiece and earbud selections together choose the earpiece image; None devices give
        /// null.
        /// </summary>
        private ImageSource GetEarpieceImage()
        {
            if (this.Device.DeviceType != DeviceType.None)
            {
                return ProductImageUtils.GetEarpieceImage(
                    _fittingInstrument.VirtualHearingAid,
                    _fittingInstrument.AcousticOptionSideManager.SelectedEarpiece,
                    _fittingInstrument.AcousticOptionSideManager.SelectedEarbud);
            }

            return null;
        }

        /// <summary>
        /// Picks this side's half of a binaural adjustment; a null composite gives null, but a half
        /// of another generic type makes the explicit cast throw InvalidCastException.
        /// </summary>
        private AcousticOptionsAdjustmentViewModel<T> GetSideAdjustment<T>(BinauralOptionAdjustmentCompositeViewModel adjustment)
        {
            var binauralAdjustment = this.Device.Side == Side.Left ? adjustment?.LeftAdjustment : adjustment?.RightAdjustment;

            return (AcousticOptionsAdjustmentViewModel<T>)binauralAdjustment;
        }

        /// <summary>
        /// The receiver type shows a value without attaching the adjustment; during Updating only
        /// the programmed receiver text is left unchanged.
        /// </summary>
        private void RefreshRicReceiverType()
        {
            if (this.Device.ReceiverType != null)
            {
                var ricReceiverTypeAdjustment = this.GetSideAdjustment<RicReceiverType>(_adjustmentModels.ReceiverType);
                if (ricReceiverTypeAdjustment != null)
                {
                    this.Device.ReceiverType.Value = GetSideAdjustmentPositionValue(ricReceiverTypeAdjustment);
                }

                if (this.Device.UpdatingState != ReceiverChangeUpdateState.Updating)
                {
                    // The receiver change side manager is not null here, because a ReceiverType
                    // setting is only made for RIC, and that is also when the manager is assigned.
                    this.Device.ProgrammedReceiverType = UITranslator.GetString(_receiverChangeSideManager.DeviceReceiverType.GetStringKey());
                }
            }
        }

        /// <summary>
        /// Each refresh below attaches the side adjustment to its setting and shows the selected
        /// choice's name, and leaves the previous values in place when the side adjustment is
        /// missing.
        /// </summary>
        private void RefreshBTEConnector()
        {
            if (this.Device.BTEConnector != null)
            {
                var bteConnectorAdjustment = this.GetSideAdjustment<BteConnector>(_adjustmentModels.BteConnector);
                if (bteConnectorAdjustment != null)
                {
                    this.Device.BTEConnector.Adjustment = bteConnectorAdjustment;
                    this.Device.BTEConnector.Value = GetSideAdjustmentPositionValue(bteConnectorAdjustment);
                }
            }
        }

        private void RefreshTubeSize()
        {
            if (this.Device.TubeSize != null)
            {
                var tubeSizeAdjustment = this.GetSideAdjustment<TubeSize>(_adjustmentModels.TubeSize);
                if (tubeSizeAdjustment != null)
                {
                    this.Device.TubeSize.Adjustment = tubeSizeAdjustment;
                    this.Device.TubeSize.Value = GetSideAdjustmentPositionValue(tubeSizeAdjustment);
                }
            }
        }

        private void RefreshEarpiece()
        {
            if (this.Device.Earpiece != null)
            {
                var earpieceAdjustment = this.GetSideAdjustment<Earpiece>(_adjustmentModels.Earpiece);
                if (earpieceAdjustment != null)
                {
                    this.Device.Earpiece.Adjustment = earpieceAdjustment;
                    this.Device.Earpiece.Value = GetSideAdjustmentPositionValue(earpieceAdjustment);
                }
            }
        }

        private void RefreshEarbud()
        {
            if (this.Device.Earbud != null)
            {
                var earbudAdjustment = this.GetSideAdjustment<Earbud>(_adjustmentModels.Earbud);
                if (earbudAdjustment != null)
                {
                    this.Device.Earbud.Adjustment = earbudAdjustment;
                    this.Device.Earbud.Value = GetSideAdjustmentPositionValue(earbudAdjustment);
                }
            }
        }

        private void RefreshModelingVent()
        {
            if (this.Device.ModelingVent != null)
            {
                var modelingVentAdjustment = this.GetSideAdjustment<ModelingVent>(_adjustmentModels.ModelingVent);
                if (modelingVentAdjustment != null)
                {
                    this.Device.ModelingVent.Adjustment = modelingVentAdjustment;
                    this.Device.ModelingVent.Value = GetSideAdjustmentPositionValue(modelingVentAdjustment);
                }
            }
        }

        private static string GetSideAdjustmentPositionValue<T>(NGIOptionAdjustmentViewModel<T> sideAdjustmentViewModel)
            where T : class
        {
            // A null selection becomes an empty string, so the view never shows null as a value.
            return ((IOptionAdjustmentChoice)sideAdjustmentViewModel.SelectedChoice)?.Name ?? string.Empty;
        }

        /// <summary>
        /// Triggers communications to the device attempting to update sides proposed matrices.
        /// Updates the downloaded matrix up to the currently adjusted state.
        /// </summary>
        /// <param name="binauralSyncKey">Key used to tie together series of tasks.</param>
        /// <param name="suppressMirrorChanges">Flag indicating if mirror changes should be suppressed.</param>
        /// <returns>A task indicating if the update was successful.</returns>
        public async Task<ReceiverChangeResult> UpdateDeviceMatrix(Guid? binauralSyncKey, bool suppressMirrorChanges)
        {
            // Definitely assigned on every path, because both the try and the catch give it a
            // value.
            bool updateSuccess;

            ICommunicationsManager commsManager = _fittingInstrument.CommServices.CommunicationsManager;
            ReceiverChangeSideManager receiverChangeSideManager = _fittingInstrument.ReceiverChangeSideManager;
            AcousticOptionsSideManager acousticOptionsSideManager = _fittingInstrument.AcousticOptionSideManager;

            // also We need to update AdjustmentMatrix with any modification done to the RIDs (if in approriate mode) for either left or right ear on this page
            var acousticOptionChoices = new AcousticOptionChoices(
                acousticOptionsSideManager.SelectedReceiverType,
                acousticOptionsSideManager.SelectedBTEConnector,
                acousticOptionsSideManager.SelectedTubeSize,
                acousticOptionsSideManager.SelectedEarpiece,
                acousticOptionsSideManager.SelectedEarbud,
                acousticOptionsSideManager.SelectedVent);

            // Carries the side, the adjusted matrix, a snapshot of the current selections, the
            // sync key that links the tasks of both sides, and the mirror flag.
            var taskOneSide = new TaskReceiverChange(
                this.Device.Side, receiverChangeSideManager.AdjustmentMatrix, acousticOptionChoices, binauralSyncKey, suppressMirrorChanges);

            // Progress is shown through PercentComplete while the task runs; the finally block
            // removes the handler whether the task succeeds, fails or throws.
            taskOneSide.ProgressChanged += OnMatrixUpdateProgressChanged;
            Exception unexpectedException = null;
            try
            {
                await commsManager.TaskRunner.ExecuteTaskAsync(taskOneSide).ConfigureAwait(false);

                // A completed task is not enough: resistive ID receiver changes still unprocessed
                // also make the update count as failed.
                updateSuccess = taskOneSide.Status == CommunicationsTaskStatus.SuccessfullyCompleted &&
                                !_fittingInstrument.ReceiverChangeSideManager.HasUnprocessedRIDReceiverChanges;
            }
            catch(Exception ex)
            {
                // The exception is returned inside the result instead of being rethrown, so
                // callers must check the result to see a failure.
                updateSuccess = false;
                unexpectedException = ex;
            }
            finally
            {
                taskOneSide.ProgressChanged -= OnMatrixUpdateProgressChanged;
            }

            if (updateSuccess)
            {
                // The state becomes Completed before UpdateRIDState runs, because it skips its
                // work while the state is still Updating.
                this.Device.UpdatingState = ReceiverChangeUpdateState.Completed;
                this.UpdateRIDState();
                return new ReceiverChangeResult(true, taskOneSide.ComponentStateAfterReceiverChange, null);
            }
            else
            {
                // Failure marks the receiver change as incomplete and sets the state to Pending;
                // the returned exception is null when the task ended without throwing.
                this.Device.IncompleteReceiverChange = true;
                this.Device.UpdatingState = ReceiverChangeUpdateState.Pending;
                return new ReceiverChangeResult(false, null, unexpectedException);
            }
        }

        /// <summary>
        /// Reverts the adjustment matrix to the current device matrix and updates user interface.
        /// </summary>
        public void ShowFailedUpdate()
        {
            // The device matrix text is cleared, the adjusted matrix is shown, and the display is
            // flagged as changed, so the failed update stays visible as pending.
            this.Device.UpdateDeviceAndReceiverMatrix(string.Empty, GetMatrixDisplay(_fittingInstrument.ReceiverChangeSideManager.AdjustmentMatrix), true);
        }

        /// <summary>
        /// Flag indicating if a hardware change has been internally marked.
        /// </summary>
        public bool HasHardwareChange => _receiverChangeSideManager?.HasHardwareChange ?? false;

        /// <summary>
        /// Raised by the receiver change task while UpdateDeviceMatrix is waiting on it.
        /// </summary>
        private void OnMatrixUpdateProgressChanged(object sender, ReceiverChangeProgressEventArgs e)
        {
            this.Device.PercentComplete = e.PercentageCompleted;
        }

        /// <summary>
        /// Mutes the instrument if appropriate.
        /// </summary>
        /// <returns>True if instrument has been muted.</returns>
        public bool Mute()
        {
            // Mute is applied only when the instrument reports an unmuted state and a live instrument
            // can be reached; the return value tells the caller whether an Unmute is owed.
            var muted = !_fittingInstrument.MuteSideManager.InstrumentMuted && _fittingInstrument.CanCommunicateWithLiveInstrument;
            if (muted)
            {
                _fittingInstrument.MuteSideManager.SetMuteState(true, false);
            }

            return muted;
        }

        /// <summary>
        /// Unmutes the instrument.
        /// </summary>
        public void Unmute()
        {
            // Clears the mute unconditionally; Mute's return value tells callers whether a mute
            // from this controller needs undoing.
            _fittingInstrument.MuteSideManager.SetMuteState(false, false);
        }

        /// <summary>
        /// Restore the device state to the latest committed state.
        /// </summary>
        public void RollbackChanges()
        {
            // Takes the current selections as the new baseline, so Dirty reports no change
            // afterwards.
            _dirtyValueTrackers.UpdateWithCurrentValue();
            if (this.Device.DeviceType == DeviceType.RIC)
            {
                // Only RIC sides have pending receiver changes to cancel.
                _receiverChangeSideManager.CancelPendingChanges();
            }
        }

        /// <summary>
        /// Updates the receiver type from the device.
        /// </summary>
        public void UpdateReceiverTypeFromDevice()
        {
            // Needs a RIC side, a connected receiver change manager and a connected view at once;
            // if any is false, nothing is read from the device.
            if (this.Device.DeviceType == DeviceType.RIC && _receiverChangeSideManager.IsConnected && this.Device.Connected)
            {
                _receiverChangeSideManager.UpdateDeviceReceiverTypeFromDevice();
            }
        }

        /// <summary>
        /// Passes through call to clear receiver change flags if the device model has everything it needs.
        /// </summary>
        public void ClearReceiverChangeFlags()
        {
            if (_fittingInstrument != null)
            {
                // The device model is fetched per side, and a model without a fitting
                // configuration leaves the flag untouched.
                var deviceModel = _fittingInstrument.CommServices.CommunicationsManager.GetDeviceModel(this.Device.Side);
                if (deviceModel?.FittingConfiguration != null)
                {
                    // A missing app setting reads as false through GetValueOrDefault, so the
                    // prompt is marked as having occurred unless the setting is explicitly true.
                    if(!AppConfigSettings.GetAppSettingBool("PreventInitialPromptsFromBeingMarkedCompleted").GetValueOrDefault())
                    {
                        deviceModel.FittingConfiguration.AcousticOptionsPromptOccurred = true;
                    }
                }
            }
        }

        /// <summary>
        /// Clears self check baseline data for any connected BTE device.
        /// </summary>
        public void ClearSelfCheckBaseLineDataForBTEs()
        {
            // Only BTE sides clear self-diagnosis data; every other device type does nothing here.
            if (_fittingInstrument != null && this.Device.DeviceType == DeviceType.BTE)
            {
                _fittingInstrument.AcousticOptionSideManager.ClearSelfDiagnosis();
            }
        }
    }
}
