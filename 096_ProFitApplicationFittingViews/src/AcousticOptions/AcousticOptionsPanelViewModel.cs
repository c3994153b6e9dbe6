/*
 * Combines a left and a right device view model into panel-level state for the view: which
 * buttons, panels and messages are visible, and which title key applies. A change to any property
 * on either device runs UpdateAggregates. It re-raises the panel's aggregate properties, then
 * UpdateResults re-raises every derived flag so bindings re-read them. All derived flags are
 * computed on each read from the two devices and a few local flags. The panel also owns
 * AdjustmentSetting objects, which Dispose disposes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.AcousticOptions
{
    public class AcousticOptionsPanelViewModel : PropertyChangedViewModel, System.IDisposable
    {
        private bool _isRemoteFitting;
        private bool _isInitial;
        private bool _isReceiverChange;
        private bool _startingSession;
        private bool _isChangedByBestFitPro;
        /// <summary>
        /// Filled by AddSetting; emptied by Dispose after each entry is disposed.
        /// </summary>
        private readonly List<AdjustmentSetting> _settings = new List<AdjustmentSetting>();
        private bool _hasCableMismatch;

        /// <summary>
        /// Subscribes to both sides so that a change on either one re-raises the combined state;
        /// Dispose removes these handlers.
        /// </summary>
        public AcousticOptionsPanelViewModel()
        {
            LeftDevice = new AcousticOptionsDeviceViewModel { Side = PRINOZO.Common.ComponentFramework.Data.Side.Left };
            LeftDevice.PropertyChanged += UpdateAggregates;
            RightDevice = new AcousticOptionsDeviceViewModel { Side = PRINOZO.Common.ComponentFramework.Data.Side.Right };
            RightDevice.PropertyChanged += UpdateAggregates;
        }
        
        /// <summary>
        /// Removing a handler that is no longer attached does nothing. A second call therefore
        /// finds an empty list and has no further effect.
        /// </summary>
        public void Dispose()
        {
            LeftDevice.PropertyChanged -= UpdateAggregates;
            RightDevice.PropertyChanged -= UpdateAggregates;
            foreach (var setting in this.SettingList)
            {
                setting.Dispose();
            }
            _settings.Clear();
        }

        public IEnumerable<AdjustmentSetting> SettingList => _settings;
        public void AddSetting(AdjustmentSetting setting)
        {
            _settings.Add(setting);
        }

        public AcousticOptionsDeviceViewModel LeftDevice { get; }
        public AcousticOptionsDeviceViewModel RightDevice { get; }
        /// <summary>
        /// Builds a new pair on every read; the two devices it wraps are fixed at construction.
        /// </summary>
        public IReadOnlyPair<AcousticOptionsDeviceViewModel> Devices => new Pair<AcousticOptionsDeviceViewModel>(LeftDevice, RightDevice);

        public bool IsRemoteFitting
        {
            get => this._isRemoteFitting;
            set => this.SetProperty(ref this._isRemoteFitting, value);
        }

        public bool IsInitial
        {
            // True only while StartingSession is also set. Outside a session start, an initial
            // flag set to true still hides FittingFormulaVisible and ApplyButtonVisible.
            get => this._isInitial && this._startingSession;
            set => SetPropertyValueAndUpdateButtons(ref this._isInitial, value);
        }

        public bool IsReceiverChange
        {
            get => this._isReceiverChange;
            set
            {
                // The title depends on this flag, so it is re-raised only on an actual change.
                if (this.SetProperty(ref this._isReceiverChange, value)) OnPropertyChanged(nameof(TitleStringKey));
            }
        }

        public bool StartingSession
        {
            get => this._startingSession;
            set => SetPropertyValueAndUpdateButtons(ref this._startingSession, value);
        }

        public bool IsChangedByBestFitPro
        {
            get => this._isChangedByBestFitPro;
            set => SetPropertyValueAndUpdateButtons(ref this._isChangedByBestFitPro, value);
        }

        public bool IncompleteReceiverChange => LeftDevice.IncompleteReceiverChange || RightDevice.IncompleteReceiverChange;

        public bool EitherInstalledReceiverSideInvalid => LeftDevice.InstalledReceiverSideInvalid ||
                                                          RightDevice.InstalledReceiverSideInvalid;

        public bool EitherInstalledReceiverTypeInvalid => LeftDevice.IsInstalledReceiverTypeInvalid ||
                                                        RightDevice.IsInstalledReceiverTypeInvalid;
        public bool HasCableMismatch
        {
            get => _hasCableMismatch;
            set
            {
                if(this.SetProperty(ref _hasCableMismatch, value))
                {
                    // OK and Close read this flag, Cancel reads Close and Apply reads Cancel,
                    // so all four are re-raised here.
                    OnPropertyChanged(nameof(OkButtonVisible));
                    OnPropertyChanged(nameof(CloseButtonVisible));
                    OnPropertyChanged(nameof(CancelButtonVisible));
                    OnPropertyChanged(nameof(ApplyButtonVisible));
                }
            }
        }

        /// <summary>
        /// Takes the larger underlying enum value of the two sides, so the member order of
        /// ReceiverChangeUpdateState decides which side's state is reported.
        /// </summary>
        public ReceiverChangeUpdateState UpdatingState => (ReceiverChangeUpdateState) System.Math.Max(
            (int) LeftDevice.UpdatingState, (int) RightDevice.UpdatingState);
        public bool Connected => LeftDevice.Connected || RightDevice.Connected;

        public bool AllConnected => LeftDevice.ConnectedOrNotApplicable && RightDevice.ConnectedOrNotApplicable;
        public bool AllReceiversConnected => LeftDevice.ReceiverConnectedOrNotApplicable &&
                                             RightDevice.ReceiverConnectedOrNotApplicable;

        public ProFitStringKeys TitleStringKey =>
            AcousticOptionsViewModel.GetTitleStringKey(IsInitial, IsReceiverChange, IncompleteReceiverChange, IsChangedByBestFitPro);

        public bool ApplyButtonVisible => ButtonsVisible && IsInitial && !CancelButtonVisible && !UpdateButtonVisible;

        public bool CancelButtonVisible
        {
            get
            {
                // Because && binds tighter than ||, there are two alternatives. While a session is
                // starting and any receiver is unconnected, Cancel shows whatever the update state
                // is. Otherwise it shows when buttons are visible, Close is hidden, no update is
                // running and no update is pending with everything connected. Example:
                // StartingSession true and AllReceiversConnected false give true even during
                // Updating.
                return StartingSession && !AllReceiversConnected || 
                       ButtonsVisible && !CloseButtonVisible && UpdatingState != ReceiverChangeUpdateState.Updating &&
                       !(UpdatingState == ReceiverChangeUpdateState.Pending && AllConnected) &&
                       !StartingSession;
            }
        }

        public bool CloseButtonVisible
        {
            get
            {
                // Needs visible buttons, no session start, no invalid receiver side or type and no
                // cable mismatch. It also needs either a completed update or a pending one blocked
                // by an incomplete receiver change or a disconnected device.
                return ButtonsVisible &&
                       (
                           UpdatingState == ReceiverChangeUpdateState.Completed || 
                           UpdatingState == ReceiverChangeUpdateState.Pending && (IncompleteReceiverChange || !AllConnected)) &&
                       !EitherInstalledReceiverSideInvalid && !EitherInstalledReceiverTypeInvalid &&
                       !HasCableMismatch && !StartingSession;
            }
        }

        /// <summary>
        /// OK appears only when neither Close nor Update is shown, and the same invalid-receiver
        /// and mismatch conditions hide it.
        /// </summary>
        public bool OkButtonVisible => !EitherInstalledReceiverSideInvalid &&
                                       !EitherInstalledReceiverTypeInvalid && !HasCableMismatch &&
                                       ButtonsVisible && !CloseButtonVisible && !UpdateButtonVisible;

        public bool UpdateButtonVisible => ButtonsVisible && (UpdatingState == ReceiverChangeUpdateState.Pending || IncompleteReceiverChange);

        /// <summary>
        /// Equal to UpdateButtonVisible &amp;&amp; AllReceiversConnected: the button shows while an
        /// update is pending but can be pressed only once each side's receiver is connected or not
        /// applicable.
        /// </summary>
        public bool UpdateButtonEnabled => UpdateButtonVisible &&
                                           LeftDevice.ReceiverConnectedOrNotApplicable &&
                                           RightDevice.ReceiverConnectedOrNotApplicable;

        /// <summary>
        /// Checks each side on its own rather than the combined state, so any side not at
        /// NotApplicable shows the panel.
        /// </summary>
        public bool MatrixChangePanelVisible => LeftDevice.UpdatingState != ReceiverChangeUpdateState.NotApplicable || RightDevice.UpdatingState != ReceiverChangeUpdateState.NotApplicable;
        public bool FittingFormulaVisible => IsInitial;

        public bool ProgressPanelVisible => UpdatingState == ReceiverChangeUpdateState.Updating;
        /// <summary>
        /// Always the opposite of ProgressPanelVisible.
        /// </summary>
        public bool ButtonsVisible => !(UpdatingState == ReceiverChangeUpdateState.Updating);
        public bool MatrixChangePendingVisible => UpdatingState == ReceiverChangeUpdateState.Pending ||
                                                  UpdatingState == ReceiverChangeUpdateState.Updating ||
                                                  LeftDevice.IncompleteReceiverChange ||
                                                  RightDevice.IncompleteReceiverChange;
        public bool CompleteMessageVisible => UpdatingState == ReceiverChangeUpdateState.Completed &&
                                                  !LeftDevice.IncompleteReceiverChange &&
                                                  !RightDevice.IncompleteReceiverChange;

        /// <summary>
        /// Ignores whether SetProperty saw a change, so every assignment re-raises all derived
        /// flags.
        /// </summary>
        private void SetPropertyValueAndUpdateButtons<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            this.SetProperty(ref storage, value, propertyName);
            UpdateResults();
        }

        /// <summary>
        /// Runs for any property change on either device. UpdatingState is re-raised only when that
        /// device property changed; the others are re-raised every time.
        /// </summary>
        private void UpdateAggregates(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(CancelButtonVisible));
            OnPropertyChanged(nameof(IncompleteReceiverChange));
            OnPropertyChanged(nameof(EitherInstalledReceiverSideInvalid));
            if (e.PropertyName == nameof(AcousticOptionsDeviceViewModel.UpdatingState)) OnPropertyChanged(nameof(UpdatingState));
            OnPropertyChanged(nameof(Connected));
            OnPropertyChanged(nameof(AllConnected));
            UpdateResults();
        }

        /// <summary>
        /// Nothing here is cached, so raising these makes listeners recompute each flag from
        /// current state.
        /// </summary>
        private void UpdateResults()
        {
            OnPropertyChanged(nameof(ApplyButtonVisible)); 
            OnPropertyChanged(nameof(CancelButtonVisible));
            OnPropertyChanged(nameof(CloseButtonVisible));
            OnPropertyChanged(nameof(OkButtonVisible));
            OnPropertyChanged(nameof(UpdateButtonVisible));
            OnPropertyChanged(nameof(UpdateButtonEnabled));
            OnPropertyChanged(nameof(ButtonsVisible));
            OnPropertyChanged(nameof(CompleteMessageVisible));
            OnPropertyChanged(nameof(MatrixChangePendingVisible));
            OnPropertyChanged(nameof(MatrixChangePanelVisible));
            OnPropertyChanged(nameof(ProgressPanelVisible));
            OnPropertyChanged(nameof(FittingFormulaVisible));
            OnPropertyChanged(nameof(TitleStringKey));
        }
    }
}
