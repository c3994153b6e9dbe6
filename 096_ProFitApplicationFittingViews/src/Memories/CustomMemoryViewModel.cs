/*
 * View model for the cloud custom memory slot: it lists the patient's cloud custom presets and
 * loads a chosen one into the virtual hearing aids. While active, it listens for preset-unload and
 * user-change events and pulls cloud data on a background task. The pull steps CustomPresetAlert
 * through its states. It refills the preset list only when every instrument's data is ready and
 * passes the corruption, serial number and left/right consistency checks. Selecting a preset goes
 * through the SelectedCustomPreset setter, which snapshots both aids, asks the cloud presets
 * manager to load, and rolls back on failure. The "EmptyCustomPreset" identifier stands for no
 * preset loaded.
 */
using PRINOZO.App.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Components.Http;
using ProFit.Framework.Utils;
using ProFit.RemoteProgramming.Args;
using ProFit.RemoteProgramming.Interfaces;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.Memories
{
    public class CustomMemoryViewModel : AdjustmentFittingViewModel
    {
        /// <summary>
        /// Outcome of comparing instrument serial numbers with the patient's cloud serial numbers;
        /// TryGetSerialNumberValidationError maps each mismatch value to its own translated
        /// message.
        /// </summary>
        private enum CustomSerialNumberValidationResult
        {
            Valid,
            MonauralMismatch,
            BinauralMismatch,
            BinauralMismatchOneSide
        }

        private readonly ICurrentMemoryIndexProvider _currentMemoryIndexProvider;
        /// <summary>
        /// Captured once from SupportedInstruments in the constructor; every cloud check and preset
        /// load below reads this pair.
        /// </summary>
        private readonly ProFit.Framework.Components.IReadOnlyPair<IFittingInstrument> _validInstruments;
        /// <summary>
        /// Presets whose IsCustomMemoryValid is false, de-duplicated by name; any entry makes
        /// HasCustomPresets false and is listed in InvalidCustomMemoryMessage.
        /// </summary>
        private readonly List<CustomPresetSnapshot> _invalidCustomPresets = new List<CustomPresetSnapshot>();
        /// <summary>
        /// Dropdown items: the key is the snapshot identifier in invariant culture and the value is
        /// the display name. The list is filled on a thread-pool thread, so every change happens
        /// under _collectionsLock.
        /// </summary>
        private readonly ObservableCollection<KeyValuePair<string, string>> _customPresets = new ObservableCollection<KeyValuePair<string, string>>();

        private readonly object _collectionsLock = new object();


        private CustomPresetAlert _customPresetAlert;
        private bool _isSelected;
        private bool _dataPullRunning;
        private string _selectedCustomPreset;
        private string _validationErrorMessage;
        private string _serialNumberValidationErrorMessage;

        private AsyncDelegateCommand _selectMemoryCommand;
        private AsyncDelegateCommand _retryDataPullCommand;

        private static ICloudAuthenticationService CloudAuthenticationService => AppController.Instance.CloudServiceManager.AuthenticationService;
        private static ICloudDataService CloudDataService => AppController.Instance.CloudServiceManager.DataService;
        private static ICloudPresetsManager CloudPresetsManager => AppController.Instance.CloudPresetsManager;

        /// <summary>
        /// While true, RetryDataPullCommand cannot execute. The setter raises CanExecuteChanged
        /// only on a real change, so the button state refreshes without redundant notifications.
        /// </summary>
        private bool DataPullRunning
        {
            get => _dataPullRunning;
            set
            {
                if (_dataPullRunning == value)
                {
                    return;
                }

                _dataPullRunning = value;
                _retryDataPullCommand?.FireCanExecuteChanged();
            }
        }

        public CustomMemoryViewModel(ICurrentMemoryIndexProvider currentMemoryIndexProvider, IFittingViewModelContext context) : base(context)
        {
            _currentMemoryIndexProvider = currentMemoryIndexProvider;
            _validInstruments = SupportedInstruments;

            // Registers _collectionsLock with WPF so bindings read _customPresets under the same
            // lock that PullAndProcessCloudDataProcedureAsync holds while clearing and refilling
            // it off the UI thread.
            BindingOperations.EnableCollectionSynchronization(_customPresets, _collectionsLock);
        }

        public string Name => @"☁";
        /// <summary>
        /// Fixed slot number of this memory; it is compared with the provider's current index for
        /// IsSelected and passed to SetCurrentMemoryIndexAsync when the memory is chosen.
        /// </summary>
        public int MemoryIndex => 4;
        public bool IsCustomPreset => true;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();
            // Recomputed on every refresh so the selection highlight follows memory changes made
            // elsewhere.
            IsSelected = _currentMemoryIndexProvider.CurrentMemoryIndex == MemoryIndex;
        }

        #region Commands
        public ICommand SelectMemoryCommand => _selectMemoryCommand ?? (_selectMemoryCommand = new AsyncDelegateCommand(ExecuteSelectMemoryAsync));
        /// <summary>
        /// Created lazily; the predicate reads DataPullRunning so a retry cannot start while
        /// another is in progress.
        /// </summary>
        public ICommand RetryDataPullCommand => _retryDataPullCommand ?? (_retryDataPullCommand = new AsyncDelegateCommand(RetryDataPullAsync, _ => !DataPullRunning));
        #endregion

        #region Get Set

        public IEnumerable<KeyValuePair<string, string>> CustomPresets => _customPresets;
        /// <summary>
        /// False when the list is empty or when any corrupted preset was found, even if the list
        /// still holds entries from an earlier pull.
        /// </summary>
        public bool HasCustomPresets => CustomPresets.Any() && _invalidCustomPresets.Count == 0;
        /// <summary>
        /// Keeps the dropdown disabled while a serial number mismatch is reported.
        /// </summary>
        public bool CustomMemoryDropdownEnabled => HasCustomPresets && CustomPresetAlert != CustomPresetAlert.SerialNumberValidationError;

        public string SelectedCustomPreset
        {
            get => _selectedCustomPreset;
            // A real identifier is stored only if LoadCustomPresetIntoAids succeeds. On failure
            // the old value stays, yet the notifications below still fire, so a bound dropdown
            // snaps back. Example: choosing "12" while "7" is selected, with a load that throws,
            // leaves the property at "7".
            set
            {
                if (_selectedCustomPreset != value)
                {
                    var previouslySelectedCustomPresetIdentifier = _selectedCustomPreset;
                    var newCustomPresetIdentifier = value;

                    if (newCustomPresetIdentifier != "EmptyCustomPreset")
                    {
                        if (LoadCustomPresetIntoAids(newCustomPresetIdentifier, previouslySelectedCustomPresetIdentifier))
                        {
                            _selectedCustomPreset = value;
                        }
                    }
                    else
                    {
                        // The empty sentinel needs no load; it is written to each instrument's
                        // cloud information as the currently loaded snapshot.
                        _selectedCustomPreset = value;
                        _validInstruments.Select(x => x?.CloudInformation)
                            .ForEach(ci => ci.CurrentlyLoadedCustomPresetSnapshotIdentifier = newCustomPresetIdentifier);
                    }

                    OnPropertyChanged("SelectedCustomPreset");
                    OnPropertyChanged("HasSelectedCustomPreset");
                }
            }
        }

        public bool HasSelectedCustomPreset => !string.Equals(SelectedCustomPreset,
            "EmptyCustomPreset", StringComparison.Ordinal);

        public bool IsLiveOrCloudFitting => SupportedInstruments.All(x => x.Source.IsLiveOrCloud());

        public string ValidationErrorMessage
        {
            get => _validationErrorMessage;
            set => SetProperty(ref _validationErrorMessage, value);
        }

        public string SerialNumberValidationErrorMessage
        {
            get => _serialNumberValidationErrorMessage;
            set => SetProperty(ref _serialNumberValidationErrorMessage, value);
        }

        public string InvalidCustomMemoryMessage
        {
            get
            {
                // Builds the translated corruption header, a line break, then one "- name" line
                // per invalid preset; two corrupted presets "A" and "B" give the header followed
                // by "- A" and "- B".
                var messageBuilder = new StringBuilder(UITranslator.GetString(ProFitStringKeys.MemoryCorruptedCustomMemory));
                messageBuilder.AppendLine();

                foreach (var invalidPreset in _invalidCustomPresets)
                    messageBuilder.AppendLine("- " + invalidPreset.Name);

                return messageBuilder.ToString();
            }
        }

        public CustomPresetAlert CustomPresetAlert
        {
            get => _customPresetAlert;
            set => SetProperty(ref _customPresetAlert, value);
        }

        #endregion

        protected override void SetActive()
        {
            base.SetActive();

            // These handlers are removed in SetInactive; the pairs must stay matched so an
            // inactive view does not react to cloud events.
            CloudPresetsManager.CustomPresetUnloadedFromCurrentInstrument += CloudPresetsManager_CustomPresetUnloadedFromCurrentInstrument;
            CloudAuthenticationService.CurrentUserChanged += CloudAuthenticationService_CurrentUserChanged;

            // Restores the selection from the first instrument's cloud information, falling back
            // to the empty sentinel when there is no instrument or no loaded identifier.
            SelectedCustomPreset = _validInstruments.FirstOrDefault()?.CloudInformation.CurrentlyLoadedCustomPresetSnapshotIdentifier ?? "EmptyCustomPreset";

            // The cloud pull runs only for live or cloud sources; it runs on the thread pool, and
            // the returned task is not awaited.
            if (IsLiveOrCloudFitting)
            {
                Task.Run(() => PullAndProcessCloudDataProcedureAsync());
            }
        }

        protected override void SetInactive()
        {
            base.SetInactive();

            CloudPresetsManager.CustomPresetUnloadedFromCurrentInstrument -= CloudPresetsManager_CustomPresetUnloadedFromCurrentInstrument;
            CloudAuthenticationService.CurrentUserChanged -= CloudAuthenticationService_CurrentUserChanged;
        }

        private void CloudPresetsManager_CustomPresetUnloadedFromCurrentInstrument(object sender, EventArgs args)
        {
            // Setting the sentinel takes the no-load branch of the setter, which already raises
            // both notifications; the two calls below raise them again.
            SelectedCustomPreset = "EmptyCustomPreset";
            OnPropertyChanged("SelectedCustomPreset");
            OnPropertyChanged("HasSelectedCustomPreset");
        }

        /// <summary>
        /// Loads a preset into both aids through the cloud presets manager and reports success. For
        /// the empty sentinel it does nothing and returns true.
        /// </summary>
        private bool LoadCustomPresetIntoAids(string newCustomPresetIdentifier, string oldCustomPresetIdentifier)
        {
            if (newCustomPresetIdentifier != "EmptyCustomPreset")
            {
                var rollbackSelectedCustomPreset = _selectedCustomPreset;
                // Each virtual hearing aid is serialized before the load so that a failed load can
                // restore the previous parameter state.
                byte[] leftHaSerializedBytes = null;
                byte[] rightHaSerializedBytes = null;
                var undoSerializer = new PRINOZO.App.HearingAid.UndoSerializer();

                try
                {
                    leftHaSerializedBytes = LeftFI.VirtualHearingAid != null ? undoSerializer.SerializeToBytes(LeftFI.VirtualHearingAid) : null;
                    rightHaSerializedBytes = RightFI.VirtualHearingAid != null ? undoSerializer.SerializeToBytes(RightFI.VirtualHearingAid) : null;

                    // Passes both sides' cloud information, the parameter identifiers to leave
                    // untouched on each aid, and the new and old preset identifiers.
                    CloudPresetsManager.LoadCustomPreset(
                        LeftFI?.CloudInformation,
                        RightFI?.CloudInformation,
                        FittingInstrumentCloudInformation.GetParameterIdentifierIgnoredForCustomPresetLoad(LeftFI
                            .VirtualHearingAid),
                        FittingInstrumentCloudInformation.GetParameterIdentifierIgnoredForCustomPresetLoad(RightFI
                            .VirtualHearingAid),
                        newCustomPresetIdentifier,
                        oldCustomPresetIdentifier);
                }
                catch (Exception)
                {
                    //Locally rollback the HearingAids.
                    if (leftHaSerializedBytes != null && LeftFI.VirtualHearingAid != null)
                    {
                        undoSerializer.DeserializeFromBytes(LeftFI.VirtualHearingAid, leftHaSerializedBytes);
                    }

                    if (rightHaSerializedBytes != null && RightFI.VirtualHearingAid != null)
                    {
                        undoSerializer.DeserializeFromBytes(RightFI.VirtualHearingAid, rightHaSerializedBytes);
                    }

                    // On any exception the aids are restored from the snapshots, the selection is
                    // reset, and an error box is shown. Returning false tells the setter not to
                    // store the new identifier.
                    _selectedCustomPreset = rollbackSelectedCustomPreset;
                    RaisePropertyChanged(SelectedCustomPreset);

                    SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringKeys.CMFailed), "Error",
                        MessageBoxButtons.OK,
                        CustomMessageBoxIcon.Error, "");

                    return false;
                }

                // After a successful load the undo stacks are cleared, so no undo step reaches
                // back across the preset load.
                GlobalFittingData.Instance.UndoMgr.ClearStacks();
            }

            return true;
        }

        private async Task ExecuteSelectMemoryAsync(object parameter)
        {
            // Switches memory only when this slot is not already current; ConfigureAwait(false)
            // lets the continuation run off the UI thread.
            if (_currentMemoryIndexProvider.CurrentMemoryIndex != MemoryIndex)
                await _currentMemoryIndexProvider.SetCurrentMemoryIndexAsync(MemoryIndex).ConfigureAwait(false);
        }

        private async Task RetryDataPullAsync(object parameter)
        {
            // The using and the finally cover every exit, so the busy cursor and DataPullRunning
            // are both reset whether the pull finishes or throws.
            DataPullRunning = true;
            using (ApplicationCursorManager.SetDisposableCursor(CursorType.Busy))
            {
                try
                {
                    await PullAndProcessCloudDataProcedureAsync().ConfigureAwait(false);
                }
                finally
                {
                    DataPullRunning = false;
                }
            }
        }

        /// <summary>
        /// Sets CustomPresetAlert through a sequence of checks, each returning early: not logged
        /// in, already settled, connection problems, then the data status of the instruments. Only
        /// the all-Ready path refills the preset list.
        /// </summary>
        private async Task PullAndProcessCloudDataProcedureAsync()
        {
            try
            {
                if (CloudAuthenticationService.CurrentUser == null)
                {
                    CustomPresetAlert = CustomPresetAlert.NotLoggedIn;
                    return;
                }

                // Once a pull has set the alert to None, further calls return here without
                // contacting the cloud.
                if (CustomPresetAlert == CustomPresetAlert.None)
                {
                    return;
                }

                // Marks the data as not pulled before the awaited refresh, so bindings show that
                // state while it runs.
                CustomPresetAlert = CustomPresetAlert.DataNotPulled;

                await CloudDataService.RefreshPatientDataAsync(null).ConfigureAwait(false);

                // A connection issue on any instrument, or no internet connection, leads to a
                // manual retry prompt rather than an error.
                var isAnInstrumentWithConnectionIssue = _validInstruments.Any(x => x.CloudInformation.HasConnectionIssue);

                if (isAnInstrumentWithConnectionIssue || HttpUtilities.IsConnectedToInternet() == false)
                {
                    CustomPresetAlert = CustomPresetAlert.ManualRetry;
                    return;
                }

                // The order of checks matters: corrupted presets first, then serial numbers, then
                // left/right consistency. The first failure decides the alert and its message.
                if (_validInstruments.All(x => x?.CloudInformation.DataStatus == CloudDataStatus.Ready))
                {
                    if (TryGetInvalidCustomPresets())
                    {
                        CustomPresetAlert = CustomPresetAlert.CorruptedCustomPreset;
                        return;
                    }

                    if (TryGetSerialNumberValidationError(out var validationErrorMessage))
                    {
                        CustomPresetAlert = CustomPresetAlert.SerialNumberValidationError;
                        SerialNumberValidationErrorMessage = validationErrorMessage;
                        return;
                    }

                    if (TryGetCustomPresetValidationError(out var customPresetValidationErrorMessage))
                    {
                        CustomPresetAlert = CustomPresetAlert.ValidationError;
                        ValidationErrorMessage = customPresetValidationErrorMessage;
                        return;
                    }

                    lock (_collectionsLock)
                    {
                        _customPresets.Clear();

                        // The first instrument's snapshots are enough because
                        // IsCustomPresetDataValid has just confirmed that both sides hold the same
                        // identifiers. Edge mode snapshots are excluded, and the rest are sorted
                        // by name.
                        foreach (var nonEdgeModeCustomPresetSnapshot in _validInstruments.First()
                                     .CloudInformation.CustomPresetSnapshots.Values
                                     .Where(x => x.IsEdgeModeSnapshot == false)
                                     .OrderBy(x => x.Name))
                        {
                            _customPresets.Add(new KeyValuePair<string, string>(
                                nonEdgeModeCustomPresetSnapshot.Identifier.ToString(CultureInfo.InvariantCulture),
                                nonEdgeModeCustomPresetSnapshot.Name));
                        }
                    }

                    // Re-selecting the loaded identifier goes through the setter, which triggers a
                    // load when it differs from the current selection.
                    SelectedCustomPreset = _validInstruments.First().CloudInformation.CurrentlyLoadedCustomPresetSnapshotIdentifier;

                    CustomPresetAlert = CustomPresetAlert.None;

                    return;
                }

                // Reached when not every instrument is Ready. Unauthorized on any side means the
                // patient is not assigned, and all NotChecked offers a retry; any other mix
                // throws.
                if (_validInstruments.Any(x => x?.CloudInformation.DataStatus == CloudDataStatus.Unauthorized))
                {
                    CustomPresetAlert = CustomPresetAlert.ValidationError;
                    ValidationErrorMessage = UITranslator.GetString(ProFitStringKeys.CustomMemoryPatientNotAssigned);
                    return;
                }

                if (_validInstruments.All(x => x?.CloudInformation.DataStatus == CloudDataStatus.NotChecked))
                {
                    CustomPresetAlert = CustomPresetAlert.ManualRetry;
                    return;
                }

                throw new InvalidOperationException("PullAndProcessCloudDataProcedureAsync - the CloudDataStatus of the instrument(s) is in an invalid state.");
            }
            finally
            {
                // Runs on every exit path, including the early returns and the throw, so the
                // dropdown state reflects the latest alert and lists.
                OnPropertyChanged("HasCustomPresets");
                OnPropertyChanged("CustomMemoryDropdownEnabled");
            }

        }

        /// <summary>
        /// Rebuilds _invalidCustomPresets from all instruments and returns true when at least one
        /// preset is invalid.
        /// </summary>
        private bool TryGetInvalidCustomPresets()
        {
            _invalidCustomPresets.Clear();

            foreach (var instrument in _validInstruments)
            {
                foreach (var customPreset in instrument.CloudInformation.CustomPresetSnapshots)
                {
                    // The name check keeps a preset that is invalid on both aids from appearing
                    // twice in the message.
                    if (!customPreset.Value.IsCustomMemoryValid && !InvalidCustomMemoryIsInList(customPreset.Value))
                    {
                        _invalidCustomPresets.Add(customPreset.Value);
                    }
                }
            }

            return _invalidCustomPresets.Count != 0;
        }

        /// <summary>
        /// Linear search by name; returns true on the first equal name.
        /// </summary>
        private bool InvalidCustomMemoryIsInList(CustomPresetSnapshot invalidCustomMemory)
        {
            foreach (var invalidCustomPreset in this._invalidCustomPresets)
            {
                if (invalidCustomPreset.Name.Equals(invalidCustomMemory.Name))
                {
                    return true;
                }
            }

            return false;
        }

        private bool TryGetCustomPresetValidationError(out string customPresetValidationErrorMessage)
        {
            customPresetValidationErrorMessage = string.Empty;

            if (!IsCustomPresetDataValid(_validInstruments.Select(x => x?.CloudInformation).ToArray()))
            {
                customPresetValidationErrorMessage = string.Format(CultureInfo.CurrentCulture,
                    UITranslator.GetString(ProFitStringKeys.CustomMemoryInvalidCustomPresetData),
                    UITranslator.GetString(ProFitStringKeys.ProFit_Patient));

                return true;
            }

            return false;
        }

        /// <summary>
        /// With exactly two entries, both sides must agree: either both lack snapshots, or both
        /// have the same count and every left identifier exists on the right. Any other count is
        /// treated as valid. Example: left {1,2,3} and right {1,2,4} have equal counts, but
        /// identifier 3 is missing on the right, so the result is false.
        /// </summary>
        private static bool IsCustomPresetDataValid(IReadOnlyList<FittingInstrumentCloudInformation> aidData)
        {
            if (aidData.Count == 2)
            {
                var leftAidData = aidData.ElementAt(0);
                var rightAidData = aidData.ElementAt(1);

                var isLeftCustomMemoryDataNotNull = leftAidData?.CustomPresetSnapshots != null;
                var isRightCustomMemoryDataNotNull = rightAidData?.CustomPresetSnapshots != null;

                if (isLeftCustomMemoryDataNotNull != isRightCustomMemoryDataNotNull)
                {
                    return false;
                }

                if (isLeftCustomMemoryDataNotNull && isRightCustomMemoryDataNotNull)
                {
                    var leftAidIdentifiersCount = leftAidData.CustomPresetSnapshots.Count;
                    var rightAidIdentifiersCount = rightAidData.CustomPresetSnapshots.Count;

                    if (leftAidIdentifiersCount != rightAidIdentifiersCount)
                    {
                        return false;
                    }

                    foreach (var customMemory in leftAidData.CustomPresetSnapshots)
                    {
                        if (!(rightAidData.CustomPresetSnapshots.Any(x => x.Value.Identifier == customMemory.Value.Identifier)))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private bool TryGetSerialNumberValidationError(out string validationErrorMessage)
        {
            validationErrorMessage = string.Empty;

            // Serial numbers stored with the patient's cloud hearing aid data; each is null when
            // the service or that side's data is missing.
            var uniqueSerialNumbers = new Pair<string>
            {
                Left = CloudDataService?.PatientHearingAidData?.Left?.SerialNumber,
                Right = CloudDataService?.PatientHearingAidData?.Right?.SerialNumber
            };

            var instrumentSerialNumbers = _validInstruments.Convert(fi => fi.SerialNumber);
            var customSerialNumberValidationResult = CustomSerialNumberValidationResult.Valid;

            // Binaural fittings compare both sides; otherwise only the supported side is compared,
            // indexed by that side.
            if (_validInstruments.SupportedSide == FittingSide.Binaural)
            {
                customSerialNumberValidationResult = IsSerialNumberValidBinaural(instrumentSerialNumbers.Left,
                    instrumentSerialNumbers.Right,
                    uniqueSerialNumbers.Left, uniqueSerialNumbers.Right);
            }
            else
            {
                var side = _validInstruments.SupportedSide;
                customSerialNumberValidationResult = IsSerialNumberValidMonaural(instrumentSerialNumbers[side], uniqueSerialNumbers[side]);
            }

            var patientString = UITranslator.GetString(ProFitStringKeys.ProFit_Patient);

            // Each mismatch kind gets its own translated text with the translated patient word
            // inserted; true signals the error to the caller.
            if (customSerialNumberValidationResult != CustomSerialNumberValidationResult.Valid)
            {
                switch (customSerialNumberValidationResult)
                {
                    case CustomSerialNumberValidationResult.MonauralMismatch:
                        validationErrorMessage = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.CustomOptionErrorNotValidForCurrentFittingSN),
                            patientString);
                        break;
                    case CustomSerialNumberValidationResult.BinauralMismatch:
                        validationErrorMessage = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.CustomOptionErrorNotValidForCurrentFittingBothSN),
                            patientString);
                        break;
                    case CustomSerialNumberValidationResult.BinauralMismatchOneSide:
                        validationErrorMessage = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.CustomOptionErrorNotValidForCurrentFittingOneSN),
                            patientString);
                        break;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ordinal comparison, so a difference in case counts as a mismatch.
        /// </summary>
        private static CustomSerialNumberValidationResult IsSerialNumberValidMonaural(string liveInstrumentSerialNumber, string cloudSerialNumber)
        {
            if (liveInstrumentSerialNumber.Equals(cloudSerialNumber, StringComparison.Ordinal) == false)
            {
                return CustomSerialNumberValidationResult.MonauralMismatch;
            }

            return CustomSerialNumberValidationResult.Valid;
        }

        /// <summary>
        /// Both sides differing gives BinauralMismatch, and exactly one gives
        /// BinauralMismatchOneSide. Example: the left side matches and the right differs, giving
        /// BinauralMismatchOneSide.
        /// </summary>
        private static CustomSerialNumberValidationResult IsSerialNumberValidBinaural(string liveInstrumentSerialNumberLeft, string liveInstrumentSerialNumberRight,
            string cloudSerialNumberLeft, string cloudSerialNumberRight)
        {
            var isSerialNumberMatchingLeft = liveInstrumentSerialNumberLeft.Equals(cloudSerialNumberLeft, StringComparison.Ordinal);
            var isSerialNumberMatchingRight = liveInstrumentSerialNumberRight.Equals(cloudSerialNumberRight, StringComparison.Ordinal);

            if (isSerialNumberMatchingLeft == false && isSerialNumberMatchingRight == false)
            {
                return CustomSerialNumberValidationResult.BinauralMismatch;
            }

            if (isSerialNumberMatchingLeft == false || isSerialNumberMatchingRight == false)
            {
                return CustomSerialNumberValidationResult.BinauralMismatchOneSide;
            }

            return CustomSerialNumberValidationResult.Valid;
        }

        /// <summary>
        /// A login or logout reruns the pull on the thread pool; with no user, the alert becomes
        /// NotLoggedIn.
        /// </summary>
        private void CloudAuthenticationService_CurrentUserChanged(object sender, CloudUserChangedEventArgs e)
        {
            Task.Run(() => PullAndProcessCloudDataProcedureAsync());
        }
    }
}
