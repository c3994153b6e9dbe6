/*
 * Presents one hearing-aid memory slot in the fitting UI, covering its environment choice, phone
 * offsets, receive-stream and telecoil microphone attenuation, linking state, memory-change
 * indicator text, and a command that makes the memory current. SetActive attaches handlers to each
 * supported ear's environment, indicator and linking adjustments, and records per-ear product
 * preset indexes in PresetIndexes. Those handlers call RefreshItemsViewModel, which rebuilds four
 * composite view models from factories and per-instrument AdjustmentInfo callbacks, and they raise
 * change notifications for derived properties. SetInactive removes the same handlers and disposes
 * the per-ear current-position-only wrappers cached in the three Pair fields. Before the factories
 * apply an environment change, they call ShouldCancelEnvironmentPositionChange, which rejects
 * disallowed changes and shows the reason through the display services.
 */
using Nito.AsyncEx;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using PRINOZO.App.HearingAid;
using PRINOZO.App.HearingAid.Services;
using PRINOZO.App.Resources.Main;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Binaural.HearingAid;
using PRINOZO.Fitting.Services;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Memories
{
    //NOTE: Any features in the module needed by this class should be considered optional.
    //This class should not be referencing any module properties or methods as those may throw exceptions
    //depending on the hearing aid and framework implementation. The instance of this class should check to
    //see if a feature exists before using it.
    public class MemoryEnvironmentViewModel : AdjustmentBinding.AdjustmentFittingViewModel
    {
        /// <summary>
        /// Used only by DisplayPresetErrorMsg, to show why ShouldCancelEnvironmentPositionChange
        /// rejected an environment change.
        /// </summary>
        private IDisplayServices _displayServices;

        /// <summary>
        /// Gives the memory index that is currently active. It is compared with PresetIndex to set
        /// the selected flag and is called to switch memories; the constructor throws if it is
        /// null.
        /// </summary>
        private readonly ICurrentMemoryIndexProvider _currentMemoryIndexProvider;

        /// <summary>
        /// Backing field written through SetProperty, so bindings are told when the adaptive-tuning
        /// flag changes.
        /// </summary>
        private bool _isAlwaysOnAdaptiveTuningProgram;
        /// <summary>
        /// When true, GetEnvironmentAdjustment returns per-ear current-position-only wrappers
        /// instead of the raw proxies, and IsPhoneSupportEnabled returns false; the setter rebuilds
        /// the item view models when it flips.
        /// </summary>
        private bool _isShowingCurrentEnvironmentOnly;
        /// <summary>
        /// True only while ExecuteSelectMemory is waiting for the provider to switch to this
        /// memory.
        /// </summary>
        private bool _selectMemoryInProgress;

        /// <summary>
        /// Created on first read of SelectMemoryCommand and then reused, so bindings always receive
        /// the same command instance.
        /// </summary>
        private AsyncDelegateCommand _selectMemoryCommand;
        private BinauralOptionAdjustmentCompositeViewModel _itemsViewModel;
        private BinauralOptionAdjustmentCompositeViewModel _environmentOffsetsViewModel;
        /// <summary>
        /// Backing field for the receive-stream attenuation composite; its setter also refreshes
        /// the matching label and tooltip.
        /// </summary>
        private BinauralOptionAdjustmentCompositeViewModel _ReceiveStreamEnvironmentOffsetsViewModel;
        private BinauralOptionAdjustmentCompositeViewModel _telecoilMicAttenuationsViewModel;

        /// <summary>
        /// Per-ear cache of current-position-only wrappers around the environment proxy, filled
        /// lazily by GetEnvironmentAdjustment and reused on later calls for the same ear;
        /// SetInactive clears and disposes each cached entry.
        /// </summary>
        private Pair<CurrentPositionOnlyAdjustment<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName>> _currentPositionOnlyEnvironmentAdjustments = new Pair<CurrentPositionOnlyAdjustment<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName>>();
        /// <summary>
        /// Per-ear wrappers around the receive-stream attenuation adjustment, built only for ears
        /// in RelevantLinkedMemorySide while the environment is receive streaming; disposed in
        /// SetInactive.
        /// </summary>
        private Pair<CurrentPositionOnlyEnabledAdjustmentProxy<TelecoilAndMicrophoneAttenuationLevel>> _currentPositionOnlyReceiveStreamMicGainAdjustments = new Pair<CurrentPositionOnlyEnabledAdjustmentProxy<TelecoilAndMicrophoneAttenuationLevel>>();
        /// <summary>
        /// Per-ear wrappers around the same attenuation adjustment, used while the environment is a
        /// telecoil one; built and disposed the same way as the receive-stream wrappers.
        /// </summary>
        private Pair<CurrentPositionOnlyEnabledAdjustmentProxy<TelecoilAndMicrophoneAttenuationLevel>> _currentPositionOnlyTelecoilAdjustments = new Pair<CurrentPositionOnlyEnabledAdjustmentProxy<TelecoilAndMicrophoneAttenuationLevel>>();
        /// <summary>
        /// Starts visible; only code in this assembly can change it, because the setter is
        /// internal.
        /// </summary>
        private bool _isVisible = true;

        #region Constructors

        // Custom constructor
        public MemoryEnvironmentViewModel(int presetIndex, IDisplayServices displayServices, ICurrentMemoryIndexProvider currentMemoryIndexProvider,
            IFittingViewModelContext context)
            : base(context)
        {
            _displayServices = displayServices;
            _currentMemoryIndexProvider = currentMemoryIndexProvider;
            // The check runs before the provider is first read below, so building Attributes never
            // dereferences a null provider.
            if (_currentMemoryIndexProvider == null)
            {
                throw new ArgumentNullException("The 'ICurrentMemoryIndexProvider' service must be implemented by the serviceProvider passed.");
            }
            PresetIndex = presetIndex;
            // The label is one-based and culture-invariant: PresetIndex 0 shows as "1" and 3 as
            // "4". The initial selection reflects whether this memory is the active one, and
            // RefreshAdjustmentViewModels recomputes it later.
            Attributes = new PropertyInfo(
                (presetIndex + 1).ToString(CultureInfo.InvariantCulture),
                isEnabled: true, 
                isVisible: true,
                isSelected: _currentMemoryIndexProvider.CurrentMemoryIndex == PresetIndex
            );
            // Default passed to the phone-support factory on each refresh; it is internal, so code
            // in the assembly can change it before the next rebuild.
            ArePhoneOffsetsFilteredOut = true;
            // RelevantLinkedMemorySide intersects the linked ears with this value, so starting at
            // Binaural lets either ear count.
            RelevantSide = FittingSide.Binaural;
        }

        #endregion Constructors
        #region Public Interface Properties

        /// <summary>
        /// Zero-based memory slot that this instance represents; it never changes after
        /// construction and keys every feature preset lookup below.
        /// </summary>
        public int PresetIndex { get; }

        /// <summary>
        /// Per-ear product preset index set in SetActive: PresetIndex when that instrument's
        /// product indices contain it, otherwise null. The whole pair is null while inactive. It is
        /// passed to the factories and read by IsPresetTwoWayLinked.
        /// </summary>
        private Pair<int?> PresetIndexes { get; set; }

        public bool IsAutoStreamingMemory { get; set; }
        public bool IsAutoSwitchMemory { get; set; }

        /// <summary>
        /// Raises a change notification through SetProperty only when the value differs.
        /// </summary>
        public bool IsAlwaysOnAdaptiveTuningProgram
        {
            get { return _isAlwaysOnAdaptiveTuningProgram; }
            set
            {
                SetProperty(ref _isAlwaysOnAdaptiveTuningProgram, value);
            }
        }

        /// <summary>
        /// Subclasses can override this to lock the environment selector; SetActive raises a change
        /// for it so bindings re-read an overridden value.
        /// </summary>
        public virtual bool EnvironmentCanBeChangedFromPanel => true;

        /// <summary>
        /// Copied onto the items factory's IsNameMediated on every rebuild; subclasses override it
        /// to change how option names are presented.
        /// </summary>
        protected virtual bool IsOptionNameMediated => true;

        /// <summary>
        /// Phone support is forced off in current-environment-only mode. Otherwise it depends on
        /// whether a current instrument's virtual hearing aid supports E2E communication, and a
        /// missing virtual hearing aid counts as unsupported.
        /// </summary>
        protected virtual bool IsPhoneSupportEnabled
        {
            get
            {
                if (IsShowingCurrentEnvironmentOnly)
                {
                    return false;
                }
                var virtualHearingAid = GetACurrentFittingInstrument().VirtualHearingAid;
                return virtualHearingAid != null && FeatureUtils.SupportsE2ECommunication(virtualHearingAid);
            }
        }

        /// <summary>
        /// Rebuilds all four composite view models. Each RefreshAdjustmentViewModel call receives
        /// the previous view model, a factory, and a callback that yields per-instrument
        /// AdjustmentInfo. The callbacks return null where an adjustment does not apply, for
        /// example phone offsets when the environment is not Phone. Runs from
        /// RefreshAdjustmentViewModels, the position-change handlers and the
        /// IsShowingCurrentEnvironmentOnly setter, and uses the current PresetIndexes.
        /// </summary>
        private void RefreshItemsViewModel()
        {
            PresetEnvironmentOptionAdjustmentViewModelFactory itemsFactory;
            // The phone-capable factory also receives CurrentSide. Both branches install
            // ShouldCancelEnvironmentPositionChange, so the same change rules apply with or
            // without phone support.
            if (IsPhoneSupportEnabled)
            {
                var phoneSupportFactory = new PhoneSupportPresetEnvironmentOptionAdjustmentViewModelFactory(CurrentSide, Instruments, PresetIndexes, ViewModelContext as IServiceProvider)
                {
                    CancelPositionChangeFunc = ShouldCancelEnvironmentPositionChange,
                    ArePhoneOffsetsFilteredOut = ArePhoneOffsetsFilteredOut,
                };
                // The CROS transmitter side is set only in a binaural fitting, and the right ear
                // is checked first. If both ears report a transmitter, Right wins; if neither
                // does, the property is left unset.
                if (SupportedSide == FittingSide.Binaural)
                {
                    if (Instruments[FittingSide.Right].CrosDeviceType == CrosDeviceType.CrosTransmitter)
                    {
                        phoneSupportFactory.CrosTransmitterSide = FittingSide.Right;
                    }
                    else if (Instruments[FittingSide.Left].CrosDeviceType == CrosDeviceType.CrosTransmitter)
                    {
                        phoneSupportFactory.CrosTransmitterSide = FittingSide.Left;
                    }
                }

                itemsFactory = phoneSupportFactory;
            }
            else
            {
                itemsFactory = new PresetEnvironmentOptionAdjustmentViewModelFactory(Instruments, PresetIndexes, ViewModelContext as IServiceProvider)
                {
                    CancelPositionChangeFunc = ShouldCancelEnvironmentPositionChange,
                };
            }

            // Set after the branch so it applies to whichever factory was chosen.
            itemsFactory.IsNameMediated = IsOptionNameMediated;
            // Assigned through the property so the setter raises a change notification for
            // ItemsViewModel.
            ItemsViewModel = RefreshAdjustmentViewModel(ItemsViewModel, itemsFactory, GetEnvironmentAdjustmentInfo);
            
            // Phone offsets use their own factory; GetEnvironmentPhoneOffsetsAdjustment yields
            // null for an ear whose environment type is not Phone.
            var envOffsetFactory = new PhoneOffsetPresetEnvironmentOptionAdjustmentViewModelFactory(Instruments, PresetIndexes, ViewModelContext as IServiceProvider);
            EnvironmentOffsetsViewModel = RefreshAdjustmentViewModel(EnvironmentOffsetsViewModel, envOffsetFactory, GetEnvironmentPhoneOffsetsAdjustment);

            // Receive-stream and telecoil attenuation each get a fresh factory of the same type,
            // and each is paired with its own info callback, which decides whether the adjustment
            // applies.
            var rsMicGainOffsetsFactory = new TelecoilAndMicrophoneAttenuationAdjustmentViewModelFactory();
            ReceiveStreamEnvironmentOffsetsViewModel = RefreshAdjustmentViewModel(ReceiveStreamEnvironmentOffsetsViewModel,rsMicGainOffsetsFactory, GetReceiveStreamMicGainEnvironmentAdjustmentInfo);
            
            var telecoilMicAttenuationFactory = new TelecoilAndMicrophoneAttenuationAdjustmentViewModelFactory();
            TelecoilMicAttenuationsViewModel = RefreshAdjustmentViewModel(TelecoilMicAttenuationsViewModel, telecoilMicAttenuationFactory, GetTelecoilMicAttenuationAdjustmentInfo);
        }

        /// <summary>
        /// Base refresh hook: it rebuilds the items, then recomputes the selected flag so the tile
        /// follows changes of the active memory.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            RefreshItemsViewModel();
            Attributes.IsSelected = _currentMemoryIndexProvider.CurrentMemoryIndex == PresetIndex;
        }
        #endregion Public Interface Properties

        #region Activatable Object methods

        /// <summary>
        /// Activation: for each supported ear it attaches handlers and records that ear's product
        /// preset index. base.SetActive runs last, after the subscriptions and PresetIndexes are in
        /// place.
        /// </summary>
        protected override void SetActive()
        {
            // Both ears start as null, so an ear that the iterator skips, as in a monaural
            // fitting, stays null.
            PresetIndexes = new Pair<int?>(null, null);
            foreach (Side side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                IFittingInstrument fi = Instruments[side];
                var vha = fi.VirtualHearingAid;
                var productIndexesForInstrument = PresetUtils.GetProductIndicesForInstrument(vha).ToList();
                // Resolved through GetEnvironmentAdjustment, so in current-environment-only mode
                // the handler attaches to the cached wrapper rather than the raw proxy.
                IAdjustment<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> adj = GetEnvironmentAdjustment(fi);
                if (adj != null)
                {
                    adj.PositionChanged += EnvironmentAdj_PositionChanged;
                }
                (fi.FeatureProxyPresets[PresetIndex].NGMemoryEnvironmentAdjustmentProxy_Standard).PositionChangeAttempted += MemoryEnvironmentViewModel_PositionChangeAttempted;
                // Subscribes to the environment adjustment of every product preset, not only this
                // memory. A change to another memory can alter the last-normal, automatic and
                // linking rules and the indicators shown here.
                foreach(var productIndex in productIndexesForInstrument)
                {
                    PresetUtils.GetEnvironmentsAdjustment(vha, productIndex).PositionChanged += EnvAdjustment_PositionChanged;
                }

                // The indicators feature is optional. The null-conditional yields null when the
                // device lacks it, and the memory-change indicator is used only when that entry
                // exists.
                var indicatorsFeaturePreset = vha.GetComponent<PRINOZO.VirtualFitting.Features.Indicators.IIndicatorsFeature>()?.FeaturePresets[PresetIndex];
                if (indicatorsFeaturePreset != null && indicatorsFeaturePreset.Indicators.TryGetValue(PRINOZO.VirtualFitting.Features.Indicators.IndicatorEvent.MemoryChange, out var memoryChangeIndicator))
                {
                    memoryChangeIndicator.Enabled.PositionChanged += MemoryIndicatorChanged;
                    memoryChangeIndicator.IndicatorStyle.PositionChanged += MemoryIndicatorChanged;
                    // The phrase and frequency adjustments may be absent, so they are subscribed
                    // only when present; Enabled and IndicatorStyle are subscribed
                    // unconditionally.
                    if (memoryChangeIndicator.IndicatorPhrase != null) memoryChangeIndicator.IndicatorPhrase.PositionChanged += MemoryIndicatorChanged;
                    if (memoryChangeIndicator.Frequency != null) memoryChangeIndicator.Frequency.PositionChanged += MemoryIndicatorChanged;
                }

                // Every preset's linked flag is watched, together with the one-way flag, because
                // linking on any memory changes this memory's linkability and linked side.
                var presetLinkingFeature = vha?.GetComponent<PRINOZO.VirtualFitting.Features.PresetLinking.IPresetLinkingFeature>();
                if (presetLinkingFeature != null)
                {
                    presetLinkingFeature.IsOneWayPresetLinkingActive.PositionChanged += IsOneWayPresetLinkingActive_PositionChanged;
                    foreach (var preset in presetLinkingFeature.FeaturePresets)
                    {
                        preset.IsPresetLinked.PositionChanged += IsPresetLinked_PositionChanged;
                    }
                }
                
                // Raised once per ear inside the loop, after that ear's subscriptions are in
                // place.
                OnPropertyChanged(nameof(IsMemoryLinkable));
                OnPropertyChanged(nameof(RelevantLinkedMemorySide));
                // Example: if an instrument's product indices are {0, 1, 2} and PresetIndex is 3,
                // that ear's entry stays null, and IsPresetTwoWayLinked treats the ear as not
                // linked.
                PresetIndexes[side] = PresetUtils.GetProductIndicesForInstrument(Instruments[side].VirtualHearingAid).Contains(PresetIndex) ? PresetIndex : (int?)null;
            }
            
            OnPropertyChanged(nameof(EnvironmentCanBeChangedFromPanel));
            OnPropertyChanged(nameof(HasTelecoilMicAttenuationAdjustment));
            
            // The indicator text depends on the adjustments just subscribed, so it is re-raised
            // once the loop ends.
            RefreshPatientIndicatorProperties();
            base.SetActive();
        }

        /// <summary>
        /// Fires for every attempted environment change on the raw proxy; it acts only when the
        /// attempted position equals the old one.
        /// </summary>
        private void MemoryEnvironmentViewModel_PositionChangeAttempted(object sender, PositionChangedEventArgs<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> e)
        {
            if (e.NewPosition.Equals(e.OldPosition)) //HACK:  Refresh again so the position out of range can be visibly reset
            {
                // Queued on the calling thread's dispatcher, so the rebuild runs after the current
                // event handling finishes instead of inside it.
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => RefreshItemsViewModel()), DispatcherPriority.Normal);
            }   
        }

        /// <summary>
        /// Deferred the same way as the attempt handler, so the composite view models are not
        /// replaced while the adjustment is still raising its event.
        /// </summary>
        private void EnvironmentAdj_PositionChanged(object sender, PositionChangedEventArgs<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> e)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => RefreshItemsViewModel()), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Mirror of SetActive: it removes each handler from the same objects it was added to and
        /// disposes the cached wrappers. A handler left attached would keep this instance reacting
        /// to adjustments after deactivation.
        /// </summary>
        protected override void SetInactive()
        {
            foreach (Side side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                IFittingInstrument fi = Instruments[side];
                var productIndicesForInstrument = PresetUtils.GetProductIndicesForInstrument(fi.VirtualHearingAid).ToList();
                // Resolved through GetEnvironmentAdjustment, as in SetActive, so the handler is
                // removed from the wrapper or proxy it was added to.
                var envAdj = GetEnvironmentAdjustment(fi);

                if (envAdj != null)
                {
                    envAdj.PositionChanged -= EnvironmentAdj_PositionChanged;
                }
                (fi.FeatureProxyPresets[PresetIndex].NGMemoryEnvironmentAdjustmentProxy_Standard).PositionChangeAttempted -= MemoryEnvironmentViewModel_PositionChangeAttempted;
                foreach (var productIndex in productIndicesForInstrument)
                {
                    PresetUtils.GetEnvironmentsAdjustment(fi.VirtualHearingAid, productIndex).PositionChanged -= EnvAdjustment_PositionChanged;
                }

                // The same optional lookup as in SetActive; it does nothing when the device has no
                // indicators feature or no memory-change indicator.
                var indicatorsFeaturePreset = fi.VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.Indicators.IIndicatorsFeature>()?.FeaturePresets[PresetIndex];
                if (indicatorsFeaturePreset != null && indicatorsFeaturePreset.Indicators.TryGetValue(PRINOZO.VirtualFitting.Features.Indicators.IndicatorEvent.MemoryChange, out var memoryChangeIndicator))
                {
                    memoryChangeIndicator.Enabled.PositionChanged -= MemoryIndicatorChanged;
                    memoryChangeIndicator.IndicatorStyle.PositionChanged -= MemoryIndicatorChanged;
                    if (memoryChangeIndicator.IndicatorPhrase != null) memoryChangeIndicator.IndicatorPhrase.PositionChanged -= MemoryIndicatorChanged;
                    if (memoryChangeIndicator.Frequency != null) memoryChangeIndicator.Frequency.PositionChanged -= MemoryIndicatorChanged;
                }

                var presetLinkingFeature = fi.VirtualHearingAid?.GetComponent<PRINOZO.VirtualFitting.Features.PresetLinking.IPresetLinkingFeature>();
                if (presetLinkingFeature != null)
                {
                    presetLinkingFeature.IsOneWayPresetLinkingActive.PositionChanged -= IsOneWayPresetLinkingActive_PositionChanged;
                    foreach (var preset in presetLinkingFeature.FeaturePresets)
                    {
                        preset.IsPresetLinked.PositionChanged -= IsPresetLinked_PositionChanged;
                    }
                }

                // The cache slot is cleared before Dispose so no later lookup returns a disposed
                // wrapper; the null-conditional covers an ear cached as null.
                if (_currentPositionOnlyEnvironmentAdjustments.SupportedSide.IsSideIncluded(side))
                {
                    CurrentPositionOnlyAdjustment<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> currentPositionOnlyFittingAdjustment = _currentPositionOnlyEnvironmentAdjustments[side];
                    _currentPositionOnlyEnvironmentAdjustments[side] = null;
                    currentPositionOnlyFittingAdjustment?.Dispose();
                }

                if (_currentPositionOnlyTelecoilAdjustments.SupportedSide.IsSideIncluded(side))
                {
                    CurrentPositionOnlyEnabledAdjustmentProxy<TelecoilAndMicrophoneAttenuationLevel> currentPositionOnlyTelecoilAdjustment = _currentPositionOnlyTelecoilAdjustments[side];
                    _currentPositionOnlyTelecoilAdjustments[side] = null;
                    currentPositionOnlyTelecoilAdjustment?.Dispose();
                }

                if (_currentPositionOnlyReceiveStreamMicGainAdjustments.SupportedSide.IsSideIncluded(side))
                {
                    CurrentPositionOnlyEnabledAdjustmentProxy<TelecoilAndMicrophoneAttenuationLevel> currentPositionOnlyReceiveStreamMicGainAdjustment = _currentPositionOnlyReceiveStreamMicGainAdjustments[side];
                    _currentPositionOnlyReceiveStreamMicGainAdjustments[side] = null;
                    currentPositionOnlyReceiveStreamMicGainAdjustment?.Dispose();
                }
            }
           
            // While inactive PresetIndexes is null, which makes IsPresetTwoWayLinked return false
            // for both ears.
            PresetIndexes = null;
            

            base.SetInactive();
        }
        #endregion Activatable Object methods

        #region ViewModelBase implementation

        /// <summary>
        /// Switching ears changes which instrument the indicator, linkability and dedicated-music
        /// answers read, so those are re-raised; the composite view models are not rebuilt here.
        /// </summary>
        protected override void OnSideChanged(EventArgs e)
        {
            RefreshPatientIndicatorProperties();
            OnPropertyChanged(nameof(IsMemoryLinkable));
            OnPropertyChanged(nameof(IsEnvironmentDedicatedMusic));
        }

        #endregion ViewModelBase implementation

        #region Private Methods

        /// <summary>
        /// A change to any preset's linked flag can change which ears count as linked, so the items
        /// are rebuilt before the notifications are raised.
        /// </summary>
        private void IsPresetLinked_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            RefreshItemsViewModel();
            OnPropertyChanged(nameof(IsMemoryLinkable));
            OnPropertyChanged(nameof(RelevantLinkedMemorySide));
        }

        /// <summary>
        /// Toggling one-way linking switches MemoryLinkingStyle and may change linkability; no
        /// rebuild is needed.
        /// </summary>
        private void IsOneWayPresetLinkingActive_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            OnPropertyChanged(nameof(IsMemoryLinkable));
            OnPropertyChanged(nameof(MemoryLinkingStyle));
        }

        /// <summary>
        /// An environment change in any product preset rebuilds synchronously, then re-raises
        /// dedicated music, linkability and the indicator texts, which all depend on the
        /// environments.
        /// </summary>
        private void EnvAdjustment_PositionChanged(object sender, PositionChangedEventArgs<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> e)
        {
            RefreshItemsViewModel();
            OnPropertyChanged(nameof(IsEnvironmentDedicatedMusic));
            OnPropertyChanged(nameof(IsMemoryLinkable));
            RefreshPatientIndicatorProperties();
        }

        /// <summary>
        /// Virtual so subclasses can add reactions; the base only re-raises the indicator
        /// properties.
        /// </summary>
        protected virtual void MemoryIndicatorChanged(object sender, EventArgs args)
        {
            RefreshPatientIndicatorProperties();
        }

        /// <summary>
        /// All four indicator properties derive from the same memory-change indicator, so they are
        /// raised together.
        /// </summary>
        private void RefreshPatientIndicatorProperties()
        {
            OnPropertyChanged(nameof(IndicatorsAreMixed));
            OnPropertyChanged(nameof(PatientIndicator));
            OnPropertyChanged(nameof(PatientIndicatorLeft));
            OnPropertyChanged(nameof(PatientIndicatorRight));
        }
        
        /// <summary>
        /// Pairs the environment adjustment for this memory with its undo text, for the items
        /// factory.
        /// </summary>
        protected AdjustmentInfo<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> GetEnvironmentAdjustmentInfo(IFittingInstrument fi) =>
            CreateAdjustmentInfo(
                GetEnvironmentAdjustment(fi),
                PresetIndex,
                new AdjustmentUndoTextInfo(UITranslator.GetString(TextDisplayStringConstants.TITLE_ENVIRONMENT_ADJ_UNDO_TXT)));

        /// <summary>
        /// Returns the raw environment proxy of this memory, or, in current-environment-only mode,
        /// a per-ear wrapper that is created on first request and reused afterwards. A null proxy
        /// yields null instead of a wrapper.
        /// </summary>
        protected IAdjustment<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> GetEnvironmentAdjustment(IFittingInstrument fi)
        {
            var adj = fi.FeatureProxyPresets[PresetIndex].NGMemoryEnvironmentAdjustmentProxy_Standard;

            if (IsShowingCurrentEnvironmentOnly)
            {
                if (_currentPositionOnlyEnvironmentAdjustments.SupportedSide.IsSideIncluded(fi.Side))
                {
                    return _currentPositionOnlyEnvironmentAdjustments[fi.Side];
                }

                _currentPositionOnlyEnvironmentAdjustments.SetValue(fi.Side, adj == null ? null : new CurrentPositionOnlyAdjustment<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName>(adj));
                return _currentPositionOnlyEnvironmentAdjustments[fi.Side];
            }

            return adj;
        }

        /// <summary>
        /// Acts only on a real change; the rebuild switches phone support and wrapping to match the
        /// new mode.
        /// </summary>
        public bool IsShowingCurrentEnvironmentOnly
        {
            get { return _isShowingCurrentEnvironmentOnly; }
            set
            {
                if (_isShowingCurrentEnvironmentOnly != value)
                {
                    _isShowingCurrentEnvironmentOnly = value;
                    RefreshItemsViewModel();
                }
            }
        }

        /// <summary>
        /// Applies only when this ear's environment type is Phone. Otherwise, or when the
        /// environment or its position is null, it returns null, and the composite has no
        /// phone-offset adjustment for that ear.
        /// </summary>
        protected virtual AdjustmentInfo<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> GetEnvironmentPhoneOffsetsAdjustment(IFittingInstrument fi) =>
                GetEnvironmentAdjustment(fi)?.Position?.EnvironmentType == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentType.Phone
                    ? CreateAdjustmentInfo(fi.FeatureProxyPresets[PresetIndex].NGPhoneOffsetAdjustment_PhoneOffsetsOnly, PresetIndex, string.Empty, true)
                    : null;

        /// <summary>
        /// Yields the attenuation adjustment only when the environment adjustment is a
        /// PresetEnvironmentAdjustment of type ReceiveStreaming. Ears in RelevantLinkedMemorySide
        /// get a cached current-position-only wrapper and other ears get the raw adjustment; any
        /// other environment passes null to CreateAdjustmentInfo.
        /// </summary>
        protected virtual AdjustmentInfo<TelecoilAndMicrophoneAttenuationLevel> GetReceiveStreamMicGainEnvironmentAdjustmentInfo(IFittingInstrument fi)
        {
            IAdjustment<TelecoilAndMicrophoneAttenuationLevel> adjustment = null;
            if (GetEnvironmentAdjustment(fi) is PresetEnvironmentAdjustment preset && preset.Position.EnvironmentType == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentType.ReceiveStreaming)
            {
                adjustment = GetRawTelecoilAndReceiveStreamMicAttenuationAdjustment(fi);
                if (RelevantLinkedMemorySide.IsSideIncluded(fi.Side))
                {
                    // The wrapper is created once per ear and reused on later rebuilds until
                    // SetInactive disposes it.
                    if (!_currentPositionOnlyReceiveStreamMicGainAdjustments.SupportedSide.IsSideIncluded(fi.Side))
                    {
                        _currentPositionOnlyReceiveStreamMicGainAdjustments.SetValue(fi.Side, adjustment == null ? null : new CurrentPositionOnlyEnabledAdjustmentProxy<TelecoilAndMicrophoneAttenuationLevel>(adjustment));
                    }

                    adjustment = _currentPositionOnlyReceiveStreamMicGainAdjustments[fi.Side];
                }
            }

            // The undo text and session-note category are the same as for telecoil attenuation,
            // because both paths edit the same attenuation adjustment.
            return
                CreateAdjustmentInfo(
                    adjustment,
                    PresetIndex,
                    UITranslator.GetString(TextDisplayStringConstants.TELECOIL_MIC_ATTENUATIONS_UNDO_TXT),
                    SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
                        ProFit.Application.FittingLogicCore.SessionNotes.SessionNotesAdjustment.MicAttenuation,
                        PresetIndex),
                    true);
        }

        /// <summary>
        /// The same flow as the receive-stream version, but gated on a telecoil environment; a null
        /// position counts as not telecoil, and the wrappers go to the telecoil cache.
        /// </summary>
        private AdjustmentInfo<TelecoilAndMicrophoneAttenuationLevel> GetTelecoilMicAttenuationAdjustmentInfo(IFittingInstrument fi)
        {
            IAdjustment<TelecoilAndMicrophoneAttenuationLevel> adjustment = null;
            if (GetEnvironmentAdjustment(fi) is PresetEnvironmentAdjustment preset && preset.Position?.IsTelecoilEnvironment == true)
            {
                adjustment = GetRawTelecoilAndReceiveStreamMicAttenuationAdjustment(fi);
                if (RelevantLinkedMemorySide.IsSideIncluded(fi.Side))
                {
                    if (!_currentPositionOnlyTelecoilAdjustments.SupportedSide.IsSideIncluded(fi.Side))
                    {
                        _currentPositionOnlyTelecoilAdjustments.SetValue(fi.Side, adjustment == null ? null : new CurrentPositionOnlyEnabledAdjustmentProxy<TelecoilAndMicrophoneAttenuationLevel>(adjustment));
                    }

                    adjustment = _currentPositionOnlyTelecoilAdjustments[fi.Side];
                }
            }

            return
                CreateAdjustmentInfo(
                    adjustment,
                    PresetIndex,
                    UITranslator.GetString(TextDisplayStringConstants.TELECOIL_MIC_ATTENUATIONS_UNDO_TXT),
                    SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(
                        ProFit.Application.FittingLogicCore.SessionNotes.SessionNotesAdjustment.MicAttenuation,
                        PresetIndex),
                    true);
        }

        /// <summary>
        /// True when either instrument exposes the attenuation adjustment for this memory, whatever
        /// its current environment; SetActive raises it after subscribing.
        /// </summary>
        public bool HasTelecoilMicAttenuationAdjustment
        {
            get
            {
                return
                    Instruments.Either(
                        new ProFit.Framework.Components.SideConverter<IFittingInstrument, bool>(
                            (fi, side) => GetRawTelecoilAndReceiveStreamMicAttenuationAdjustment(fi) != null));
            }
        }




        /// <summary>
        /// Returns null at the first missing link: no virtual hearing aid, no audio input feature,
        /// or no feature preset for this memory. Callers treat null as the adjustment being
        /// unavailable.
        /// </summary>
        private IAdjustment<TelecoilAndMicrophoneAttenuationLevel> GetRawTelecoilAndReceiveStreamMicAttenuationAdjustment(
            IFittingInstrument fi)
        {
            var vha = fi.VirtualHearingAid;
            if (vha == null)
            {
                return null;
            }

            var audioInputFeature = vha.GetComponent<PRINOZO.VirtualFitting.Features.AudioInput.IAudioInputFeature>();
            if (audioInputFeature == null)
            {
                return null;
            }

            var fp = audioInputFeature.FeaturePresets[PresetIndex];
            if (fp == null)
            {
                return null;
            }
            return fp.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation;
        }

        /// <summary>
        /// Does nothing when this memory is already current. Otherwise it sets the busy flag,
        /// awaits the provider, and clears the flag in finally so it is reset even if the switch
        /// throws.
        /// </summary>
        private async Task ExecuteSelectMemory(object parameter)
        {
            if (_currentMemoryIndexProvider.CurrentMemoryIndex != PresetIndex)
            {
                try
                {
                    SelectMemoryInProgress = true;
                    // ConfigureAwait(false) means the finally block may run on a thread-pool
                    // thread instead of the calling thread.
                    await _currentMemoryIndexProvider.SetCurrentMemoryIndexAsync(PresetIndex).ConfigureAwait(false);
                }
                finally
                {
                    SelectMemoryInProgress = false;
                }
            }
        }

        #endregion Private Methods
        #region Public Interface Properties

        /// <summary>
        /// Methods for memory environment dedicated music
        /// </summary>
        /// <returns>True if memory environment has been set with dedicated music</returns>
        public bool IsEnvironmentDedicatedMusic
        {
            get
            {
                // Binaural asks both ears and returns true if either is dedicated music; any side
                // other than Binaural or Right falls through to the left ear.
                if (CurrentSide == FittingSide.Binaural)
                {
                    return IsEnvironmentDedicatedMusicForSide(Side.Right) || IsEnvironmentDedicatedMusicForSide(Side.Left);
                }
                if (CurrentSide == FittingSide.Right)
                {
                    return IsEnvironmentDedicatedMusicForSide(Side.Right);
                }
                return IsEnvironmentDedicatedMusicForSide(Side.Left);
            }
        }

        private bool IsEnvironmentDedicatedMusicForSide(Side side)
        {
            return PresetUtils.IsDedicatedMusicPreset(GetInstrument(side).VirtualHearingAid, PresetIndex);
        }

        /// <summary>
        /// Information for memory is linkable
        /// </summary>
        /// <returns>Returns true if memory is linkable</returns>
        public MemoryLinkingStyle MemoryLinkingStyle
        {
            get
            {
                // Reads the linking mode from a single current instrument; TwoWay is returned
                // whenever one-way linking is not active.
                if (PresetUtils.IsOneWayPresetLinkingActive(GetACurrentFittingInstrument().VirtualHearingAid))
                {
                    return MemoryLinkingStyle.OneWay;
                }
                return MemoryLinkingStyle.TwoWay;
            }
        }

        /// <summary>
        /// Let us know if memory is linkable
        /// </summary>
        /// <returns>Returns true if memory is linkable</returns>
        public bool IsMemoryLinkable
        {
            get
            {
                // Same side dispatch as IsEnvironmentDedicatedMusic: in binaural mode either ear
                // being linkable is enough.
                if (CurrentSide == FittingSide.Binaural)
                {
                    return IsPresetLinkableForSide(FittingSide.Right)  || IsPresetLinkableForSide(FittingSide.Left);
                }
                if (CurrentSide == FittingSide.Right)
                {
                    return IsPresetLinkableForSide(FittingSide.Right);
                }
                return IsPresetLinkableForSide(FittingSide.Left);
            }
        }

        private bool IsPresetLinkableForSide(FittingSide side)
        {
            return PresetUtils.IsPresetLinkable(Instruments[side].VirtualHearingAid, PresetIndex);
        }

        /// <summary>
        /// One-based display number, for example PresetIndex 0 gives 1.
        /// </summary>
        public int MemoryIndexAsCountingNumber
        {
            get { return PresetIndex + 1; }
        }

        /// <summary>
        /// Created once in the constructor; RefreshAdjustmentViewModels updates its IsSelected in
        /// place instead of replacing it.
        /// </summary>
        public PropertyInfo Attributes { get; }

        /// <summary>
        /// Maintain memory visibility
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            internal set
            {
                SetProperty(ref _isVisible, value);
            }
        }

        /// <summary>
        /// Returns if a memory is in the process of being selected.
        /// </summary>
        public bool SelectMemoryInProgress
        {
            get { return _selectMemoryInProgress; }
            set
            {
                SetProperty(ref _selectMemoryInProgress, value);
            }
        }

        public ICommand SelectMemoryCommand
        {
            get
            {
                // Lazily creates the async command, which calls ExecuteSelectMemory.
                return _selectMemoryCommand ?? (_selectMemoryCommand = new AsyncDelegateCommand(ExecuteSelectMemory));
            }
        }

        public BinauralOptionAdjustmentCompositeViewModel ItemsViewModel
        {
            get => _itemsViewModel;
            set => SetProperty(ref _itemsViewModel, value);
        }

        /// <summary>
        /// View model for environment phone offset adjustment.
        /// </summary>
        public BinauralOptionAdjustmentCompositeViewModel EnvironmentOffsetsViewModel
        {
            get => _environmentOffsetsViewModel;
            set
            {
                // The label and tooltip depend only on whether this view model is null, so they
                // are raised only when SetProperty reports an actual change.
                if (SetProperty(ref _environmentOffsetsViewModel, value))
                {
                    OnPropertyChanged(nameof(EnvironmentOffsetsLabel));
                    OnPropertyChanged(nameof(EnvironmentOffsetsToolTip));
                }
            }
        }

        /// <summary>
        /// String to be displayed as environment phone offset label.
        /// </summary>
        public string EnvironmentOffsetsLabel
        {
            get
            {
                // Empty when no phone-offset composite exists, so the view can hide the label.
                if (EnvironmentOffsetsViewModel != null)
                {
                    return UITranslator.GetString(TextDisplayStringConstants.PHONE_OFFSET_ADJ_TITLE);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// String to be displayed as environment phone offset tool tip.
        /// </summary>
        public string EnvironmentOffsetsToolTip
        {
            get
            {
                if (EnvironmentOffsetsViewModel != null)
                {
                    return UITranslator.GetString(TextDisplayStringConstants.PHONE_OFFSET_ADJ_TOOLTIP);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// View model for environment phone offset adjustment.
        /// </summary>
        public BinauralOptionAdjustmentCompositeViewModel ReceiveStreamEnvironmentOffsetsViewModel
        {
            get => _ReceiveStreamEnvironmentOffsetsViewModel;
            set
            {
                // Same pattern as EnvironmentOffsetsViewModel: the label and tooltip are refreshed
                // only on a real change.
                if (SetProperty(ref _ReceiveStreamEnvironmentOffsetsViewModel, value))
                {
                    OnPropertyChanged(nameof(ReceiveStreamEnvironmentOffsetsLabel));
                    OnPropertyChanged(nameof(ReceiveStreamEnvironmentOffsetsToolTip));
                }
            }
        }

        /// <summary>
        /// String to be displayed as environment phone offset label.
        /// </summary>
        public string ReceiveStreamEnvironmentOffsetsLabel
        {
            get
            {
                if (ReceiveStreamEnvironmentOffsetsViewModel != null)
                {
                    return UITranslator.GetString(TextDisplayStringConstants.RECEIVE_STREAM_TC_ADJ_TITLE);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// String to be displayed as environment phone offset tool tip.
        /// </summary>
        public string ReceiveStreamEnvironmentOffsetsToolTip
        {
            get
            {
                if (ReceiveStreamEnvironmentOffsetsViewModel != null)
                {
                    return UITranslator.GetString(TextDisplayStringConstants.RECEIVE_STREAM_TC_ADJ_TOOLTIP);
                }
                return string.Empty;
            }
        }

        public BinauralOptionAdjustmentCompositeViewModel TelecoilMicAttenuationsViewModel
        {
            get => _telecoilMicAttenuationsViewModel;
            set
            {
                // The label and tooltip are re-raised only when the composite is replaced.
                if (SetProperty(ref _telecoilMicAttenuationsViewModel, value))
                {
                    OnPropertyChanged(nameof(TelecoilMicAttenuationsLabel));
                    OnPropertyChanged(nameof(TelecoilMicAttenuationsToolTip));
                }
            }
        }

        /// <summary>
        /// The label is the name of the selected environment choice in ItemsViewModel: the right
        /// adjustment when the telecoil composite's side includes Right, otherwise the left. It
        /// reads ItemsViewModel without a null check.
        /// </summary>
        public string TelecoilMicAttenuationsLabel
        {
            get
            {
                if (TelecoilMicAttenuationsViewModel != null)
                {
                    if (TelecoilMicAttenuationsViewModel.CurrentSide.IsSideIncluded(FittingSide.Right))
                    {
                        return ItemsViewModel.RightAdjustment.SelectedChoice.Name;
                    }
                    return ItemsViewModel.LeftAdjustment.SelectedChoice.Name;
                }
                return string.Empty;
            }
        }

        public string TelecoilMicAttenuationsToolTip
        {
            get
            {
                if (TelecoilMicAttenuationsViewModel != null)
                {
                    // The tooltip depends on the ear's environment: TelecoilLoop and
                    // AutomaticTelecoil each get their own text, and every other environment gets
                    // the generic coil and microphone tooltip.
                    var relevantSide = TelecoilMicAttenuationsViewModel.CurrentSide.IsSideIncluded(FittingSide.Right) ? FittingSide.Right : FittingSide.Left;
                    PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName environmentName = PresetUtils.GetEnvironmentsAdjustment(Instruments[relevantSide].VirtualHearingAid, PresetIndex).Position;
                    var telecoilMicAttenuationsToolTip = string.Empty;
                    if (environmentName == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.TelecoilLoop)
                    {
                        telecoilMicAttenuationsToolTip = UITranslator.GetString(TextDisplayStringConstants.TELECOIL_ADJ_TOOLTIP);
                    }
                    else if (environmentName == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.AutomaticTelecoil)
                    {
                        telecoilMicAttenuationsToolTip = UITranslator.GetString(TextDisplayStringConstants.AUTO_TELECOIL_ADJ_TOOLTIP);
                    }
                    else
                    {
                        telecoilMicAttenuationsToolTip = UITranslator.GetString(TextDisplayStringConstants.ENVIRONMENT_COIL_MIC_ADJ_TOOLTIP);
                    }

                    return telecoilMicAttenuationsToolTip;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The left slot shows the phone-offset adjustment only when the offsets composite is
        /// focused on the left ear alone; in every other case, including binaural, it falls back to
        /// the items adjustment.
        /// </summary>
        public IOptionAdjustmentViewModel CurrentLeftAdjustment =>
            EnvironmentOffsetsViewModel != null && EnvironmentOffsetsViewModel.CurrentSide == FittingSide.Left
                ? EnvironmentOffsetsViewModel.LeftAdjustment
                : ItemsViewModel?.LeftAdjustment;

        /// <summary>
        /// Mirror of CurrentLeftAdjustment for the right ear.
        /// </summary>
        public IOptionAdjustmentViewModel CurrentRightAdjustment =>
            EnvironmentOffsetsViewModel != null && EnvironmentOffsetsViewModel.CurrentSide == FittingSide.Right
                ? EnvironmentOffsetsViewModel.RightAdjustment
                : ItemsViewModel?.RightAdjustment;

        /// <summary>
        /// Narrows RelevantLinkedMemorySide; the constructor sets it to Binaural and code in the
        /// assembly may change it.
        /// </summary>
        internal FittingSide RelevantSide { get; set; }
        
        /// <summary>
        /// Read into the phone-support factory on every rebuild.
        /// </summary>
        internal bool ArePhoneOffsetsFilteredOut { get; set; }

        /// <summary>
        /// Collects each supported ear whose linked preset indexes include this memory, then
        /// intersects the result with RelevantSide. Example: if both ears link this memory and
        /// RelevantSide is Right, the result is Right.
        /// </summary>
        public FittingSide RelevantLinkedMemorySide
        {
            get
            {
                var result = new SideHelper();
                foreach (FittingSide side in SupportedSide.GetSingleSideIterator())
                {
                    if (PresetUtils.GetLinkedPresetIndexes(GetInstrument(side.ToPrinozo()).VirtualHearingAid).Contains(PresetIndex))
                    {
                        result.Add(side);
                    }
                }
                return result.GetIntersection(RelevantSide);
            }
        }

        #endregion Public Interface Properties

        #region Memory Indicator Support

        /// <summary>
        /// Mixed only in binaural mode, and only when the two ears' localized indicator texts
        /// differ.
        /// </summary>
        public bool IndicatorsAreMixed => CurrentSide == FittingSide.Binaural && PatientIndicatorLeft != PatientIndicatorRight;

        /// <summary>
        /// In binaural mode the single summary shows the left ear's text; otherwise it shows the
        /// current ear's text.
        /// </summary>
        public string PatientIndicator => GetIndicatorText(CurrentSide != FittingSide.Binaural ? CurrentSide.ToPrinozo() : Side.Left);

        public string PatientIndicatorLeft => GetIndicatorText(Side.Left);

        public string PatientIndicatorRight => GetIndicatorText(Side.Right);

        /// <summary>
        /// Returns the localized "none" status when the feature, the preset, the memory-change
        /// indicator or its Enabled adjustment is missing or disabled. A Speech style shows the
        /// phrase label; otherwise the frequency label is shown when present, else the style label.
        /// </summary>
        private string GetIndicatorText(Side side)
        {
            var indicatorsFeaturePreset = GetInstrument(side).VirtualHearingAid?.GetComponent<PRINOZO.VirtualFitting.Features.Indicators.IIndicatorsFeature>()?.FeaturePresets[PresetIndex];

            PRINOZO.VirtualFitting.Features.Indicators.IIndicator memoryIndicator = null;
            indicatorsFeaturePreset?.Indicators?.TryGetValue(PRINOZO.VirtualFitting.Features.Indicators.IndicatorEvent.MemoryChange, out memoryIndicator);
            var indicatorEnabled = memoryIndicator?.Enabled;
            if (indicatorEnabled == null || !indicatorEnabled.Position) return UITranslator.GetString(TextDisplayStringConstants.INDICATOR_STATUS_NONE);
            if (memoryIndicator.IndicatorStyle.Position == PRINOZO.VirtualFitting.Features.Indicators.IndicatorStyle.Speech)
            {
                return memoryIndicator.IndicatorPhrase.GetCatLabelForCurrentPosition();
            }
            if (memoryIndicator.Frequency != null)
            {
                return memoryIndicator.Frequency.GetCatLabelForCurrentPosition();
            }
            return memoryIndicator.IndicatorStyle.GetCatLabelForCurrentPosition();
        }

        #endregion Memory Indicator Support

        #region Environment Position Change

        /// <summary>
        /// Installed on the factories as the cancel hook; returning true rejects the change after
        /// showing a message. Checks run in order and the first failure wins: leaving Normal on the
        /// last Normal memory, a second receive-streaming memory, a second automatic memory, and
        /// two-way linking under ear-to-ear control.
        /// </summary>
        private bool ShouldCancelEnvironmentPositionChange(FittingSide side, PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName newPosition, int? presetIndex)
        {
            // Only a move away from Normal is checked; re-selecting Normal never trips this rule.
            if (newPosition != PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.Normal && IsLastNormalEnvironment(side))
            {
                DisplayPresetErrorMsg(UITranslator.GetString(TextDisplayStringConstants.ENVIRONMENT_LAST_NOR_ERROR_MSG));
                return true;
            }
            
            // The receive-streaming rule applies only when the new position is a receive-streaming
            // environment.
            if (newPosition.IsReceiveStreaming)
            {
                if (CancelTelephoneReceiveStreamingSignalPreset(side))
                {
                    DisplayPresetErrorMsg(UITranslator.GetString(TextDisplayStringConstants.TELEPHONE_OR_RECEIVE_STREAM_STREAMING_UNIQUE_ERROR));
                    return true;
                }
            }

            // The automatic rule applies only when the new position is an automatic environment.
            if (newPosition.IsAutomaticEnvironment)
            {
                if (CancelAutomaticEnvironment(side))
                {
                    DisplayPresetErrorMsg(UITranslator.GetString(TextDisplayStringConstants.MEMORY_AUTOMATIC_ERROR_MSG));
                    return true;
                }
            }

            // If two way linking is active then we can't change the environment
            // NOTE: if one-way linking is active, then this particular memory will be allowed to be changed.
            if (GetACurrentFittingInstrument().VirtualHearingAid.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(PRINOZO.TeldeLia.Definition.ProductStructures.ConnectivityCapabilities.EarToEarControl))
            {
                // Any ear with this memory two-way linked blocks the change, whichever ear is
                // being edited.
                if (CheckIfMemoryIsLinkedTwoWayOnEitherSide())
                {
                    DisplayPresetErrorMsg(UITranslator.GetString(TextDisplayStringConstants.MEMORY_CATEGORY_NOT_CHANGEABLE_ERROR_MSG));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false when the instrument is missing, when the view model is inactive
        /// (PresetIndexes null), or when this memory is not a product preset on that ear. Otherwise
        /// the memory is two-way linked when it is in the linked set, at least two presets are
        /// linked, and one-way linking is off.
        /// </summary>
        private bool IsPresetTwoWayLinked(Side side, int presetIndex)
        {
            var fittingInstrument = Instruments[side];
            if (fittingInstrument == null || PresetIndexes == null || PresetIndexes.GetValue(side) == null)
            {
                return false;
            }

            var presets = PresetUtils.GetLinkedPresetIndexes(fittingInstrument.VirtualHearingAid).ToList();
            var isOneWayPresetLinkingActive = PresetUtils.IsOneWayPresetLinkingActive(fittingInstrument.VirtualHearingAid);
            var twoWayLinksOn = presets.Contains(presetIndex) && PresetUtils.HasAtLeastTwoLinkedPresets(fittingInstrument.VirtualHearingAid) && !isOneWayPresetLinkingActive;
            return twoWayLinksOn;
        }

        private bool CheckIfMemoryIsLinkedTwoWayOnEitherSide()
        {
            // Iterates both ears regardless of CurrentSide.
            foreach (Side side in FittingSide.Binaural.GetSingleDormerex2SideIterator())
            {
                if (IsPresetTwoWayLinked(side, PresetIndex))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Returns a Boolean value indicating if this adjustment is for the last normal environment.
        /// If FittingSide.Binaural is passed, the adjustments for both sides must be the last normal environment.
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        private bool IsLastNormalEnvironment(FittingSide side)
        {
            // First requires this memory to be Normal on at least one ear, then requires at least
            // one ear named by side to pass the per-device last-normal test; because Any is used,
            // a single qualifying ear is enough.
            return (PresetUtils.GetPresetEnvironment(LeftFI.VirtualHearingAid, PresetIndex) == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.Normal ||
                    PresetUtils.GetPresetEnvironment(RightFI.VirtualHearingAid, PresetIndex) == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.Normal)
                    && side.GetSingleDormerex2SideIterator().Any(x =>
                    {
                        return IsLastNormalEnvironment(Instruments[x].VirtualHearingAid);
                    });
        }

        /// <summary>
        /// True only when the device has this memory configured, exactly one Normal preset exists,
        /// and that star Normal preset is this memory. Example: with one Normal preset at index 2
        /// and PresetIndex 2, it returns true.
        /// </summary>
        private bool IsLastNormalEnvironment(PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid vha)
        {
            return vha != null && vha.PresetConfiguration.ContainsKey(PresetIndex) && (PresetUtils.GetNormalPresetsCount(vha) == 1 && PresetUtils.GetStarNormalPresetIndex(vha) == PresetIndex);
        }

        /// <summary>
        /// Scans memory indices 0 through 3 except this one and cancels if any of them is already
        /// an automatic environment on an included ear. Example: if side is Left, PresetIndex is 0
        /// and memory 1 is automatic on the left, the change is cancelled.
        /// </summary>
        private bool CancelAutomaticEnvironment(FittingSide side)
        {
            for (int i = 0; i < 4; i++)
            {
                if (i != PresetIndex )
                {
                    if (side.IsSideIncluded(FittingSide.Right)
                        && PresetUtils.GetPresetEnvironment(Instruments.Right.VirtualHearingAid, i)?.IsAutomaticEnvironment == true)
                    {
                        return true;
                    }
                    if (side.IsSideIncluded(FittingSide.Left)
                        && PresetUtils.GetPresetEnvironment(Instruments.Left.VirtualHearingAid, i)?.IsAutomaticEnvironment == true)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool CancelTelephoneReceiveStreamingSignalPreset(FittingSide side)
        {
            if (side == FittingSide.Binaural)
            {
                // The FittingSide.Binaural path already are handled in the binaural view model.
                return false;
            }

            // Single-ear path: the instrument of that ear decides.
            PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid vha = GetInstrument(side.ToPrinozo()).VirtualHearingAid;
            // A memory that is already receive streaming may switch between receive-streaming
            // variants.
            if (PresetUtils.GetPresetEnvironment(vha, PresetIndex).IsReceiveStreaming)
            {
                                    return false;
            }

            // Otherwise the change is cancelled when any fitting preset on the device is already
            // receive streaming.
            return vha.PresetConfiguration.FittingPresets.Count(idx => PresetUtils.GetPresetEnvironment(vha, idx).IsReceiveStreaming) > 0;
        }
        #endregion Environment Position Change

        private void DisplayPresetErrorMsg(string msg)
        {
            // The title is the generic not-supported heading; only the message text differs
            // between the rules.
            var currentMsga = new AdjustmentErrorDefinition(UITranslator.GetString(TextDisplayStringConstants.ADJUSTMENT_NOT_SUPPORTED_ERROR_TITLE));
            // Keyed to Binaural, so the one message stands for the whole change rather than a
            // single ear.
            currentMsga.SideError[FittingSide.Binaural] = msg;
            // The error is handed to the display services, which present it to the user.
            _displayServices.DisplayAdjustmentPositionChangeError(currentMsga);
        }
    }
}
