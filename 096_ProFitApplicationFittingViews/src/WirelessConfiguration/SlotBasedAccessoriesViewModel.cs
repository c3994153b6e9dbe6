/*
 * Drives the wireless-accessory page: it turns each hearing aid's paired streaming accessories and
 * remotes into slot view models, exposes the per-accessory adjustment view models, and runs
 * pairing and unpairing against the devices. Slot lists are rebuilt from the device accessory
 * records by merging left and right entries that refer to the same accessory, putting entries
 * present on both sides first, and then padding or trimming to the slot count. Live fittings read
 * device data and react to pairing-status events; simulated fittings fill the slots with a fixed
 * set of accessory types. Pairing runs one attempt per aid in parallel under a shared cancellation
 * source and reports failed sides only when the other side's success does not already cover them.
 * Adjustment view models are refreshed before the slots, because slot models take their equalizer
 * view models from those properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.Services;
using PRINOZO.Fitting.Services.AccessoryPairingManager;
using PRINOZO.VirtualFitting.Features.Accessories;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using ProFit.OfficeSystem;
using ProFit.Resources.GlobalResources;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.WirelessConfiguration
{
    /// <summary>
    /// Exported as one shared instance, so every importer receives the same view model and the same
    /// slot collections and event subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SlotBasedAccessoriesViewModel : AccessoriesViewModelBase
    {
        protected override IBasicLog Log { get { return _log; } }
        private readonly IBasicLog _log = BasicLogManager.GetLogger(typeof(SlotBasedAccessoriesViewModel));
        /// <summary>
        /// Created on the first refresh and afterwards updated in place, so bindings keep pointing
        /// at the same collection instance.
        /// </summary>
        private ObservableCollection<AccessorySlotViewModel> _accessorySlots;
        /// <summary>
        /// Cached left/right accessory features, filled once by the AccessoriesFeatures getter; a
        /// side's entry stays null when that aid exposes no paired-accessory records.
        /// </summary>
        private Pair<IAccessoriesFeature> _accessoriesFeatures;
        /// <summary>
        /// Each of these backing fields is replaced by RefreshAdjustmentViewModels, and four of
        /// them are handed to slot models as equalizer controls through
        /// GetSlotEqualizerAdjustmentViewModel.
        /// </summary>
        private BinauralOptionAdjustmentCompositeViewModel _favoriteButtonViewModel;
        private BinauralOptionAdjustmentCompositeViewModel _globalStreamingMicAttenuationViewModel;
        private BinauralOptionAdjustmentCompositeViewModel _nuanceTableMicStreamingMicAttenuationViewModel;
        private BinauralOptionAdjustmentCompositeViewModel _phoneCallStreamingAttenuationViewModel;
        private BinauralOptionAdjustmentCompositeViewModel _phoneStreamingAttenuationViewModel;
        private BinauralOptionAdjustmentCompositeViewModel _phoneStreamingHearingAidMicAttenuationViewModel;
        private BinauralOptionAdjustmentCompositeViewModel _remoteMicEqualizerViewModel;
        private BinauralOptionAdjustmentCompositeViewModel _miniRemoteMicEqualizerViewModel;
        private BinauralOptionAdjustmentCompositeViewModel _tvStreamingEqualizerAdjustment;
        private BinauralOptionAdjustmentCompositeViewModel _nuanceStreamingEqualizerAdjustment;
        public ObservableCollection<AccessorySlotViewModel> AccessorySlots
        {
            get
            {
                return _accessorySlots;
            }
            set
            {
                SetProperty(ref _accessorySlots, value);
            }
        }
        /// <summary>
        /// Built and refreshed the same way as AccessorySlots, but CreateRemoteSlots caps it at one
        /// slot.
        /// </summary>
        public ObservableCollection<RemoteSlotViewModel> RemoteSlots { get; set; }

        /// <summary>
        /// The commands built here are passed into every slot model that is created later, so they
        /// must exist before InitializeAccessoriesAndSubscribeToEvents builds the first slot
        /// collections.
        /// </summary>
        [ImportingConstructor]
        public SlotBasedAccessoriesViewModel(IFittingViewModelContext context, IUndoManager undoManager,
            IWasSideOriginallyLiveProvider wasSideOriginallyLiveProvider)
            : base(context, undoManager, wasSideOriginallyLiveProvider)
        {
            // The slots are offered where the aid's paired-accessory records and its pairing service are
            FeatureSupportedSide = SupportedInstruments.GetTrueSide(fi => fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>()?.BleAccessories != null
                && fi.MarketedHearingAidController?.HearingAidController?.GetComponent<IAccessoryPairingService>() != null);
            ShowStreamingAccessoriesInstructionsPopupCommand = GetNavigationCommand(commands => commands.NavigateToParisBluetoothStreamingAccessoryPairingInstructions);
            NavigateToBluetoothCommunicationCommand = ViewModelContext.NavigationServices.NavigateToBluetoothCommunicationDialog;
            // Both pair commands run the same base pairing routine and share one enable test,
            // which is read again each time the UI queries CanExecute.
            PairNewAccessoryCommand = new AsyncDelegateCommand(AttemptToPairAccessory, obj => CanPerformAccessoryPairingAndUnpairing);
            PairNewRemoteCommand = new AsyncDelegateCommand(AttemptToPairAccessory, obj => CanPerformAccessoryPairingAndUnpairing);
            UnpairAccessoryCommand = new AsyncDelegateCommand(AttemptToUnpairAccessory, obj => CanPerformAccessoryPairingAndUnpairing);

            // Runs once at construction, so the instruction texts follow the UI language that is
            // active at that moment.
            RetrieveInstructionLabel();
        }
        /// <summary>
        /// Splits one translated sentence around its "{0}" marker so the UI can show a link between
        /// the two parts. Example: "Press {0} to begin" gives prefix "Press " and suffix " to
        /// begin", and the suffix then gets a space and the pairing-link text appended. With no
        /// marker, the whole sentence becomes the prefix and the suffix is only a space followed by
        /// the link text.
        /// </summary>
        private void RetrieveInstructionLabel()
        {
            string runFittingInstructionPartOne = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PairNewAccessoryWithLinkCheckPairingInstruction);
            int indexOfFormatMarker = runFittingInstructionPartOne.IndexOf("{0}");
            PairingInstructionsPrefix = indexOfFormatMarker == -1 ? runFittingInstructionPartOne : runFittingInstructionPartOne.Substring(0, indexOfFormatMarker);
            // The + 3 skips the three characters of "{0}" itself.
            PairingInstructionsSuffix = indexOfFormatMarker == -1 ? string.Empty : runFittingInstructionPartOne.Substring(indexOfFormatMarker + 3);
            PairingInstructionsSuffix = string.Format(CultureInfo.InvariantCulture, "{0} {1}", PairingInstructionsSuffix, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AccessoryPairingLink));
            PairingInstructionsLink = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StreamingAccessorySetUpInstructions);
        }


        /// <summary>
        /// Always false, so the user cannot switch side on this page.
        /// </summary>
        public override bool AllowSideChange
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Pairing-status handlers are attached only in live fittings; simulated fittings fill
        /// their slots from RefreshAccessorySlotsSimulated instead. Because C# events keep every
        /// attached delegate, each subscription here has to be matched by
        /// UnsubscribeFromAccessoriesEvents, or a single pairing event would run a handler twice.
        /// </summary>
        protected override void InitializeAccessoriesAndSubscribeToEvents()
        {
            // Subscribe to events from accessory pairing managers.
            foreach (IFittingInstrument fi in FeatureSupportedInstruments)
            {
                IAccessoriesFeature accessoriesFeature = fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>();

                // The type pattern also skips aids whose BleAccessories is null, so instruments
                // without pairing records get no handlers.
                if (accessoriesFeature.BleAccessories is IBleAccessoriesSubFeature pairingManager && !IsFittingSimulated)
                {
                    pairingManager.RemotePairingStatusChanged += AccessoryPairingManager_RemoteControlPairingStatusChanged;
                    pairingManager.StreamingAccessoryPairingStatusChanged += AccessoryPairingManager_PairingStatusChanged;
                }
            }

            // The first call creates both slot collections, and later calls only update the
            // existing ones.
            RefreshStreamingAccessorySlotDataProperties();
            RefreshRemoteSlotPairingDataProperties();
        }

        /// <summary>
        /// Re-reads the accessory records each time the page becomes active, so the slots match the
        /// device data as it stands at that point.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            RefreshStreamingAccessorySlotDataProperties();
            RefreshRemoteSlotPairingDataProperties();
        }

        /// <summary>
        /// Mirrors the subscription loop and uses the same live-only condition, so only handlers
        /// that were actually attached are removed.
        /// </summary>
        protected override void UnsubscribeFromAccessoriesEvents()
        {
            // Unsubscribe from events from accessory pairing managers.
            foreach (IFittingInstrument fi in FeatureSupportedInstruments)
            {
                IAccessoriesFeature accessoriesFeature = fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>();

                if (accessoriesFeature.BleAccessories is IBleAccessoriesSubFeature pairingManager && !IsFittingSimulated)
                {
                    pairingManager.StreamingAccessoryPairingStatusChanged -= AccessoryPairingManager_PairingStatusChanged;
                    pairingManager.RemotePairingStatusChanged -= AccessoryPairingManager_RemoteControlPairingStatusChanged;
                }
            }
        }

        /// <summary>
        /// Each call passes the current view model, a factory that allows left/right differences,
        /// and a getter that reads one setting per instrument. Base RefreshAdjustmentViewModel
        /// decides whether to keep or replace the view model. Setting the property through
        /// SetProperty notifies bindings whenever the instance changes.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();

            FavoriteButtonViewModel = RefreshAdjustmentViewModel(FavoriteButtonViewModel,
                new VisibilityEnabledOptionAdjustmentViewModelFactory<FavoriteButtonAction> { AreBinauralDifferencesSupported = true },
                GetFavoriteButtonAdjustment);

            GlobalStreamingMicAttenuationViewModel = RefreshAdjustmentViewModel(GlobalStreamingMicAttenuationViewModel,
                new VisibilityEnabledOptionAdjustmentViewModelFactory<MicrophoneLevel> { AreBinauralDifferencesSupported = true },
                GetGlobalStreamingMicAttenuationAdjustment);

            NuanceTableMicStreamingMicAttenuationViewModel = RefreshAdjustmentViewModel(NuanceTableMicStreamingMicAttenuationViewModel,
                new VisibilityEnabledOptionAdjustmentViewModelFactory<MicrophoneLevel> { AreBinauralDifferencesSupported = true },
                GetGlobalNuanceMicAttenuationAdjustment);

            PhoneStreamingAttenuationViewModel = RefreshAdjustmentViewModel(PhoneStreamingAttenuationViewModel,
                new VisibilityEnabledOptionAdjustmentViewModelFactory<AccessoryEqualizerPosition> { AreBinauralDifferencesSupported = true },
                GetPhoneEqualizerAdjustment);

            ApplePhoneCallStreamingEqualizerViewModel = RefreshAdjustmentViewModel(ApplePhoneCallStreamingEqualizerViewModel,
                new VisibilityEnabledOptionAdjustmentViewModelFactory<AccessoryEqualizerPosition> { AreBinauralDifferencesSupported = true },
                GetApplePhoneCallStreamingEqualizerAdjustment);

            PhoneStreamingHearingAidMicAttenuationViewModel = RefreshAdjustmentViewModel(PhoneStreamingHearingAidMicAttenuationViewModel,
                new VisibilityEnabledOptionAdjustmentViewModelFactory<MicrophoneLevel> { AreBinauralDifferencesSupported = true },
                GetPhoneStreamingHearingAidMicAttenuationAdjustment);

            MiniRemoteMicEqualizerViewModel = RefreshAdjustmentViewModel(MiniRemoteMicEqualizerViewModel,
                new VisibilityEnabledOptionAdjustmentViewModelFactory<AccessoryEqualizerPosition> { AreBinauralDifferencesSupported = true },
                GetMiniRemoteMicStreamingEqualizerAdjustment);

            RemoteMicEqualizerViewModel = RefreshAdjustmentViewModel(RemoteMicEqualizerViewModel,
                new VisibilityEnabledOptionAdjustmentViewModelFactory<AccessoryEqualizerPosition> { AreBinauralDifferencesSupported = true },
                GetRemoteMicStreamingEqualizerAdjustment);

            NuanceStreamingEqualizerAdjustment = RefreshAdjustmentViewModel(NuanceStreamingEqualizerAdjustment,
                new VisibilityEnabledOptionAdjustmentViewModelFactory<AccessoryEqualizerPosition> { AreBinauralDifferencesSupported = true },
                GetNuanceStreamingEqualizerAdjustment);

            TvStreamingEqualizerAdjustment = RefreshAdjustmentViewModel(TvStreamingEqualizerAdjustment,
                new VisibilityEnabledOptionAdjustmentViewModelFactory<AccessoryEqualizerPosition> { AreBinauralDifferencesSupported = true },
                GetTvStreamingEqualizerAdjustment);
        }

        /// <summary>
        /// The order matters: slot models receive equalizer view models from the properties
        /// refreshed first, so swapping the two calls would hand the slots the view models from
        /// before the undo.
        /// </summary>
        protected override void OnUndoStackChanged()
        {
            RefreshAdjustmentViewModels();
            RefreshAccessorySlots();
        }

        /// <summary>
        /// Raises the change notification even when the collection instance is unchanged, so
        /// bindings re-read slot contents that were replaced in place.
        /// </summary>
        private void RefreshStreamingAccessorySlotDataProperties()
        {
            RefreshAccessorySlots();
            RaisePropertyChanged("AccessorySlots");
        }

        private void RefreshRemoteSlotPairingDataProperties()
        {
            RefreshRemoteSlots();
            RaisePropertyChanged("RemoteSlots");
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the thread that raised the event until the UI thread has
        /// rebuilt the slots. Only after that does the handler read the slot's accessory type for
        /// data tracking.
        /// </summary>
        private void AccessoryPairingManager_PairingStatusChanged(object sender, PairingStatusChangedEventArgs e)
        {
            int slotIndex = e.SlotIndex;
            Side side = e.Side.AsEnum();
            System.Windows.Application.Current.Dispatcher.Invoke((System.Action)(() =>
            {
                RefreshStreamingAccessorySlotDataProperties();
                // Earlier undo entries are dropped after every pairing change, so undo cannot step
                // back across a change in the paired accessory set.
                GlobalFittingData.Instance.UndoMgr.ClearStacks();
            }));

            DataTrackAccessoryPaired(side, slotIndex);
        }

        /// <summary>
        /// Same flow as the streaming handler, but for remote slots. It also raises
        /// IsRemoteControlPaired, because that value is derived from RemoteSlots and has no setter
        /// of its own to send a notification.
        /// </summary>
        private void AccessoryPairingManager_RemoteControlPairingStatusChanged(object sender, PairingStatusChangedEventArgs e)
        {
            int slotIndex = e.SlotIndex;
            Side side = e.Side.AsEnum();
            System.Windows.Application.Current.Dispatcher.Invoke((System.Action)(() =>
            {
                RefreshRemoteSlotPairingDataProperties();
                GlobalFittingData.Instance.UndoMgr.ClearStacks();
            }));

            DataTrackRemotePaired(side, slotIndex);
            RaisePropertyChanged("IsRemoteControlPaired");
        }

        /// <summary>
        /// Computed on the first read and then reused; a side whose aid lacks a VirtualHearingAid,
        /// the accessories feature, or its BleAccessories keeps a null entry. Callers index it by
        /// side and dereference BleAccessories, so they depend on the side being one that passed
        /// these checks.
        /// </summary>
        private Pair<IAccessoriesFeature> AccessoriesFeatures
        {
            get
            {
                if (_accessoriesFeatures == null)
                {
                    // Create a pair that is null by default
                    _accessoriesFeatures = new Pair<IAccessoriesFeature>(null, null);

                    if (LeftFI.VirtualHearingAid?.GetComponent<IAccessoriesFeature>()?.BleAccessories != null)
                    {
                        _accessoriesFeatures.Left = LeftFI.VirtualHearingAid?.GetComponent<IAccessoriesFeature>();
                    }

                    if (RightFI.VirtualHearingAid?.GetComponent<IAccessoriesFeature>()?.BleAccessories != null)
                    {
                        _accessoriesFeatures.Right = RightFI.VirtualHearingAid?.GetComponent<IAccessoriesFeature>();
                    }
                }

                return _accessoriesFeatures;
            }
        }
        /// <summary>
        /// The adjustment view models below have private setters; only RefreshAdjustmentViewModels
        /// assigns them, and SetProperty raises the change notification for each one.
        /// </summary>
        public BinauralOptionAdjustmentCompositeViewModel FavoriteButtonViewModel
        {
            get { return _favoriteButtonViewModel; }
            private set { SetProperty(ref _favoriteButtonViewModel, value); }
        }

        public BinauralOptionAdjustmentCompositeViewModel GlobalStreamingMicAttenuationViewModel
        {
            get { return _globalStreamingMicAttenuationViewModel; }
            private set { SetProperty(ref _globalStreamingMicAttenuationViewModel, value); }
        }

        public BinauralOptionAdjustmentCompositeViewModel NuanceTableMicStreamingMicAttenuationViewModel
        {
            get { return _nuanceTableMicStreamingMicAttenuationViewModel; }
            private set { SetProperty(ref _nuanceTableMicStreamingMicAttenuationViewModel, value); }
        }

        public BinauralOptionAdjustmentCompositeViewModel ApplePhoneCallStreamingEqualizerViewModel
        {
            get { return _phoneCallStreamingAttenuationViewModel; }
            private set { SetProperty(ref _phoneCallStreamingAttenuationViewModel, value); }
        }

        public BinauralOptionAdjustmentCompositeViewModel PhoneStreamingAttenuationViewModel
        {
            get { return _phoneStreamingAttenuationViewModel; }
            private set { SetProperty(ref _phoneStreamingAttenuationViewModel, value); }
        }

        public BinauralOptionAdjustmentCompositeViewModel PhoneStreamingHearingAidMicAttenuationViewModel
        {
            get { return _phoneStreamingHearingAidMicAttenuationViewModel; }
            private set { SetProperty(ref _phoneStreamingHearingAidMicAttenuationViewModel, value); }
        }

        public BinauralOptionAdjustmentCompositeViewModel RemoteMicEqualizerViewModel
        {
            get { return _remoteMicEqualizerViewModel; }
            private set { SetProperty(ref _remoteMicEqualizerViewModel, value); }
        }

        public BinauralOptionAdjustmentCompositeViewModel MiniRemoteMicEqualizerViewModel
        {
            get { return _miniRemoteMicEqualizerViewModel; }
            private set { SetProperty(ref _miniRemoteMicEqualizerViewModel, value); }
        }

        public BinauralOptionAdjustmentCompositeViewModel TvStreamingEqualizerAdjustment
        {
            get { return _tvStreamingEqualizerAdjustment; }
            private set { SetProperty(ref _tvStreamingEqualizerAdjustment, value); }
        }

        public BinauralOptionAdjustmentCompositeViewModel NuanceStreamingEqualizerAdjustment
        {
            get { return _nuanceStreamingEqualizerAdjustment; }
            private set { SetProperty(ref _nuanceStreamingEqualizerAdjustment, value); }
        }

        /// <summary>
        /// True when any remote slot holds a remote of a remote-control type; a None, NuanceMini or
        /// NuanceBody entry does not count.
        /// </summary>
        public override bool IsRemoteControlPaired => RemoteSlots.Any(slot => slot.PairedRemotes().Any(acc => IsRemoteControlType(acc.RemoteAccessory)));

        public ICommand ShowStreamingAccessoriesInstructionsPopupCommand { get; }
        public ICommand NavigateToBluetoothCommunicationCommand { get; }
        public ICommand PairNewAccessoryCommand { get; }
        public ICommand PairNewRemoteCommand { get; }
        public ICommand UnpairAccessoryCommand { get; }
        public string PairingInstructionsLink { get; set; }
        public string PairingInstructionsPrefix { get; set; }
        public string PairingInstructionsSuffix { get; set; }

        /// <summary>
        /// Minimum gap, in seconds, enforced by DoPostPairingModeDelayAsync between a successful
        /// pairing and the end of the post-pairing wait.
        /// </summary>
        private const int PostPairingDelayInSeconds = 20;

        /// <summary>
        /// The null-conditional chain hands CreateAdjustmentInfo a null setting when any link is
        /// missing, including the VirtualHearingAid itself. The session-note text is built from two
        /// translated strings joined by a space.
        /// </summary>
        private AdjustmentInfo<FavoriteButtonAction> GetFavoriteButtonAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(
                fi.VirtualHearingAid?.GetComponent<IAccessoriesFeature>()?.BleNonPairableAccessories?.FavoriteButtonAction,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionNotesAdjustmentFavoriteButtonContext), false, UndoTextTypeOption.UseBaseText),
                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.FavoriteButtonSetting, CreateAdjustmentString(ProFitStringEnums.ProFitStringKeys.SessionNoteStyleAdjustTapOrPressText,
                    ProFitStringEnums.ProFitStringKeys.ProgramSelectionText)));
        }

        /// <summary>
        /// The microphone-level getters read from BleNonPairableAccessories, while the equalizer
        /// getters below read from BleAccessories. Unlike the favourite-button getter, these
        /// dereference VirtualHearingAid directly.
        /// </summary>
        private AdjustmentInfo<MicrophoneLevel> GetGlobalStreamingMicAttenuationAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(
                fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>()?.BleNonPairableAccessories?.AidMicrophoneLevelDuringStreaming,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionNotesAdjustmentFavoriteButtonContext), false, UndoTextTypeOption.UseBaseText),
                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.AidMicrophoneLevelDuringStreaming));
        }

        private AdjustmentInfo<MicrophoneLevel> GetGlobalNuanceMicAttenuationAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(
                fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>()?.BleNonPairableAccessories?.AidMicrophoneLevelDuringNuanceStreaming,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionNotesAdjustmentFavoriteButtonContext), false, UndoTextTypeOption.UseBaseText),
                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.AidMicrophoneLevelDuringNuanceStreaming));
        }

        /// <summary>
        /// Backs PhoneStreamingAttenuationViewModel; a missing feature or BleAccessories gives a
        /// null setting.
        /// </summary>
        private AdjustmentInfo<AccessoryEqualizerPosition> GetPhoneEqualizerAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(
                fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>()?.BleAccessories?.PhoneEqualizerAdjustment,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionNotesAdjustmentFavoriteButtonContext), false, UndoTextTypeOption.UseBaseText),
                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.PhoneEqualizer));
        }

        private AdjustmentInfo<AccessoryEqualizerPosition> GetApplePhoneCallStreamingEqualizerAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(
                fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>()?.BleAccessories?.ApplePhoneCallStreamingEqualizerAdjustment,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionNotesAdjustmentFavoriteButtonContext), false, UndoTextTypeOption.UseBaseText),
                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.ApplePhoneCallStreamingEqualizer));
        }

        private AdjustmentInfo<MicrophoneLevel> GetPhoneStreamingHearingAidMicAttenuationAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(
                fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>()?.BleNonPairableAccessories?.AidMicrophoneLevelDuringPhoneStreaming,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionNotesAdjustmentFavoriteButtonContext), false, UndoTextTypeOption.UseBaseText),
                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.AidMicrophoneLevelDuringPhoneStreaming));
        }

        /// <summary>
        /// The microphone-equalizer getters all share one session-note adjustment kind and differ
        /// only in the device label joined in front of the microphone text.
        /// </summary>
        private AdjustmentInfo<AccessoryEqualizerPosition> GetMiniRemoteMicStreamingEqualizerAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(
                fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>()?.BleAccessories?.MiniRemoteMicStreamingEqualizerAdjustment,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionNotesAdjustmentFavoriteButtonContext), false, UndoTextTypeOption.UseBaseText),
                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.MicrophoneEqualizerSetting, CreateAdjustmentString(ProFitStringEnums.ProFitStringKeys.SingleSsCharacter,
                    ProFitStringEnums.ProFitStringKeys.MicText)));
        }

        private AdjustmentInfo<AccessoryEqualizerPosition> GetRemoteMicStreamingEqualizerAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(
                fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>()?.BleAccessories?.RemoteMicStreamingEqualizerAdjustment,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionNotesAdjustmentFavoriteButtonContext), false, UndoTextTypeOption.UseBaseText),
                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.MicrophoneEqualizerSetting, CreateAdjustmentString(ProFitStringEnums.ProFitStringKeys.RemoteControlText,
                    ProFitStringEnums.ProFitStringKeys.MicText)));
        }

        private AdjustmentInfo<AccessoryEqualizerPosition> GetNuanceStreamingEqualizerAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(
                fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>()?.BleAccessories?.NuanceStreamingEqualizerAdjustment,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionNotesAdjustmentFavoriteButtonContext), false, UndoTextTypeOption.UseBaseText),
                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.MicrophoneEqualizerSetting, CreateAdjustmentString(ProFitStringEnums.ProFitStringKeys.NuanceTableMicStreamerDeviceLabelShort,
                    ProFitStringEnums.ProFitStringKeys.MicText)));
        }

        private AdjustmentInfo<AccessoryEqualizerPosition> GetTvStreamingEqualizerAdjustment(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(
                fi.VirtualHearingAid.GetComponent<IAccessoriesFeature>()?.BleAccessories?.TvStreamingEqualizerAdjustment,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SessionNotesAdjustmentFavoriteButtonContext), false, UndoTextTypeOption.UseBaseText),
                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.MicrophoneEqualizerSetting, CreateAdjustmentString(ProFitStringEnums.ProFitStringKeys.TvStreamingMicStreamerDeviceLabelShort,
                    ProFitStringEnums.ProFitStringKeys.MicText)));
        }

        /// <summary>
        /// Creates the collection on first use and afterwards refreshes the existing instances, so
        /// the slot view models keep their identity across refreshes.
        /// </summary>
        private void RefreshAccessorySlots()
        {
            if (AccessorySlots == null)
            {
                AccessorySlots = CreateAccessorySlots();
            }
            else
            {
                RefreshAccessorySlots(AccessorySlots);
            }
        }

        /// <summary>
        /// The slot count is the smallest AccessorySlotCount across the supported aids, so both
        /// sides always have a slot at each index. Example: left 4 and right 3 gives 3 slots; with
        /// no supported aids the count is 0 and the collection is empty.
        /// </summary>
        private ObservableCollection<AccessorySlotViewModel> CreateAccessorySlots()
        {
            var accessorySlotCount = FeatureSupportedInstruments.Any()
                ? FeatureSupportedInstruments.Min(instrument => instrument.VirtualHearingAid.GetComponent<IAccessoriesFeature>().BleAccessories.AccessorySlotCount)
                : 0;

            var accessorySlots = new ObservableCollection<AccessorySlotViewModel>();

            for (int i = 0; i < accessorySlotCount; i++)
            {
                // Every slot gets the same pair and unpair command instances, so one change in
                // CanPerformAccessoryPairingAndUnpairing affects all slots at once.
                accessorySlots.Add(new AccessorySlotViewModel(i, SupportedSide, PairNewAccessoryCommand, UnpairAccessoryCommand));
            }

            // Fills the slots before returning, so the AccessorySlots setter publishes a
            // collection that is already populated.
            RefreshAccessorySlots(accessorySlots);

            return accessorySlots;
        }

        /// <summary>
        /// Switches between device data in live fittings and a fixed accessory list in simulated
        /// fittings.
        /// </summary>
        private void RefreshAccessorySlots(ObservableCollection<AccessorySlotViewModel> accessorySlots)
        {
            if (!IsFittingSimulated)
            {
                RefreshAccessorySlotsLive(accessorySlots);
            }
            else
            {
                RefreshAccessorySlotsSimulated(accessorySlots);
            }
        }

        /// <summary>
        /// Merges both aids' streaming-accessory records by MAC address into left/right pairs,
        /// sorts them, and maps them onto the slots in order. Example: left records [A(mac X),
        /// None, B(mac Y)] and right [B(mac Y)] give X→(A@0, null) and Y→(B@2, B@0). Sorting puts Y
        /// first because it has two sides, then X. On a binaural fitting, X's missing right side
        /// becomes an empty model.
        /// </summary>
        private void RefreshAccessorySlotsLive(ObservableCollection<AccessorySlotViewModel> accessorySlots)
        {
            // Entries for a side without a supported instrument stay null, and the null checks
            // below then skip that side.
            Pair<List<IBluetoothStreamingAccessory>> accessoriesList = new Pair<List<IBluetoothStreamingAccessory>>();

            int index;

            foreach (IFittingInstrument fi in FeatureSupportedInstruments)
            {
                Side side = fi.Side;
                accessoriesList[side] = AccessoriesFeatures[side].BleAccessories.StreamingAccessories.ToList();
            }

            List<Pair<AccessoryPairingModel>> accessoryPairListing = new List<Pair<AccessoryPairingModel>>();
            Dictionary<string, Pair<AccessoryPairingModel>> uniqueAccessories = new Dictionary<string, Pair<AccessoryPairingModel>>();

            if (accessoriesList.Left != null)
            {
                index = 0;
                // The index counts every record position, including None entries, so it matches
                // the device slot number; in the example above B gets slot index 2, not 1.
                foreach (IBluetoothStreamingAccessory leftAccessory in accessoriesList.Left)
                {
                    if (leftAccessory.StreamingAccessory != StreamingAccessory.None)
                    {
                        AddAccessoryToDictionary(index, FittingSide.Left, leftAccessory, GetSlotEqualizerAdjustmentViewModel(leftAccessory.StreamingAccessory), uniqueAccessories, accessoryPairListing);
                    }

                    index++;
                }
            }

            if (accessoriesList.Right != null)
            {
                index = 0;
                foreach (IBluetoothStreamingAccessory rightAccessory in accessoriesList.Right)
                {
                    if (rightAccessory.StreamingAccessory != StreamingAccessory.None)
                    {
                        AddAccessoryToDictionary(index, FittingSide.Right, rightAccessory, GetSlotEqualizerAdjustmentViewModel(rightAccessory.StreamingAccessory), uniqueAccessories, accessoryPairListing);
                    }

                    index++;
                }
            }

            // Entries present on both sides come first (count 2 before 1); ties are broken by the
            // left device slot index, or by the right one when the left side is empty, and 0 is
            // used when both are empty.
            accessoryPairListing = accessoryPairListing
                .OrderByDescending(f => GetPairCount(f))
                .ThenBy(f => f.Left?.DeviceSlotIndex ?? f.Right?.DeviceSlotIndex ?? 0)
                .ToList();

            // Only binaural fittings pad pairs: a one-sided entry gets an empty model on its other
            // side, so both halves of a slot are non-null. Single-sided fittings keep null on the
            // unsupported side.
            if (SupportedSide == FittingSide.Binaural)
            {
                foreach (Pair<AccessoryPairingModel> pair in accessoryPairListing)
                {
                    if (pair.Left == null)
                    {
                        pair.Left = CreateAccessoryPairingEmpty(FittingSide.Left);
                    }

                    if (pair.Right == null)
                    {
                        pair.Right = CreateAccessoryPairingEmpty(FittingSide.Right);
                    }
                }
            }

            // Assign existing accessories to the existing slots, updating vms as necessary
            for (int i = 0; i < Math.Min(accessoryPairListing.Count, accessorySlots.Count); i++)
            {
                // The first min(listing, slots) entries take the slots in sorted order, so an
                // accessory can move to another slot view model when the sort order changes.
                var accessories = accessoryPairListing[i];
                var slot = accessorySlots[i];

                slot.LeftPairedAccessory = accessories.Left;
                slot.RightPairedAccessory = accessories.Right;
            }

            // Fill in any missing slots with empties
            for (int i = accessoryPairListing.Count; i < accessorySlots.Count; i++)
            {
                // Slots with no merged entry get empty models, and CreateAccessoryPairingEmpty
                // returns null on an unsupported side.
                accessorySlots[i].LeftPairedAccessory = CreateAccessoryPairingEmpty(FittingSide.Left);
                accessorySlots[i].RightPairedAccessory = CreateAccessoryPairingEmpty(FittingSide.Right);
            }

            // Unpair any unused accessories
            for (int i = accessorySlots.Count; i < accessoryPairListing.Count; i++)
            {
                // Entries beyond the slot count are removed from the devices by MAC address.
                // Example: 3 slots and 4 merged entries unpair entry 3 on every side where it is
                // present; a null side is ignored by Unpair.
                Unpair(Side.Left, accessoryPairListing[i].Left?.Accessory);
                Unpair(Side.Right, accessoryPairListing[i].Right?.Accessory);
            }

            // Raised so bindings re-read the slot contents, because the collection instance itself
            // is not replaced here.
            OnPropertyChanged("AccessorySlots");
        }

        /// <summary>
        /// Builds the simulated accessory list: four types when the feature is available, minus any
        /// type whose UI configuration feature is off. Each slot then takes the type at its own
        /// index.
        /// </summary>
        private void RefreshAccessorySlotsSimulated(ObservableCollection<AccessorySlotViewModel> accessorySlots)
        {
            List<StreamingAccessory> accessories = new List<StreamingAccessory>();

            if (IsAvailable)
            {
                accessories.Add(StreamingAccessory.MultiFunctionAccessory);
                accessories.Add(StreamingAccessory.TVStreamer);
                accessories.Add(StreamingAccessory.MiniRemoteMic);
                accessories.Add(StreamingAccessory.NuanceTableMic);
            }

            if (!UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.NuanceBodyWornStreamingAccessory))
            {
                accessories.Remove(StreamingAccessory.MiniRemoteMic);
            }

            if (!UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.NuanceBodyWornBodyMicStreamingAccessory))
            {
                accessories.Remove(StreamingAccessory.MultiFunctionAccessory);
            }

            // Assign existing accessories to the existing slots, updating vms as necessary
            for (int index = 0; index < accessorySlots.Count; index++)
            {
                // A slot index past the end of the list gets the enum's default value, so slots
                // beyond the available types still receive a model.
                StreamingAccessory accessory = accessories.ElementAtOrDefault(index);

                // The same model instance is assigned to both sides, so in a binaural simulation
                // the left and right halves of a slot refer to one object.
                AccessoryPairingModel model = new AccessoryPairingModel(index, accessory, GetSlotEqualizerAdjustmentViewModel(accessory));

                if (IsSideSupported(FittingSide.Left))
                {
                    accessorySlots[index].LeftPairedAccessory = model;
                }

                if (IsSideSupported(FittingSide.Right))
                {
                    accessorySlots[index].RightPairedAccessory = model;
                }
            }
        }

        /// <summary>
        /// Gives an all-null pairing model for a supported side and null for an unsupported one;
        /// callers rely on this null to tell the two apart.
        /// </summary>
        private AccessoryPairingModel CreateAccessoryPairingEmpty(FittingSide side)
        {
            return IsSideSupported(side) ? new AccessoryPairingModel(null, null, null) : null;
        }

        /// <summary>
        /// Binaural supports both sides; otherwise only the side equal to SupportedSide is
        /// supported.
        /// </summary>
        private bool IsSideSupported(FittingSide side)
        {
            return SupportedSide == FittingSide.Binaural || side == SupportedSide;
        }

        /// <summary>
        /// A null accessory, meaning an empty half of a merged pair, is skipped; otherwise the
        /// instrument for that side is unpaired by MAC address.
        /// </summary>
        private void Unpair(Side side, IBluetoothStreamingAccessory accessory)
        {
            if (accessory != null)
            {
                UnpairAccessoryByMacAddressForInstrument(FeatureSupportedInstruments[side], accessory.MacAddress);
            }
        }

        /// <summary>
        /// Counts the non-null sides, from 0 to 2; the sorts use it to put entries that are shared
        /// by both sides first.
        /// </summary>
        private int GetPairCount(Pair<AccessoryPairingModel> pair)
        {
            return (pair.Left == null ? 0 : 1) + (pair.Right == null ? 0 : 1);
        }

        private int GetPairCount(Pair<RemotePairingModel> pair)
        {
            return (pair.Left == null ? 0 : 1) + (pair.Right == null ? 0 : 1);
        }

        /// <summary>
        /// Keys on the MAC address string, so the same accessory seen on both aids merges into one
        /// pair. The list records the order in which accessories were first seen, and that order is
        /// what the later sort breaks ties against. If one side lists the same MAC twice, the later
        /// record overwrites the earlier one on that side.
        /// </summary>
        private static void AddAccessoryToDictionary(int index, FittingSide side, IBluetoothStreamingAccessory accessory, BinauralOptionAdjustmentCompositeViewModel equalizerAdjustment, Dictionary<string, Pair<AccessoryPairingModel>> dictionary, List<Pair<AccessoryPairingModel>> list)
        {
            string accessoryId = accessory.MacAddress.ToString();

            if (!dictionary.TryGetValue(accessoryId, out Pair<AccessoryPairingModel> existingAccessory))
            {
                existingAccessory = new Pair<AccessoryPairingModel>();
                list.Add(existingAccessory);
                dictionary.Add(accessoryId, existingAccessory);
            }

            existingAccessory[side] = new AccessoryPairingModel(index, accessory, equalizerAdjustment);
        }

        /// <summary>
        /// Same create-or-refresh pattern as RefreshAccessorySlots, applied to remote slots.
        /// </summary>
        private void RefreshRemoteSlots()
        {
            if (RemoteSlots == null)
            {
                RemoteSlots = CreateRemoteSlots();
            }
            else
            {
                RefreshRemoteSlots(RemoteSlots);
            }
        }

        /// <summary>
        /// The count is the smallest RemoteSlotCount across the aids, capped at 1 by Math.Min.
        /// Example: counts 2 and 3 give one slot; a count of 0 on either side gives none.
        /// </summary>
        private ObservableCollection<RemoteSlotViewModel> CreateRemoteSlots()
        {
            var remotesSlotCount = FeatureSupportedInstruments.Any()
                ? Math.Min(1, FeatureSupportedInstruments.Min(instrument =>
                    instrument.VirtualHearingAid.GetComponent<IAccessoriesFeature>().BleAccessories.RemoteSlotCount))
                : 0;

            // All() over an empty instrument set returns true, so with no supported aids this flag
            // is true.
            var canDistinguishRemotes = FeatureSupportedInstruments.All(si =>
                si.VirtualHearingAid.GetComponent<IAccessoriesFeature>().BleAccessories?.SupportsDistinguishingRemoteControlTypes ?? false);

            ObservableCollection<RemoteSlotViewModel> remoteSlots = new ObservableCollection<RemoteSlotViewModel>();

            for (int i = 0; i < remotesSlotCount; i++)
            {
                var vm = new RemoteSlotViewModel(i, SupportedSide, PairNewRemoteCommand);
                // The image is set before the slot is filled. In simulated fittings this stays the
                // only image assignment, and it depends only on canDistinguishRemotes.
                vm.RemoteControlImageSource = GetRemoteControlImageSource(vm.PairedRemote, canDistinguishRemotes);
                remoteSlots.Add(vm);
            }

            RefreshRemoteSlots(remoteSlots);

            return remoteSlots;
        }

        /// <summary>
        /// In simulated fittings, slot 0 shows a remote control on each supported side while the
        /// feature is available; otherwise the supported sides get empty models.
        /// </summary>
        private void RefreshRemoteSlots(ObservableCollection<RemoteSlotViewModel> remoteSlots)
        {
            if (!IsFittingSimulated)
            {
                RefreshRemoteSlotsLive(remoteSlots);
            }
            else
            {
                for (int index = 0; index < remoteSlots.Count; index++)
                {
                    BluetoothRemoteAccessory accessory = GetSimulatedRemoteAccessories(index);

                    if (IsSideSupported(FittingSide.Left))
                    {
                        remoteSlots[index].LeftPairedRemote = IsAvailable
                            ? new RemotePairingModel(index, accessory)
                            : CreateRemotePairingEmpty(FittingSide.Left);
                    }

                    if (IsSideSupported(FittingSide.Right))
                    {
                        remoteSlots[index].RightPairedRemote = IsAvailable
                            ? new RemotePairingModel(index, accessory)
                            : CreateRemotePairingEmpty(FittingSide.Right);
                    }
                }
            }
        }

        /// <summary>
        /// Only the two remote-control types count as remote controls; every other value, including
        /// unlisted ones, returns false.
        /// </summary>
        private bool IsRemoteControlType(BluetoothRemoteAccessory remoteAccessory)
        {
            switch (remoteAccessory)
            {
                case BluetoothRemoteAccessory.RemoteControl:
                case BluetoothRemoteAccessory.GalaxyRemoteControl:
                    return true;

                case BluetoothRemoteAccessory.None:
                case BluetoothRemoteAccessory.NuanceMini:
                case BluetoothRemoteAccessory.NuanceBody:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Simulated fittings ignore the model and pick the type from canDistinguishRemotes; live
        /// fittings use the model's type, or None when the model is null. Both remote-control types
        /// map to the same image, and every other type yields null, meaning no image.
        /// </summary>
        private string GetRemoteControlImageSource(RemotePairingModel remotePairingModel, bool canDistinguishRemotes)
        {
            BluetoothRemoteAccessory remote = IsFittingSimulated
                ? canDistinguishRemotes ? BluetoothRemoteAccessory.GalaxyRemoteControl : BluetoothRemoteAccessory.RemoteControl
                : remotePairingModel?.RemoteAccessory ?? BluetoothRemoteAccessory.None;

            const string resourcePrefix = "../../Images/";
            switch (remote)
            {
                case BluetoothRemoteAccessory.RemoteControl:
                    return resourcePrefix + "Starlink2.0Remote.png";
                case BluetoothRemoteAccessory.GalaxyRemoteControl:
                    return resourcePrefix + "Starlink2.0Remote.png";
                case BluetoothRemoteAccessory.None:
                case BluetoothRemoteAccessory.NuanceMini:
                case BluetoothRemoteAccessory.NuanceBody:
                default:
                    return null;
            }
        }
        /// <summary>
        /// Works like RefreshAccessorySlotsLive but for remotes: only remote-control types are
        /// kept, entries are merged by remote type, sorted with two-sided entries first, and mapped
        /// onto the slots. Each filled slot also refreshes its image.
        /// </summary>
        private void RefreshRemoteSlotsLive(ObservableCollection<RemoteSlotViewModel> remoteSlots)
        {
            Pair<List<IBluetoothRemoteAccessory>> accessoriesList = new Pair<List<IBluetoothRemoteAccessory>>();


            foreach (IFittingInstrument fi in FeatureSupportedInstruments)
            {
                Side side = fi.Side;
                // The filter drops other remote kinds before merging, so they never reach a slot.
                accessoriesList[side] = AccessoriesFeatures[side].BleAccessories.RemoteAccessories
                    .Where(acc => IsRemoteControlType(acc.BluetoothRemoteAccessory)).ToList();
            }

            // Image selection can tell remote types apart only if every supported aid reports that
            // it can.
            bool canDistinguishRemotes = FeatureSupportedInstruments.All(si =>
                si.VirtualHearingAid.GetComponent<IAccessoriesFeature>()?.BleAccessories?.SupportsDistinguishingRemoteControlTypes ?? false);


            List<Pair<RemotePairingModel>> remotePairingListing = new List<Pair<RemotePairingModel>>();
            // Keyed by remote type rather than by address, so a remote of the same type on both
            // sides becomes one pair.
            Dictionary<BluetoothRemoteAccessory, Pair<RemotePairingModel>> uniqueRemotes = new Dictionary<BluetoothRemoteAccessory, Pair<RemotePairingModel>>();
            int index;

            if (accessoriesList.Left != null)
            {
                index = 0;
                foreach (IBluetoothRemoteAccessory leftRemote in accessoriesList.Left)
                {
                    AddRemoteToDictionary(index, FittingSide.Left, leftRemote, uniqueRemotes, remotePairingListing);
                }
            }

            if (accessoriesList.Right != null)
            {
                index = 0;
                foreach (IBluetoothRemoteAccessory rightRemote in accessoriesList.Right)
                {
                    AddRemoteToDictionary(index, FittingSide.Right, rightRemote, uniqueRemotes, remotePairingListing);
                }
            }

            // Same ordering rule as for streaming accessories: two-sided entries first, then by
            // device slot index.
            remotePairingListing = remotePairingListing
                .OrderByDescending(f => GetPairCount(f))
                .ThenBy(f => f.Left?.DeviceSlotIndex ?? f.Right?.DeviceSlotIndex ?? 0)
                .ToList();

            // As for streaming slots, only binaural fittings pad the missing side of a one-sided
            // pair with an empty model.
            if (SupportedSide == FittingSide.Binaural)
            {
                foreach (Pair<RemotePairingModel> pair in remotePairingListing)
                {
                    if (pair.Left == null)
                    {
                        pair.Left = CreateRemotePairingEmpty(FittingSide.Left);
                    }

                    if (pair.Right == null)
                    {
                        pair.Right = CreateRemotePairingEmpty(FittingSide.Right);
                    }
                }
            }

            // Assign existing remotes to the existing slots, updating vms as necessary
            for (int i = 0; i < Math.Min(remotePairingListing.Count, remoteSlots.Count); i++)
            {
                Pair<RemotePairingModel> remotes = remotePairingListing[i];
                RemoteSlotViewModel slot = remoteSlots[i];

                slot.LeftPairedRemote = remotes.Left;
                slot.RightPairedRemote = remotes.Right;
                // The image is recomputed for each filled slot, using the slot's own PairedRemote.
                slot.RemoteControlImageSource = GetRemoteControlImageSource(slot.PairedRemote, canDistinguishRemotes);
            }

            // Fill in any missing slots with empties
            for (int i = remotePairingListing.Count; i < remoteSlots.Count; i++)
            {
                // Slots with no merged remote get empty models, or null on an unsupported side.
                remoteSlots[i].LeftPairedRemote = CreateRemotePairingEmpty(FittingSide.Left);
                remoteSlots[i].RightPairedRemote = CreateRemotePairingEmpty(FittingSide.Right);
            }

            //Unpair any unused remotes
            for (int i = remoteSlots.Count; i < remotePairingListing.Count; i++)
            {
                Unpair(FittingSide.Left, remotePairingListing[i].Left);
                Unpair(FittingSide.Right, remotePairingListing[i].Right);
            }

            OnPropertyChanged("AccessorySlots");
        }
        /// <summary>
        /// Merges remotes by type into left/right pairs. A new pair is added to the list the first
        /// time its type is seen, and a later remote of the same type on the same side overwrites
        /// the earlier one.
        /// </summary>
        private void AddRemoteToDictionary(int index, FittingSide side, IBluetoothRemoteAccessory remote, Dictionary<BluetoothRemoteAccessory, Pair<RemotePairingModel>> dictionary, List<Pair<RemotePairingModel>> list)
        {
            var remoteId = remote.BluetoothRemoteAccessory;

            if (!dictionary.TryGetValue(remoteId, out Pair<RemotePairingModel> existingAccessory))
            {
                existingAccessory = new Pair<RemotePairingModel>();
                list.Add(existingAccessory);
                dictionary.Add(remoteId, existingAccessory);
            }

            existingAccessory[side] = new RemotePairingModel(index, remote.BluetoothRemoteAccessory);
        }

        public void Unpair(FittingSide side, RemotePairingModel pairing)
        {
            if (pairing != null)
            {
                var remote = pairing.RemoteAccessory;
            }
        }

        /// <summary>
        /// Empty remote model for a supported side: a null slot index and type None; an unsupported
        /// side gets null.
        /// </summary>
        private RemotePairingModel CreateRemotePairingEmpty(FittingSide side)
        {
            return IsSideSupported(side) ? new RemotePairingModel(null, BluetoothRemoteAccessory.None) : null;
        }

        /// <summary>
        /// Maps an accessory type to the equalizer view model its slot shows. Phone and None get no
        /// equalizer, and any unlisted type throws, so a new StreamingAccessory value needs a case
        /// here before it can appear in a slot.
        /// </summary>
        private BinauralOptionAdjustmentCompositeViewModel GetSlotEqualizerAdjustmentViewModel(StreamingAccessory accessory)
        {
            switch (accessory)
            {
                case StreamingAccessory.MiniRemoteMic:
                    return MiniRemoteMicEqualizerViewModel;

                case StreamingAccessory.MultiFunctionAccessory:
                    return RemoteMicEqualizerViewModel;

                case StreamingAccessory.None:
                    return null;

                case StreamingAccessory.NuanceTableMic:
                    return NuanceStreamingEqualizerAdjustment;

                case StreamingAccessory.TVStreamer:
                    return TvStreamingEqualizerAdjustment;

                case StreamingAccessory.Phone:
                    return null;

                default:
                    throw new NotImplementedException($"The streaming accessory {accessory} was not understood");
            }
        }

        /// <summary>
        /// The simulation offers a remote control only in slot 0, and None in every other slot.
        /// </summary>
        private BluetoothRemoteAccessory GetSimulatedRemoteAccessories(int slotIndex)
        {
            return slotIndex == 0 ? BluetoothRemoteAccessory.RemoteControl : BluetoothRemoteAccessory.None;
        }

        /// <summary>
        /// Sets the scatternet state on each supported aid one after another, awaiting each task
        /// before starting the next. Aids whose device model is not wireless are skipped.
        /// </summary>
        private async Task SetScatternetOrPairingModeForAllInstrumentsAsync(bool makeDiscoverableForAccessories)
        {
            foreach (IFittingInstrument fittingInstrument in FeatureSupportedInstruments)
            {
                Side side = fittingInstrument.Side;
                IDeviceModel deviceModel = fittingInstrument.CommServices.CommunicationsManager.GetDeviceModel(side);

                if (deviceModel is IWirelessDeviceModel wirelessDeviceModel)
                {
                    ProFit.Framework.Communications.TasksAndTaskRunner.Tasks.TaskSetScatternetState taskSetScatternetState =
                        new ProFit.Framework.Communications.TasksAndTaskRunner.Tasks.TaskSetScatternetState(deviceModel.Side,
                            makeDiscoverableForAccessories, null);

                    await wirelessDeviceModel.CommunicationsManager.TaskRunner.ExecuteTaskAsync(taskSetScatternetState);
                }
            }
        }

        /// <summary>
        /// The accessory type is not used; entering pairing mode turns the scatternet state on for
        /// all supported aids.
        /// </summary>
        protected override async Task EnterPairingModeAsync(string accessoryType)
        {
            await SetScatternetOrPairingModeForAllInstrumentsAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Turns the scatternet state back off for all supported aids. ConfigureAwait(false) means
        /// the caller may resume off the UI thread.
        /// </summary>
        protected override async Task ExitPairingModeAsync(string accessoryType)
        {
            await SetScatternetOrPairingModeForAllInstrumentsAsync(false).ConfigureAwait(false);
        }

        /// <summary>
        /// Waits until PostPairingDelayInSeconds have passed since the last successful pairing.
        /// Example: a pairing 8 s ago gives a 12 s delay, while one 25 s ago gives a negative span
        /// and no wait. A null timestamp also returns at once. Cancelling the token ends the delay
        /// early.
        /// </summary>
        protected override Task DoPostPairingModeDelayAsync(DateTimeOffset? lastPairedAccessoryTimestamp, CancellationToken cancellationToken)
        {
            if (lastPairedAccessoryTimestamp != null)
            {
                TimeSpan durationSinceLastAidPaired = DateTimeOffset.UtcNow - lastPairedAccessoryTimestamp.Value;

                TimeSpan delay = TimeSpan.FromSeconds(PostPairingDelayInSeconds) - durationSinceLastAidPaired;

                if (delay > TimeSpan.Zero)
                {
                    return Task.Delay(delay, cancellationToken);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// ToArray starts one pairing attempt per supported aid straight away, so the sides run
        /// concurrently and all share linkedTokenSource, through which one side can cancel the
        /// others.
        /// </summary>
        protected override async Task<DateTimeOffset?> CheckForPairingResultsAsync(string accessoryTypeString, CancellationTokenSource linkedTokenSource)
        {
            Task<PollAccessoryPairingManagerResult>[] pollingTasks = FeatureSupportedInstruments
                    .Select(i => TryGetPairingResultAsync(i, accessoryTypeString, linkedTokenSource)).ToArray();

            return await PollForAccessoriesAndReturnMostRecentPairingTimeStampAsync(pollingTasks, accessoryTypeString).ConfigureAwait(false);
        }

        /// <summary>
        /// Snapshots the aid's known accessories, tries to pair, and compares the lists afterwards
        /// to find what was added. In a binaural fitting, if the other aid already lists the new
        /// accessory, the shared token is cancelled to stop the other side's attempt.
        /// </summary>
        private async Task<PollAccessoryPairingManagerResult> TryGetPairingResultAsync(IFittingInstrument fittingInstrument, string accessoryTypeString, CancellationTokenSource linkedTokenSource)
        {
            Log.Info(string.Format(CultureInfo.InvariantCulture, "ACCESSORY PAIRING - Putting {0} side into pairing mode.", fittingInstrument.Side), null);
            IAccessoryPairingService accessoryPairingService = fittingInstrument.MarketedHearingAidController.HearingAidController.GetComponent<IAccessoryPairingService>();
            bool success = false;
            // The snapshots are taken before pairing starts, so anything not in them afterwards
            // counts as new; streaming entries with no MAC address or type None are left out.
            var orginalStreaming = fittingInstrument.VirtualHearingAid.GetComponent<IAccessoriesFeature>().BleAccessories.StreamingAccessories
                .Where(acc => acc.MacAddress != null && acc.StreamingAccessory != StreamingAccessory.None).ToArray();
            var orginalRemotes = fittingInstrument.VirtualHearingAid.GetComponent<IAccessoriesFeature>().BleAccessories.RemoteAccessories
                .Where(acc => acc.BluetoothRemoteAccessory != BluetoothRemoteAccessory.None).ToArray();
            IBluetoothRemoteAccessory newRemote = null;
            IBluetoothStreamingAccessory newStreaming = null;
            // Without firmware control, no pairing is attempted and the result reports failure for
            // this side.
            if (fittingInstrument.MarketedHearingAidController.HearingAidController.FirmwareControl != null)
            {
                // Passes a 60000 ms and a 5000 ms span together with the shared token, so
                // cancellation from the other side ends this attempt as well.
                success = await accessoryPairingService.TryPairAccessoryAsync(TimeSpan.FromMilliseconds(60000), TimeSpan.FromMilliseconds(5000), linkedTokenSource.Token).ConfigureAwait(false);
                if (success)
                {
                    // Streaming accessories are matched by MAC address and remotes by type;
                    // FirstOrDefault returns null when nothing new appeared.
                    newStreaming = AccessoriesFeatures[fittingInstrument.Side].BleAccessories.StreamingAccessories.FirstOrDefault(acc =>
                        !orginalStreaming.Any(knownAcc => knownAcc.MacAddress.Equals(acc.MacAddress)));
                    newRemote = AccessoriesFeatures[fittingInstrument.Side].BleAccessories.RemoteAccessories.FirstOrDefault(acc =>
                        !orginalRemotes.Any(knownAcc => knownAcc.BluetoothRemoteAccessory == acc.BluetoothRemoteAccessory));

                    IFittingInstrument otherSideInstrument = fittingInstrument.GetOtherSideInstrument();
                    if (SupportedSide == FittingSide.Binaural && (!newStreaming.IsNullOrNone() || !newRemote.IsNullOrNone()))
                    {
                        IAccessoriesFeature otherSideAccessoriesFeature = AccessoriesFeatures[otherSideInstrument.Side];
                        bool shouldStopScan = false;
                        // A new streaming accessory takes precedence; the remote check runs only
                        // when no new streaming accessory was found.
                        if (!newStreaming.IsNullOrNone())
                        {
                            shouldStopScan = otherSideAccessoriesFeature.BleAccessories.StreamingAccessories.Any(acc =>
                                acc.MacAddress.Equals(newStreaming.MacAddress));
                        }
                        else
                        {
                            shouldStopScan = otherSideAccessoriesFeature.BleAccessories.RemoteAccessories.Any(acc =>
                                acc.BluetoothRemoteAccessory == newRemote.BluetoothRemoteAccessory);
                        }


                        if (shouldStopScan)
                        {
                            // Cancels the linked source that both sides share, which stops the
                            // other side's pending pairing attempt.
                            linkedTokenSource.Cancel();
                        }
                    }
                }
                Log.Info(string.Format(CultureInfo.InvariantCulture, "{0} device PairingStatusChanged: {1}", fittingInstrument.Side, success), null);
            }
            // The result only carries side, success and accessory type; failure handling uses it
            // afterwards to decide which sides to report.
            return new PollAccessoryPairingManagerResult(fittingInstrument.Side, success, accessoryTypeString);
        }

        // Returns the time of the most recent successful pairing, or null if none succeeded
        private async Task<DateTimeOffset?> PollForAccessoriesAndReturnMostRecentPairingTimeStampAsync(IReadOnlyCollection<Task<PollAccessoryPairingManagerResult>> pollingTasks, string accessoryTypeString)
        {
            // Waits for the attempts in completion order, records a timestamp for each success,
            // and then works out which sides to report as failed.
            var pollResults = new List<PollAccessoryPairingManagerResult>(pollingTasks.Count);
            FittingSide failedPairingSide = FittingSide.None;
            HashSet<Task<PollAccessoryPairingManagerResult>> pollingTaskSet = new HashSet<Task<PollAccessoryPairingManagerResult>>(pollingTasks);
            // Holds the time of the last successful result, not a duration.
            DateTimeOffset? durationSinceLastAidPaired = null;
            bool caughtUnhandledException = false;

            // Each finished task is removed before it is awaited, so the loop ends even when
            // awaiting a task throws.
            while (pollingTaskSet.Count > 0)
            {
                try
                {
                    var completedTask = await Task.WhenAny(pollingTaskSet);
                    pollingTaskSet.Remove(completedTask);
                    // Awaiting a finished task rethrows its exception here; a cancelled side
                    // raises OperationCanceledException, which the catch ignores so the remaining
                    // tasks are still awaited.
                    var result = await completedTask;

                    if (result.Success)
                    {
                        durationSinceLastAidPaired = DateTimeOffset.UtcNow;
                    }

                    pollResults.Add(result);
                }
                catch (OperationCanceledException)
                {
                    // Even if the task is cancelled, we still need to check to see if we've connected to any devices yet
                }
                catch (Exception ex)
                {
                    Log.Warn(string.Format(CultureInfo.InvariantCulture, "ACCESSORY PAIRING - Error attempting to pair accessory: {0} - {1}", ex.GetType().Name, ex.Message), ex);
                    // Any exception other than cancellation sets this flag, and then a single
                    // failure message is shown for the whole supported side.
                    caughtUnhandledException = true;
                }
            }

            // After an unexpected exception, the per-side analysis below is skipped, but a
            // timestamp from a side that did succeed is still returned.
            if (caughtUnhandledException)
            {
                DisplayMessageOnPairingFailure(SupportedSide, accessoryTypeString);

                return durationSinceLastAidPaired;
            }

            // Failures are compared against the first success only. Example: left pairs accessory
            // X and right fails, but right's list already holds X; the right side is then not
            // reported as failed.
            var firstSuccess = pollResults.FirstOrDefault(rs => rs.Success);
            foreach (var result in pollResults)
            {
                if (!result.Success && (firstSuccess == null || ShouldAddFailedPairingToSide(firstSuccess, result)))
                {
                    failedPairingSide = failedPairingSide.AddSide(result.SideThatWasChecked);
                    // May take the side back out again when the device reports that the accessory
                    // was replaced.
                    HandleSpecialFailureCases(ref failedPairingSide, result);
                }
            }

            // One message covers every side that is still marked failed; if no side remains,
            // nothing is shown.
            if (failedPairingSide != FittingSide.None)
            {
                DisplayMessageOnPairingFailure(failedPairingSide, accessoryTypeString);
            }

            return durationSinceLastAidPaired;
        }

        /// <summary>
        /// Returns false when the failing side already lists the accessory the successful side
        /// added, matching streaming accessories by MAC and remotes by type, so that side is not
        /// reported.
        /// </summary>
        private bool ShouldAddFailedPairingToSide(PollAccessoryPairingManagerResult firstSuccess, PollAccessoryPairingManagerResult result)
        {
            var accessoryFeature = AccessoriesFeatures[result.SideThatWasChecked];
            if (!firstSuccess.NewStreamingAccessory.IsNullOrNone() && accessoryFeature.BleAccessories.StreamingAccessories.Any(acc =>
                acc.MacAddress.Equals(firstSuccess.NewStreamingAccessory.MacAddress)))
            {
                return false;
            }
            if (!firstSuccess.NewRemoteAccessory.IsNullOrNone() && accessoryFeature.BleAccessories.RemoteAccessories.Any(acc =>
                acc.BluetoothRemoteAccessory == firstSuccess.NewRemoteAccessory.BluetoothRemoteAccessory))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes the side from the failure set when the device reports a replacement that matches
        /// the attempted type. Example: a remote-control attempt fails on the right, but the right
        /// aid reports that its remote control was replaced, so Right is removed and no message is
        /// shown for it.
        /// </summary>
        private void HandleSpecialFailureCases(ref FittingSide failedPairingSide, PollAccessoryPairingManagerResult result)
        {
            bool replacedRemoteControl = FeatureSupportedInstruments[result.SideThatWasChecked]?.VirtualHearingAid.GetComponent<IAccessoriesFeature>().BleAccessories.CheckIfRemoteControlWasReplaced() ?? false;
            bool replacedStreamingAccessory = FeatureSupportedInstruments[result.SideThatWasChecked]?.VirtualHearingAid.GetComponent<IAccessoriesFeature>().BleAccessories.CheckIfStreamingAccessoryWasReplaced() ?? false;

            // If the accessory type is a remote and the remote was replaced, do nothing
            // Otherwise if its any other accessory type and the accessory was replaced, do nothing
            bool isRemoteControl = result.AccessoryType == RemoteControlIdentifier;
            bool otherAccessory = !isRemoteControl;

            if ((isRemoteControl && replacedRemoteControl) || (otherAccessory && replacedStreamingAccessory))
            {
                failedPairingSide = failedPairingSide.RemoveSide(result.SideThatWasChecked);
            }
        }

        /// <summary>
        /// Deletes an accessory by MAC address on one aid: the device slot is deleted first and the
        /// local record after that. Exceptions are logged and not passed on.
        /// </summary>
        private void UnpairAccessoryByMacAddressForInstrument(IFittingInstrument instrument, PhysicalAddress macAddress)
        {
            IAccessoriesFeature accessoriesFeature = instrument.VirtualHearingAid.GetComponent<IAccessoriesFeature>();
            ICommunicationsTaskRunner taskRunner = instrument.CommServices.CommunicationsManager.TaskRunner;

            try
            {
                int[] streamingIndex = accessoriesFeature.BleAccessories.StreamingAccessories
                    .IndexesWhere(accessory => accessory.MacAddress.Equals(macAddress)).ToArray();

                // Acts only when exactly one slot matches the address; no match or several matches
                // leave both device and record as they are.
                if (streamingIndex.Length == 1 && streamingIndex[0] != -1)
                {
                    taskRunner.ExecuteTask(new TaskDeleteSlotBasedAccessoryPairing(instrument.Side, (byte)streamingIndex[0]));

                    accessoriesFeature.BleAccessories.UnpairStreamingAccessorySlot(streamingIndex[0]);
                }
            }
            catch (Exception ex)
            {
                _log.Warn(string.Format(CultureInfo.InvariantCulture, "ACCESSORY UNPAIRING - Error attempting to unpair accessory: {0} - {1}", ex.GetType().Name, ex.Message), ex);
            }
        }

        /// <summary>
        /// Runs under the shared accessory lock. After confirmation it deletes the slot's accessory
        /// on every aid in two passes: first on the devices, then in the local records. A device
        /// failure stops before any record is changed, so the local records stay as they were.
        /// </summary>
        private async Task AttemptToUnpairAccessory(object parameter)
        {
            using (await AccessoryLock.EnterAsync())
            {
                if (PairingAttemptInProgress)
                {
                    await AccessoryLock.WaitAsync();
                }
                if (SettingInactive)
                {
                    return;
                }

                ApplicationCursorManager.SetCursor(CursorType.WaitCursor);
                try
                {
                    // The command parameter must be a boxed int slot index; any other type makes
                    // the cast throw.
                    int slotIndex = (int)parameter;
                    AccessorySlotViewModel targetAccessory = AccessorySlots[slotIndex];

                    // Nothing is changed unless the user confirms with OK.
                    if (SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RemoveAccessoryConfirmation_Title), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RemoveAccessoryConfirmation),
                        MessageBoxButtons.OKCancel, CustomMessageBoxIcon.Exclamation).Equals(CustomMessageBoxResult.OK))
                    {
                        foreach (IFittingInstrument fittingInstrument in FeatureSupportedInstruments)
                        {
                            AccessoryPairingModel accessory = fittingInstrument.Side == Side.Left ? targetAccessory.LeftPairedAccessory : targetAccessory.RightPairedAccessory;

                            // A null device slot index means this side of the slot is empty, so
                            // there is nothing to delete on that aid.
                            if (accessory.DeviceSlotIndex != null)
                            {
                                // Recorded before the delete, while the slot still reports which
                                // accessory it holds.
                                DataTrackAccessoryToBeUnpaired(fittingInstrument.Side, accessory.DeviceSlotIndex.Value);

                                ICommunicationsTaskRunner taskRunner = fittingInstrument.CommServices.CommunicationsManager.TaskRunner;

                                try
                                {
                                    await taskRunner.ExecuteTaskAsync(new TaskDeleteSlotBasedAccessoryPairing(fittingInstrument.Side,
                                        (byte)accessory.DeviceSlotIndex.Value));
                                }
                                catch (Exception ex)
                                {
                                    _log.Warn(string.Format(CultureInfo.InvariantCulture, "ACCESSORY UNPAIRING - Error attempting to unpair accessory: {0} - {1}", ex.GetType().Name, ex.Message), ex);
                                    SimpleCustomWpfMessageBox.ShowWithCustomButtons(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TransferFailed), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RemoveAccessoryConfirmation), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CancelButtonTextIntervention), true, CustomMessageBoxIcon.Exclamation);
                                    // Returns after showing the transfer-failed message; the
                                    // cursor is restored by the finally block below.
                                    return;
                                }
                            }
                        }

                        // Reached only after every device delete has succeeded.
                        foreach (IFittingInstrument fittingInstrument in FeatureSupportedInstruments)
                        {
                            AccessoryPairingModel accessory = fittingInstrument.Side == Side.Left ? targetAccessory.LeftPairedAccessory : targetAccessory.RightPairedAccessory;

                            if (accessory.DeviceSlotIndex != null)
                            {
                                IBleAccessoriesSubFeature pairingManager = AccessoriesFeatures[fittingInstrument.Side].BleAccessories;

                                // The handler is detached while the record changes, so this
                                // unpairing does not trigger the event-driven refresh, undo-stack
                                // clearing and pairing data tracking; the finally block reattaches
                                // it even if the unpair throws.
                                pairingManager.StreamingAccessoryPairingStatusChanged -= AccessoryPairingManager_PairingStatusChanged;
                                try
                                {
                                    pairingManager.UnpairStreamingAccessorySlot(accessory.DeviceSlotIndex.Value);
                                }
                                finally
                                {
                                    pairingManager.StreamingAccessoryPairingStatusChanged += AccessoryPairingManager_PairingStatusChanged;
                                }
                            }
                        }
                        // A single refresh takes the place of the event-driven refresh that was
                        // suppressed above.
                        RefreshAccessorySlots();
                    }
                }
                finally
                {
                    // Restored in finally, so the wait cursor is cleared on cancel, on a failure
                    // return and on an exception.
                    ApplicationCursorManager.RestoreFromCursor(CursorType.WaitCursor);
                }
            }
        }

        /// <summary>
        /// Reads the remote now in the slot and records it for data tracking; a None slot records
        /// nothing.
        /// </summary>
        private void DataTrackRemotePaired(Side singleSide, int slotIndex)
        {
            BluetoothRemoteAccessory remote =
                FeatureSupportedInstruments[singleSide].VirtualHearingAid.GetComponent<IAccessoriesFeature>().BleAccessories.GetPairedRemoteForSlot(slotIndex);

            if (remote != BluetoothRemoteAccessory.None)
            {
                ProFit.DataTracking.TrackData.TrackAccessoryPaired(singleSide.ToString(), remote.ToString());
            }
        }

        /// <summary>
        /// Same as DataTrackRemotePaired but for streaming accessories; it is called after the slot
        /// refresh, so the new accessory is what gets read.
        /// </summary>
        private void DataTrackAccessoryPaired(Side singleSide, int slotIndex)
        {
            StreamingAccessory accessory =
                FeatureSupportedInstruments[singleSide].VirtualHearingAid.GetComponent<IAccessoriesFeature>().BleAccessories.GetPairedAccessoryForSlot(slotIndex);

            if (accessory != StreamingAccessory.None)
            {
                ProFit.DataTracking.TrackData.TrackAccessoryPaired(singleSide.ToString(), accessory.ToString());
            }
        }

        /// <summary>
        /// Reads the accessory before it is removed and records its deletion; an empty slot records
        /// nothing.
        /// </summary>
        private void DataTrackAccessoryToBeUnpaired(Side singleSide, int slotIndex)
        {
            StreamingAccessory accessory =
                FeatureSupportedInstruments[singleSide].VirtualHearingAid.GetComponent<IAccessoriesFeature>().BleAccessories.GetPairedAccessoryForSlot(slotIndex);

            if (accessory != StreamingAccessory.None)
            {
                ProFit.DataTracking.TrackData.TrackAccessoryDeleted(singleSide.ToString(), accessory.ToString());
            }
        }
        /// <summary>
        /// Joins the translated and the normalized texts of the keys with single spaces. Example:
        /// keys [A, B] give ("textA textB", "normA normB").
        /// </summary>
        private (string DefaultAdjustmentString, string NormalizedAdjustmentString) CreateAdjustmentString(params ProFitStringEnums.ProFitStringKeys[] stringKeys)
        {
            var defaultStrings = stringKeys.Select((key) => UITranslator.GetString(key));
            var normalizedStrings = stringKeys.Select((key) => UITranslator.GetNormalizedString(key));
            return (string.Join(" ", defaultStrings), string.Join(" ", normalizedStrings));
        }
    }

}
