/*
 * Runs the frequency translation fitting view. It shows the main panel or a message, depending on
 * which instruments support the feature. It builds the enable/disable composite adjustment from
 * one proxy per side, and recreates the gain and translated-range view models. SetActive wires
 * instrument, best-fit and memory-environment events, and SetInactive unwires them and resets all
 * per-activation state. CaptureExpectedSideForFrequencyTranslation records which side is about to
 * switch frequency translation off. Proxy_PositionChanged then uses and clears that side and,
 * outside best fit and undo/redo, asks on the dispatcher whether to run a reduction best fit.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.FrequencyTranslation
{
    /// <summary>
    /// MEF shares one instance per container, so every importer sees the same proxies, best-fit
    /// flags and expected side; SetInactive resets them so nothing carries into the next
    /// activation.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class FrequencyTranslationViewModel : AdjustmentFittingViewModel
    {
        private IBestFitProvider _bestFitProvider;
        private IUndoService _undoService;
        /// <summary>
        /// Side expected to turn frequency translation off.
        /// CaptureExpectedSideForFrequencyTranslation sets it before the position changes, and the
        /// prompt logic, SetInactive and the next capture clear it back to None.
        /// </summary>
        private FittingSide _expectedSideForFrequencyTranslationChange = FittingSide.None;
        /// <summary>
        /// Per-side flag that is true between BestFitStarting and BestFitComplete for that side;
        /// while either side is true the disable prompt is suppressed.
        /// </summary>
        private IPair<bool> _isInBestFit;
        /// <summary>
        /// Counts position callbacks during a binaural disable and is built with 2, one per side;
        /// it is reset after each prompt and on deactivation.
        /// </summary>
        private BasicCountingSynchronizer _synchronizer = new BasicCountingSynchronizer(2);
        private bool _mainPanelVisible;
        private bool _circuitsIncompatibleMsgVisible;
        private bool _leftAidNotAvailableMsgVisible;
        private bool _rightAidNotAvailableMsgVisible;

        /// <summary>
        /// One proxy per side. GetEnabledAdjustment replaces a side's proxy and detaches and
        /// disposes the previous one first, so a stale proxy never raises events here.
        /// </summary>
        private Pair<NGFrequencyTranslationEnabledProxyAdjustment> _fTEnabledProxies = new Pair<NGFrequencyTranslationEnabledProxyAdjustment>(null, null);

        [ImportingConstructor]
        public FrequencyTranslationViewModel(IFittingViewModelContext context, IBestFitProvider bestFitProvider, IUndoService undoService)
            : base(context)
        {
            _bestFitProvider = bestFitProvider;
            _undoService = undoService;
            _isInBestFit = new Pair<bool>();
        }

        public bool MainPanelVisible
        {
            set { SetProperty(ref _mainPanelVisible, value); }
            get { return _mainPanelVisible; }
        }

        public bool CircuitsIncompatibleMsgVisible
        {
            set { SetProperty(ref _circuitsIncompatibleMsgVisible, value); }
            get { return _circuitsIncompatibleMsgVisible; }
        }

        public bool LeftAidNotAvailableMsgVisible
        {
            set { SetProperty(ref _leftAidNotAvailableMsgVisible, value); }
            get { return _leftAidNotAvailableMsgVisible; }
        }

        public bool RightAidNotAvailableMsgVisible
        {
            set { SetProperty(ref _rightAidNotAvailableMsgVisible, value); }
            get { return _rightAidNotAvailableMsgVisible; }
        }



        #region IFTFeatureState Members

        [Import]
        public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; set; }

        [Import]
        public IMemoryEnvironmentProvider MemoryEnvironmentProvider { get; set; }

        [Import]
        public IPromptForSettingConflict PromptForFrequencyLoweringSettingConflict { get; set; }

        /// <summary>
        /// Combines every side from SupportedSide's iterator with All, so a single side on a Music
        /// memory or without a virtual aid makes the whole view report false.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return SupportedSide.GetSingleDormerex2SideIterator().All(side =>
                                                    IsEnabledForInstrument(GetInstrument(side)));
            }
        }

        /// <summary>
        /// Use this method if you want to pass in a preset index explicitly ...
        /// </summary>
        public bool IsEnabledForInstrument(IFittingInstrument fittingInstrument, int? presetIndex = null)
        {
            // Without a virtual aid there is no preset to inspect, so the feature counts as not
            // enabled.
            if (fittingInstrument.VirtualHearingAid == null)
            {
                return false;
            }

            // A null or negative index, such as -1, falls back to the instrument's current preset,
            // so callers can pass -1 to mean current.
            if (presetIndex == null || presetIndex.Value < 0)
            {
                presetIndex = fittingInstrument.CurrentPresetIndex;
            }

            // A Music memory is the only preset condition that disables the feature here.
            return !IsMemoryDedicatedMusic(fittingInstrument.VirtualHearingAid, presetIndex.Value);
        }

        private bool IsMemoryDedicatedMusic(IVirtualHearingAid virtualHearingAid, int presetIndex)
        {
            // A preset index the product does not define is treated as not Music, so
            // IsEnabledForInstrument returns true for it.
            if (virtualHearingAid == null || !virtualHearingAid.PresetConfiguration.ProductPresets.Contains(presetIndex))
            {
                return false;
            }
            var environments = virtualHearingAid.GetComponent<IEnvironmentsFeature>();
            // A missing environments feature or preset makes the chain null, and null is unequal
            // to Music, so the result is false.
            var isMusic = environments?.FeaturePresets[presetIndex]?.Environment.Position == EnvironmentName.Music;
            return isMusic;
        }

        private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("IsEnabled");
        }

        //NOTE: Not bulletproof since we have no way of knowing about FittingSideChanges in here ...
        private void MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged(object sender, EventArgs e)
        {
            // An environment change can turn the current memory into Music, which changes
            // IsEnabled; FTEnabled is re-evaluated with it.
            OnPropertyChanged("IsEnabled");
            OnPropertyChanged("FTEnabled");
        }

        /// <summary>
        /// Passed as the per-side factory callback to RefreshAdjustmentViewModel. A side without
        /// frequency translation support returns null and gets no adjustment.
        /// </summary>
        private AdjustmentInfo<bool> GetEnabledAdjustment(IFittingInstrument fi)
        {
            if (InstrumentSupportsFT(fi))
            {
                // The preset index is fixed into the proxy, so the proxy's candidacy check later
                // uses this preset even after the memory changes.
                var presetIndex = fi.CurrentPresetIndex;
                if (_fTEnabledProxies[fi.Side] != null)
                {
                    var oldProxy = _fTEnabledProxies[fi.Side];
                    DetachFromProxyEvents(oldProxy);
                    oldProxy.Dispose();
                }

                // Wraps the preset's IsFrequencyTranslationEnabled adjustment so position and
                // enabled changes reach this view model through the proxy events.
                var newProxy = new NGFrequencyTranslationEnabledProxyAdjustment(GetFrequencyTranslationFeaturePreset(fi, presetIndex).IsFrequencyTranslationEnabled, fi, presetIndex);
                AttachToProxyEvents(newProxy);

                _fTEnabledProxies.SetValue(fi.Side, newProxy);

                // Undo text uses the enable/disable wording and session notes record a frequency
                // lowering change, both tied to the current preset.
                return AdjustmentFittingViewModel.CreateAdjustmentInfo(_fTEnabledProxies[fi.Side], fi.CurrentPresetIndex,
                    new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.UFFrequencyTranslation),
                                            false,
                                            UndoTextTypeOption.EnableDisable),
                    SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.FrequencyLowering, fi.CurrentPresetIndex), true);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Must stay paired with DetachFromProxyEvents; every proxy that gets disposed is detached
        /// first.
        /// </summary>
        private void AttachToProxyEvents(NGFrequencyTranslationEnabledProxyAdjustment proxy)
        {
            proxy.PositionChanged += Proxy_PositionChanged;
            proxy.EnabledChanged += newProxy_EnabledChanged;
        }

        private void DetachFromProxyEvents(NGFrequencyTranslationEnabledProxyAdjustment proxy)
        {
            proxy.PositionChanged -= Proxy_PositionChanged;
            proxy.EnabledChanged -= newProxy_EnabledChanged;
        }

        /// <summary>
        /// The proxy's enabled state feeds FTEnabled, so bindings re-read it.
        /// </summary>
        private void newProxy_EnabledChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("FTEnabled");
        }

        ///<summary>
        /// Intended to trigger a bunch of UI related updates ...
        /// </summary>
        private void Proxy_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            // Gain and translated range depend on whether translation is on, so their enabled
            // flags are refreshed on every position change, including re-enabling.
            OnPropertyChanged("FTGainEnabled");
            OnPropertyChanged("TranslatedRangeEnabled");

            // Prompts only when translation is turned off by a direct edit: not while loading
            // state, not while either side is in best fit, and not during undo or redo.
            if (!e.NewPosition
            && !e.IsDeserializing
            && !_isInBestFit.Any()
            && !_undoService.IsUndoInProcess
            && !_undoService.IsRedoInProcess)
            {
                // In a binaural view with a binaural change pending, the first side's callback
                // returns here until the synchronizer reaches its count, so one prompt follows
                // both sides' changes.
                if (CurrentSide == FittingSide.Binaural
                 && _expectedSideForFrequencyTranslationChange == FittingSide.Binaural
                 && !_synchronizer.CallCountReached())
                {
                    return; //Expected - we need to wait for both adjustments to fire
                }

                string message;
                // When the expected side equals SupportedSide the generic message is used;
                // otherwise the message names the single side, formatted with its plural side
                // string.
                if (_expectedSideForFrequencyTranslationChange == SupportedSide)
                {
                    message = UITranslator.GetString(ProFitStringKeys.PSFrequencyTranslationDisabledDuringBestFit);
                }
                else
                {
                    message = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.PSFrequencyTranslationDisabledDuringBestFitSingleSide), EnumToCatStringMapper.GetCommonSideString(_expectedSideForFrequencyTranslationChange, true, SideStringPluralOption.Plural));
                }

                // Cleared before the dialog opens, so a later change is not matched to this
                // pending one.
                _expectedSideForFrequencyTranslationChange = FittingSide.None; //clear for next time ...
                _synchronizer.Reset();

                //If we need to do something ...
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var result = SimpleCustomWpfMessageBox.Show(message, string.Empty, MessageBoxButtons.YesNo, CustomMessageBoxIcon.Warning, topMostDialogOwner: null);

                    // The result is a string, compared case-insensitively; only Yes starts a
                    // reduction best fit for the current side.
                    if (result.Equals(CustomMessageBoxResult.Yes, StringComparison.OrdinalIgnoreCase))
                    {
                        _bestFitProvider.DoBestFit(CurrentSide, BestFitMode.Reduction);
                    }
                }), DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Detaches and disposes each side's proxy and nulls the slot, so a later
        /// GetEnabledAdjustment starts without an old proxy.
        /// </summary>
        private void DisposeProxies()
        {
            NGFrequencyTranslationEnabledProxyAdjustment proxy = _fTEnabledProxies[FittingSide.Left];
            if (proxy != null)
            {
                DetachFromProxyEvents(proxy);
                proxy.Dispose();
                _fTEnabledProxies.Left = null;
            }

            proxy = _fTEnabledProxies[FittingSide.Right];
            if (proxy != null)
            {
                DetachFromProxyEvents(proxy);
                proxy.Dispose();
                _fTEnabledProxies.Right = null;
            }
        }

        /// <summary>
        /// Built by RefreshFTEnabledAdjustment; its child adjustments are what FTEnabled reads.
        /// </summary>
        private BinauralOptionAdjustmentCompositeViewModel _fTEnabledAdjustment;
        public BinauralOptionAdjustmentCompositeViewModel FTEnabledAdjustment
        {
            get
            {
                return _fTEnabledAdjustment;
            }

            set
            {
                SetProperty(ref _fTEnabledAdjustment, value);
            }
        }

        /// <summary>
        /// Reads IsBinauralSpeechInNoiseGainReductionEnabled for the current memory; a missing aid,
        /// feature, preset or adjustment gives false.
        /// </summary>
        public bool IsBnrEnabled(IFittingInstrument fi)
        {
            var adaptiveEnvironmentClassification = fi.VirtualHearingAid?.GetComponent<IAdvancedEnvironmentClassificationFeature>();
            return adaptiveEnvironmentClassification?.FeaturePresets[CurrentMemoryIndexProvider.CurrentMemoryIndex]?.IsBinauralSpeechInNoiseGainReductionEnabled?.Position ?? false;
        }

        /// <summary>
        /// Looks only at the first supported instrument. isOneAid is true only for a non-binaural
        /// view with a paired aid, and the method returns false only when isOneAid and IsBnrEnabled
        /// are both true. For example, a binaural view yields true, and a Left view with a paired
        /// aid and the setting on yields false.
        /// </summary>
        public bool IsBnrPreventingFTChange()
        {
            var fi = SupportedInstruments.First();
            var isWirelessPaired = fi.VirtualHearingAid.GetComponent<FittingConfigurationFeature>().WirelessConfiguration.IsAidPaired();
            var isOneAid = SupportedSide != FittingSide.Binaural && isWirelessPaired;

            return !isOneAid || !IsBnrEnabled(fi);
        }

        /// <summary>
        /// True only when IsBnrPreventingFTChange is true and a side included in CurrentSide has an
        /// enabled enable adjustment; Left is checked before Right, and a missing adjustment counts
        /// as disabled.
        /// </summary>
        public bool FTEnabled
        {
            get
            {
                if (IsBnrPreventingFTChange())
                {
                    if (CurrentSide.IsSideIncluded(FittingSide.Left) && FTEnabledAdjustment?.LeftAdjustment?.IsEnabled == true)
                    {
                        return true;
                    }

                    if (CurrentSide.IsSideIncluded(FittingSide.Right) && FTEnabledAdjustment?.RightAdjustment?.IsEnabled == true)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        private FTGainAdjustmentViewModel _gainAdjustmentViewModel;
        public FTGainAdjustmentViewModel GainAdjustmentViewModel
        {
            get
            {
                return _gainAdjustmentViewModel;
            }

            set
            {
                SetProperty(ref _gainAdjustmentViewModel, value);
            }
        }

        /// <summary>
        /// Same side test as FTGainEnabled but with no extra gate; a null view model or adjustment
        /// counts as disabled.
        /// </summary>
        public bool FTGainEnabled
        {
            get
            {
                if (CurrentSide.IsSideIncluded(FittingSide.Left) && GainAdjustmentViewModel?.LeftAdjustment?.IsEnabled == true)
                {
                    return true;
                }

                if (CurrentSide.IsSideIncluded(FittingSide.Right) && GainAdjustmentViewModel?.RightAdjustment?.IsEnabled == true)
                {
                    return true;
                }

                return false;
            }
        }
      

        private FrequencyTranslationBandwidthViewModel _translatedRangeViewModel;
        public FrequencyTranslationBandwidthViewModel TranslatedRangeViewModel
        {
            get
            {
                return _translatedRangeViewModel;
            }

            set
            {
                SetProperty(ref _translatedRangeViewModel, value);
            }
        }

        /// <summary>
        /// In a binaural view either side's enabled range is enough; with || the right side is not
        /// read once the left side already qualifies.
        /// </summary>
        public bool TranslatedRangeEnabled
        {
            get
            {
                return (CurrentSide.IsSideIncluded(FittingSide.Left) && TranslatedRangeViewModel.LeftAdjustment.IsEnabled)
                    || (CurrentSide.IsSideIncluded(FittingSide.Right) && TranslatedRangeViewModel.RightAdjustment.IsEnabled);
            }
        }

        /// <summary>
        /// Events are subscribed per supported instrument before base.SetActive runs, and IsEnabled
        /// is raised so bindings read the current memory.
        /// </summary>
        protected override void SetActive()
        {
            foreach (var instrument in SupportedInstruments)
            {
                instrument.FittingDataChanged += FrequencyTranslationViewModel_FittingDataChanged;
                instrument.BestFitter.BestFitStarting += BestFitter_BestFitStarting;
                instrument.BestFitter.BestFitComplete += BestFitter_BestFitComplete;
            }

            MemoryEnvironmentProvider.CurrentMemoryEnvironmentChanged += MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged;
            OnPropertyChanged("IsEnabled");

            base.SetActive();
        }

        /// <summary>
        /// Mirrors SetActive, then clears every piece of per-activation state. The instance is
        /// shared and reused, so a best-fit flag or expected side left set would change the next
        /// activation's prompt behaviour.
        /// </summary>
        protected override void SetInactive()
        {
            foreach (var instrument in SupportedInstruments)
            {
                instrument.FittingDataChanged -= FrequencyTranslationViewModel_FittingDataChanged;
                instrument.BestFitter.BestFitStarting -= BestFitter_BestFitStarting;
                instrument.BestFitter.BestFitComplete -= BestFitter_BestFitComplete;
            }
            MemoryEnvironmentProvider.CurrentMemoryEnvironmentChanged -= MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged;
            SubscribeUnsubscribeFTEnabledComposite(false);
            _ftRightGraphViewModel = null;
            _ftLeftGraphViewModel = null;
            DisposeProxies();
            _isInBestFit.SetValues(false, false);
            _expectedSideForFrequencyTranslationChange = FittingSide.None;
            _synchronizer.Reset();

            base.SetInactive();
        }

        private void FrequencyTranslationViewModel_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            // Only preset changes matter, because IsEnabled and FTEnabled both read the current
            // memory.
            if (e.CurrentPresetChanged)
            {
                OnPropertyChanged("IsEnabled");
                OnPropertyChanged("FTEnabled");
            }
        }

        /// <summary>
        /// Indexed by the instrument's side; this clears the flag that BestFitter_BestFitStarting
        /// set.
        /// </summary>
        private void BestFitter_BestFitComplete(object sender, BestFitCompleteEventArgs e)
        {
            _isInBestFit[e.FittingInstrument.Side] = false;
        }

        private void BestFitter_BestFitStarting(object sender, BestFitStartingEventArgs e)
        {
            _isInBestFit[e.FittingInstrument.Side] = true;
        }

        /// <summary>
        /// The setter pushes the current SInputIsShowing onto the new graph; it raises no property
        /// change.
        /// </summary>
        private FittingGraphs.FittingGraphViewModel _ftLeftGraphViewModel;
        public FittingGraphs.FittingGraphViewModel FtLeftGraphViewModel
        {
            get
            {
                return _ftLeftGraphViewModel;
            }
            set
            {
                _ftLeftGraphViewModel = value;
                UpdateSInputOnGraphs();
            }

        }

        private FittingGraphs.FittingGraphViewModel _ftRightGraphViewModel;
        public FittingGraphs.FittingGraphViewModel FtRightGraphViewModel
        {
            get
            {
                return _ftRightGraphViewModel;
            }
            set
            {
                _ftRightGraphViewModel = value;
                UpdateSInputOnGraphs();
            }
        }
        /// <summary>
        /// The setter raises no change notification and only applies visibility to whichever graphs
        /// are currently set; a graph assigned later picks it up in its own setter.
        /// </summary>
        private bool _sInputIsShowing;
        public bool SInputIsShowing
        {
            get
            {
                return _sInputIsShowing;
            }

            set
            {
                _sInputIsShowing = value;
                UpdateSInputOnGraphs();
            }
        }

        /// <summary>
        /// A null graph is skipped, so the order in which graphs and the flag are assigned does not
        /// matter.
        /// </summary>
        private void UpdateSInputOnGraphs()
        {
            if (FtRightGraphViewModel != null)
            {
                FtRightGraphViewModel.FrequencyTranslationCurves.IsInputSCurveVisible = SInputIsShowing;
            }

            if (FtLeftGraphViewModel != null)
            {
                FtLeftGraphViewModel.FrequencyTranslationCurves.IsInputSCurveVisible = SInputIsShowing;
            }
        }
        #endregion


        #region AdjustmentBaseOverrides

        /// <summary>
        /// A null instrument or null virtual aid gives false instead of throwing.
        /// </summary>
        internal static bool InstrumentSupportsFT(IFittingInstrument fi)
        {
            return fi?.VirtualHearingAid?.IsComponentSupported<IFrequencyTranslationFeature>() ?? false;
        }

        /// <summary>
        /// Returns null for a negative index, a missing virtual aid, or an index not listed in the
        /// feature's preset indexes.
        /// </summary>
        private IFrequencyTranslationFeaturePreset GetFrequencyTranslationFeaturePreset(IFittingInstrument fittingInstrument, int presetIndex)
        {
            IFrequencyTranslationFeaturePreset featurePreset = null;

            if (presetIndex >= 0 && fittingInstrument.VirtualHearingAid != null)
            {
                IFrequencyTranslationFeature FTFeature = fittingInstrument.VirtualHearingAid.GetComponent<IFrequencyTranslationFeature>();
                if (FTFeature.FeaturePresets.PresetIndexes.Contains(presetIndex))
                {
                    featurePreset = FTFeature?.FeaturePresets[presetIndex];
                }
            }

            return featurePreset;
        }
        /// <summary>
        /// Chooses one visible state. Supports that differ in a binaural view show the
        /// incompatibility message. For a single side, that side's not-available message shows only
        /// when its own aid lacks support. For example, left supported and right not with
        /// CurrentSide Right shows the right message, but CurrentSide Left shows the main panel.
        /// Equal support on both sides, including none, shows the main panel.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            bool rightSideSupportsFT = InstrumentSupportsFT(RightFI);
            bool leftSideSupportsFT = InstrumentSupportsFT(LeftFI);

            if (rightSideSupportsFT != leftSideSupportsFT)
            {
                if (this.CurrentSide == FittingSide.Binaural)
                {
                    this.CircuitsIncompatibleMsgVisible = true;
                    this.RightAidNotAvailableMsgVisible = false;
                    this.LeftAidNotAvailableMsgVisible = false;
                    this.MainPanelVisible = false;
                }
                else if ((this.CurrentSide == FittingSide.Left) && !leftSideSupportsFT)
                {
                    this.LeftAidNotAvailableMsgVisible = true;
                    this.RightAidNotAvailableMsgVisible = false;
                    this.CircuitsIncompatibleMsgVisible = false;
                    this.MainPanelVisible = false;
                }
                else if ((this.CurrentSide == FittingSide.Right) && !rightSideSupportsFT)
                {
                    this.RightAidNotAvailableMsgVisible = true;
                    this.LeftAidNotAvailableMsgVisible = false;
                    this.CircuitsIncompatibleMsgVisible = false;
                    this.MainPanelVisible = false;
                }
                else
                {
                    this.RightAidNotAvailableMsgVisible = false;
                    this.LeftAidNotAvailableMsgVisible = false;
                    this.CircuitsIncompatibleMsgVisible = false;
                    this.MainPanelVisible = true;
                }
            }
            else
            {
                this.RightAidNotAvailableMsgVisible = false;
                this.LeftAidNotAvailableMsgVisible = false;
                this.CircuitsIncompatibleMsgVisible = false;
                this.MainPanelVisible = true;
            }

            // The enable composite is rebuilt on every refresh, active or not, before the gain and
            // range view models.
            RefreshFTEnabledAdjustment();

            // Gain and range view models are disposed on each refresh and recreated only while
            // active, so an inactive view holds neither.
            if (GainAdjustmentViewModel != null)
            {
                GainAdjustmentViewModel.Dispose();
                GainAdjustmentViewModel = null;
            }

            if (TranslatedRangeViewModel != null)
            {
                TranslatedRangeViewModel.Dispose();
                TranslatedRangeViewModel = null;
            }

            if (IsActive)
            {
                // Built for the current memory and side, and each is followed by its enabled-flag
                // notification so bindings see the new instance.
                GainAdjustmentViewModel = FTGainAdjustmentViewModel.CreateVM(LeftFI, RightFI, CurrentMemoryIndexProvider.CurrentMemoryIndex, CurrentSide, EventTransactionManager);
                OnPropertyChanged("FTGainEnabled");
                TranslatedRangeViewModel = new FrequencyTranslationBandwidthViewModel(this.Instruments, CurrentMemoryIndexProvider.CurrentMemoryIndex, CurrentSide);
                OnPropertyChanged("TranslatedRangeEnabled");

                OnPropertyChanged("FTEnabled");
            }

            // Base refresh runs last, after this view's own adjustments exist.
            base.RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// Unsubscribes from the old composite's children before it is replaced and subscribes to
        /// the new ones, so each IsEnabled handler is attached to exactly one live composite.
        /// </summary>
        public BinauralOptionAdjustmentCompositeViewModel RefreshFTEnabledAdjustment()
        {
            SubscribeUnsubscribeFTEnabledComposite(false);
            var oldViewModel = FTEnabledAdjustment;

            // CaptureExpectedSideForFrequencyTranslation is installed as CancelPositionChangeFunc;
            // it only records state and returns false on every path.
            var optionAdjustmentViewModelFactory = new FrequencyTranslationEnableOptionAdjustmentViewModelFactory(PromptForFrequencyLoweringSettingConflict)
            {
                DesiredPositions = new[] { true, false },
                CancelPositionChangeFunc = CaptureExpectedSideForFrequencyTranslation
            };
            FTEnabledAdjustment = RefreshAdjustmentViewModel(oldViewModel, optionAdjustmentViewModelFactory, GetEnabledAdjustment);
            SubscribeUnsubscribeFTEnabledComposite(true);
            return FTEnabledAdjustment;
        }

        /// <summary>
        /// Records a side only for a change to off at the current memory; any other change leaves
        /// the expected side at None.
        /// </summary>
        private bool CaptureExpectedSideForFrequencyTranslation(FittingSide side, bool newPosition, int? presetIndex)
        {
            _expectedSideForFrequencyTranslationChange = FittingSide.None; //clear - would have been set by another aid ...

            if (newPosition == false && presetIndex == CurrentMemoryIndexProvider.CurrentMemoryIndex)
            {
                if (CurrentSide == FittingSide.Binaural)
                {
                    // In a binaural view the changing side comes from GetTrueSide over the
                    // instruments whose stored position differs from the new one, that is, those
                    // where translation is currently on.
                    var changingSide = SupportedInstruments.GetTrueSide(fi => fi.VirtualHearingAid.GetComponent<IFrequencyTranslationFeature>().
                        FeaturePresets[CurrentMemoryIndexProvider.CurrentMemoryIndex].IsFrequencyTranslationEnabled.Position != newPosition);

                    _expectedSideForFrequencyTranslationChange = changingSide;
                }
                else
                {
                    // In a single-side view the side passed in is recorded unchanged.
                    _expectedSideForFrequencyTranslationChange = side;
                }
            }

            return false;
        }

        private void FTEnabledAdjustment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the children's IsEnabled changes affect FTEnabled; other property changes are
            // ignored.
            if (e.PropertyName == nameof(OptionAdjustmentViewModel<bool>.IsEnabled))
            {
                OnPropertyChanged("FTEnabled");
            }
        }

        /// <summary>
        /// Casts each child to OptionAdjustmentViewModel&lt;bool&gt;; a child of another type would
        /// throw InvalidCastException here.
        /// </summary>
        private void SubscribeUnsubscribeFTEnabledComposite(bool subscribe)
        {
            if (FTEnabledAdjustment?.LeftAdjustment != null)
            {
                if (subscribe == true)
                {
                    ((OptionAdjustmentViewModel<bool>)FTEnabledAdjustment.LeftAdjustment).PropertyChanged += FTEnabledAdjustment_PropertyChanged;
                }
                else
                {
                    ((OptionAdjustmentViewModel<bool>)FTEnabledAdjustment.LeftAdjustment).PropertyChanged -= FTEnabledAdjustment_PropertyChanged;
                }
            }

            if (FTEnabledAdjustment?.RightAdjustment != null)
            {
                if (subscribe == true)
                {
                    ((OptionAdjustmentViewModel<bool>)FTEnabledAdjustment.RightAdjustment).PropertyChanged += FTEnabledAdjustment_PropertyChanged;
                }
                else
                {
                    ((OptionAdjustmentViewModel<bool>)FTEnabledAdjustment.RightAdjustment).PropertyChanged -= FTEnabledAdjustment_PropertyChanged;
                }
            }
        }

        #endregion
        /// <summary>
        /// Proxy over one preset's enable adjustment. The getter passes through, while the setter
        /// writes first and, when enabling, checks the paired audiogram candidacy for the stored
        /// preset.
        /// </summary>
        public class NGFrequencyTranslationEnabledProxyAdjustment : FittingAdjustmentProxy<bool>
        {
            private readonly IFittingInstrument _fittingInstrument;
            /// <summary>
            /// The -1 default is always overwritten by the constructor.
            /// </summary>
            private readonly int _presetIndex = -1;

            public NGFrequencyTranslationEnabledProxyAdjustment(IAdjustment<bool> adjustment, IFittingInstrument fittingInstrument, int presetIndex) : base(adjustment)
            {
                _fittingInstrument = fittingInstrument;
                _presetIndex = presetIndex;
            }

            public override bool Position
            {
                get
                {
                    return base.Position;
                }

                set
                {
                    base.Position = value;

                    if (value == true)
                    {
                        // Defaults to Candidate, so a missing virtual aid or modeling service
                        // never triggers tracking.
                        var candidacy = FrequencyTranslationAudiogramCandidacy.Candidate;
                        var vha = _fittingInstrument?.VirtualHearingAid;

                        if (vha != null)
                        {
                            var ftModelingService = vha.GetComponent<IFrequencyTranslationModelingService>();
                            if (ftModelingService != null)
                            {
                                candidacy = ftModelingService.GetThePairedFrequencyTranslationCandidacy(_presetIndex);
                            }
                        }

                        // Only a NotCandidate result is tracked, and only when the new position is
                        // true.
                        if (candidacy == FrequencyTranslationAudiogramCandidacy.NotCandidate)
                        {
                            TrackData.TrackFrequencyTranslationEnabledForUnqualifiedAudiogram();
                        }
                    }
                }
            }
        }

    }
}
