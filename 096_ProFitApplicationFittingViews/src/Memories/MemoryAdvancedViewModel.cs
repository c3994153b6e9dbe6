/*
 * Drives an advanced memories page for one or two hearing instruments. It builds adjustment view
 * models for telephone release time, the rotation toggles and one link toggle per visible memory.
 * It also fills the source and target lists used by copy and move memory commands. SetActive
 * subscribes to linking, environment and cloud-preset events, each of which calls
 * RefreshAdjustmentViewModels to rebuild everything, and SetInactive removes those handlers. Copy
 * and move run inside an undoable event transaction. Errors are collected in one shared error
 * definition, which cancels the transaction and is shown once at the end. The
 * IsCopyingOrMovingMemories flag blocks both commands while an operation is running.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using PRINOZO.Fitting.Services;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.PresetMovement;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using PRINOZO.VirtualFitting.Services.PresetMovement.Implementation;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.RemoteProgramming.Args;
using Zenrovio.Shared.Framework.MVVM;
using ProFitStringEnums;

#endregion

namespace ProFit.Application.FittingViews.Memories
{
    /// <summary>
    /// MEF non-shared creation policy gives each import its own instance, so selection and
    /// collection state is never shared between views.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MemoryAdvancedViewModel : SupportedSideAdjustmentFittingViewModel
    {
        #region fields

        /// <summary>
        /// Used only at the end of PerformCopyOrMoveMemory to show the collected copy/move error.
        /// </summary>
        private readonly IDisplayServices _displayServices;
        /// <summary>
        /// Null means no error. PerformCopyOrMoveMemory resets it at the start of every run,
        /// SetErrorMapping creates it on the first error, and a non-null value both cancels the
        /// transaction and triggers the error display.
        /// </summary>
        private AdjustmentErrorDefinition _copyMoveErrorMapping;
        private bool _isCopyingOrMovingMemories;
        /// <summary>
        /// Writers must take this lock before changing MemoryLinkAdjustmentContexts, because WPF
        /// binding was told to synchronize on it.
        /// </summary>
        private readonly object _memoryLinkAdjustmentContextsLock = new object();
        /// <summary>
        /// One lock guards both copy/move lists, since they are always cleared and refilled
        /// together.
        /// </summary>
        private readonly object _copyMoveDataCollectionLock = new object();
        /// <summary>
        /// -1 means nothing is selected yet; the first active refresh sets the from index to 0 and
        /// the to index to 1.
        /// </summary>
        private int _copyMoveFromSelectedIndex = -1;
        private int _copyMoveToSelectedIndex = -1;
        /// <summary>
        /// Both commands are re-queried through FireCanExecuteChanged whenever the selection, the
        /// busy flag or the refreshed preset lists change.
        /// </summary>
        public DelegateCommand _copyMemoryCommand;
        public DelegateCommand _moveMemoryCommand;
        #endregion


        #region constructor

        [ImportingConstructor]
        public MemoryAdvancedViewModel(IDisplayServices displayServices, IFittingViewModelContext context)
            : base(context)
        {
            _displayServices = displayServices;
            // Fails at construction when no display service is supplied, because copy/move errors
            // would have nowhere to be shown.
            if (_displayServices == null)
            {
                throw new ArgumentNullException("The 'IDisplayServices' service must be implemented by the serviceProvider passed.");
            }
            
            // Setup commands
            _copyMemoryCommand = new DelegateCommand(ExecuteCopyMemory, CanExecuteCopyMemory);
            // Copy and move have separate predicates because they accept different preset sets and
            // index limits.
            _moveMemoryCommand = new DelegateCommand(ExecuteMoveMemory, CanExecuteMoveMemory);

            // The source list holds a label plus a custom flag so the custom memory can be offered
            // as a source; the target list holds only numbered labels.
            CopyMoveDataSource = new ObservableCollection<CopyMovePresetSource>();
            CopyMoveDataTarget = new ObservableCollection<string>();

            MemoryLinkAdjustmentContexts = new ObservableCollection<BinauralBooleanAdjustmentCompositeViewModel>();

            // Lets WPF bind to these collections while they change on another thread, provided
            // every writer holds the same lock object, which is why each Clear and Add below is
            // locked.
            BindingOperations.EnableCollectionSynchronization(MemoryLinkAdjustmentContexts, _memoryLinkAdjustmentContextsLock);
            BindingOperations.EnableCollectionSynchronization(CopyMoveDataSource, _copyMoveDataCollectionLock);
            BindingOperations.EnableCollectionSynchronization(CopyMoveDataTarget, _copyMoveDataCollectionLock);
        }

        #endregion

        #region public overrides

        /// <summary>
        /// Hooks every change that alters which memories exist, how they link or what their
        /// tooltips say, so that each change triggers a full rebuild. SetInactive must remove
        /// exactly these handlers.
        /// </summary>
        protected override void SetActive()
        {
            foreach (IFittingInstrument fittingInstrument in FeatureSupportedInstruments)
            {
                IPresetLinkingFeature presetLinkingFeature = fittingInstrument.VirtualHearingAid.GetComponent<IPresetLinkingFeature>();
                // Switching one-way linking changes the linking style, the link images and the
                // alert icon, so it is handled separately from the per-memory link flags.
                presetLinkingFeature.IsOneWayPresetLinkingActive.PositionChanged += IsOneWayPresetLinkingActive_PositionChanged;

                foreach (IPresetLinkingFeaturePreset presetLinkingFeaturePreset in presetLinkingFeature.FeaturePresets)
                {
                    presetLinkingFeaturePreset.IsPresetLinked.PositionChanged += IsPresetLinked_PositionChanged;
                }

                // Environment changes matter because GetLinkAlertToolTip reads the environment
                // presets.
                foreach (IEnvironmentsFeaturePreset environmentPreset in PresetUtils.GetEnvironmentsFeature(fittingInstrument.VirtualHearingAid).FeaturePresets)
                {
                    environmentPreset.Environment.PositionChanged += Environment_PositionChanged;
                }
            }

            // A static singleton event holds a reference to this instance until SetInactive
            // unsubscribes.
            AppController.Instance.CloudPresetsManager.CustomPresetLoadedIntoCurrentInstrument += CloudPresetsManagerOnCustomPresetLoadedIntoCurrentInstrument;

            // MemoryLinkingStyle is computed from the current instrument rather than stored, so it
            // is announced again on every activation.
            OnPropertyChanged(nameof(MemoryLinkingStyle));

            base.SetActive();
        }

        /// <summary>
        /// Loading a custom preset changes whether index 4 is appended to the visible lists, so the
        /// whole page is rebuilt.
        /// </summary>
        private void CloudPresetsManagerOnCustomPresetLoadedIntoCurrentInstrument(object sender, EventArgs e)
        {
            RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// Walks the same instruments and presets as SetActive and removes each handler with -=.
        /// </summary>
        protected override void SetInactive()
        {
            foreach (IFittingInstrument fittingInstrument in FeatureSupportedInstruments)
            {
                IPresetLinkingFeature presetLinkingFeature = fittingInstrument.VirtualHearingAid.GetComponent<IPresetLinkingFeature>();
                presetLinkingFeature.IsOneWayPresetLinkingActive.PositionChanged -= IsOneWayPresetLinkingActive_PositionChanged;
                
                foreach (IPresetLinkingFeaturePreset presetLinkingFeaturePreset in presetLinkingFeature.FeaturePresets)
                {
                    presetLinkingFeaturePreset.IsPresetLinked.PositionChanged -= IsPresetLinked_PositionChanged;
                }

                foreach (IEnvironmentsFeaturePreset environmentPreset in PresetUtils.GetEnvironmentsFeature(fittingInstrument.VirtualHearingAid).FeaturePresets)
                {
                    environmentPreset.Environment.PositionChanged -= Environment_PositionChanged;
                }
            }

            AppController.Instance.CloudPresetsManager.CustomPresetLoadedIntoCurrentInstrument -= CloudPresetsManagerOnCustomPresetLoadedIntoCurrentInstrument;

            base.SetInactive();
        }

        /// <summary>
        /// Rebuilds every adjustment view model. The single-value ones are refreshed in place,
        /// while the link rows and copy/move lists are discarded and recreated. Afterwards the
        /// commands are re-queried and each computed property is announced.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            TelephoneReleaseAdjustmentContext = RefreshAdjustmentViewModel(
                TelephoneReleaseAdjustmentContext,
                new OptionAdjustmentViewModelFactory<TelephoneReleaseTime>(BinauralEnablingMode.OR) { ChoiceToolTipSource = ToolTipSource.UseBaseTooltipForAllChoices },
                GetTelephoneReleaseAdjustment);

            // The flag is true only while the last-memory rotation view model is created. The
            // finally block clears it even if creation throws, so later factories use the default
            // side behaviour.
            try
            {
                UseCurrentSideWhenCreatingBinauralAdjustmentViewModel = true;

                IncludeLastMemoryInRotationAdjustmentContext = RefreshAdjustmentViewModel(
                    IncludeLastMemoryInRotationAdjustmentContext,
                    new BooleanAdjustmentViewModelFactory(BinauralIsSelectedMode.OR) { Name = UITranslator.GetString(ProFitStringKeys.MEMORY_ADVANCED_INCLUDE_LAST_MEMORY_IN_ROTATION) },
                    GetIncludeLastMemoryInRotationAdjustment);
            }
            finally
            {
                UseCurrentSideWhenCreatingBinauralAdjustmentViewModel = false;
            }

            IncludeCustomMemoryInRotationAdjustmentContext = RefreshAdjustmentViewModel(
                    IncludeCustomMemoryInRotationAdjustmentContext,
                    new BooleanAdjustmentViewModelFactory(BinauralIsSelectedMode.OR) { Name = UITranslator.GetString(ProFitStringKeys.MEMORY_ADVANCED_INCLUDE_CUSTOM_MEMORY_IN_ROTATION) },
                    GetIncludeCustomMemoryInRotationAdjustment);

            // A null context means there is nothing to adjust. The image is suppressed unless both
            // sides are being fitted.
            if (IncludeCustomMemoryInRotationAdjustmentContext != null)
            {
                IncludeCustomMemoryInRotationAdjustmentContext.NeverShowImage = !(CurrentSide == FittingSide.Binaural);
            }

            // Every refresh creates new link rows, so the old ones are disposed first and then
            // removed under the collection lock.
            foreach (BinauralBooleanAdjustmentCompositeViewModel memoryLinkAdjustmentContext in MemoryLinkAdjustmentContexts)
            {
                DisposeAdjustmentViewModel(memoryLinkAdjustmentContext);
            }

            lock (_memoryLinkAdjustmentContextsLock)
            {
                MemoryLinkAdjustmentContexts.Clear();
            }
            
            // While inactive, the link list stays empty and the copy/move lists keep their
            // previous contents. Only an active page rebuilds them.
            if (IsActive)
            {
                lock (_copyMoveDataCollectionLock)
                {
                    CopyMoveDataSource.Clear();
                    CopyMoveDataTarget.Clear();
                }

                // A side that is not included in CurrentSide is passed as null, so only the fitted
                // sides contribute indices.
                List<int> visiblePresetIndices = PresetUtils.GetVisiblePresetIndicesForAllInstruments(CurrentSide.IsSideIncluded(FittingSide.Left) ? LeftFI.VirtualHearingAid : null, CurrentSide.IsSideIncluded(FittingSide.Right) ? RightFI.VirtualHearingAid : null).ToList(); 
                List<int> basePresetIndices = PresetUtils.GetBasePresetIndicesForAllInstruments(CurrentSide.IsSideIncluded(FittingSide.Left) ? LeftFI.VirtualHearingAid : null, CurrentSide.IsSideIncluded(FittingSide.Right) ? RightFI.VirtualHearingAid : null).ToList();

                // One current instrument is used to decide, for every index, whether that index is
                // the custom preset.
                IVirtualHearingAid vha = GetACurrentFittingInstrument().VirtualHearingAid;

                // Index 4 is appended to both lists whenever a custom preset is loaded, so it gets
                // a link row and can become a copy/move source.
                if (GetACurrentFittingInstrument().IsCustomPresetLoaded())
                {
                    visiblePresetIndices.Add(4);
                    basePresetIndices.Add(4);
                }

                try
                {
                    UseCurrentSideWhenCreatingBinauralAdjustmentViewModel = true;

                    foreach (int visiblePresetIndex in visiblePresetIndices)
                    {
                        bool isCustomPreset = PresetUtils.IsCustomPreset(vha, visiblePresetIndex);

                        lock (_copyMoveDataCollectionLock)
                        {
                            // Add memory to dest and src collections only if it's editable
                            if (basePresetIndices.Contains(visiblePresetIndex))
                            {
                                // The custom memory goes only into the source list, under its
                                // translated name and flagged true. Other memories go into both
                                // lists with 1-based labels, so preset index 0 is shown as "1".
                                if (isCustomPreset)
                                {
                                    CopyMoveDataSource.Add(new CopyMovePresetSource(UITranslator.GetString(ProFitStringKeys.INSTRUMENT_NAME_PRESET_4), true));
                                }
                                else
                                {
                                    CopyMoveDataSource.Add(new CopyMovePresetSource((visiblePresetIndex + 1).ToString(CultureInfo.InvariantCulture), false));

                                    CopyMoveDataTarget.Add((visiblePresetIndex + 1).ToString(CultureInfo.InvariantCulture));
                                }
                            }
                        }

                        // A new row is created for each index, with no previous view model to
                        // reuse. Its name is the 1-based number, or the ☁ glyph for the custom
                        // preset, and its getter is bound to this index through
                        // NGCreateGetAdjustmentCallback.
                        BinauralBooleanAdjustmentCompositeViewModel viewModel = base.RefreshAdjustmentViewModel((BinauralBooleanAdjustmentCompositeViewModel)null,
                        new PresetLinkingAdjustmentViewModelFactory() { Name = isCustomPreset ? "☁" : (visiblePresetIndex + 1).ToString(CultureInfo.InvariantCulture),
							GetToolTip = (adjustmentInfo, side) => GetLinkAlertToolTip(adjustmentInfo, side)},
                        NGCreateGetAdjustmentCallback(GetPresetLinkAdjustment, visiblePresetIndex));

                        viewModel.ShowImageWhenSingleSide = true;

                        // When one-way linking is active on the current instrument, every row
                        // hides its link image.
                        if (GetACurrentFittingInstrument().VirtualHearingAid.GetComponent<IPresetLinkingFeature>().IsOneWayPresetLinkingActive.Position)
                        {
                            viewModel.NeverShowImage = true;
                        }

                        lock (_memoryLinkAdjustmentContextsLock)
                        {
                            MemoryLinkAdjustmentContexts.Add(viewModel);
                        }

                        // Raised once per row, so the icon state is re-read after each row is
                        // added.
                        OnPropertyChanged(nameof(HideAlertIcon));
                    }
                }
                finally
                {
                    UseCurrentSideWhenCreatingBinauralAdjustmentViewModel = false;
                }

                // Selects the first two entries as the default from and to choices; the setters
                // re-query the commands only if a value actually changed.
                CopyMoveFromSelectedIndex = 0;
                CopyMoveToSelectedIndex = 1;
            }

            // Runs even when the page is inactive, so command availability follows the refreshed
            // state.
            _copyMemoryCommand.FireCanExecuteChanged();
            _moveMemoryCommand.FireCanExecuteChanged();

            OnPropertyChanged(nameof(TelephoneReleaseAdjustmentExists));
            OnPropertyChanged(nameof(RightTelephoneReleaseAdjustmentExists));
            OnPropertyChanged(nameof(LeftTelephoneReleaseAdjustmentExists));
            OnPropertyChanged(nameof(TelephoneReleaseAdjustmentContext));
            OnPropertyChanged(nameof(IncludeLastMemoryInRotationAdjustmentContext));
            OnPropertyChanged(nameof(IncludeCustomMemoryInRotationAdjustmentContext));
            OnPropertyChanged(nameof(EnableMemoryPushAndHoldAdjustmentContext));
            OnPropertyChanged(nameof(CircuitsAreDifferent));
            OnPropertyChanged(nameof(IsSingleMemory));
            OnPropertyChanged(nameof(CantFit));
            
            // The base refresh runs last, after every context and list of this page has been
            // rebuilt.
            base.RefreshAdjustmentViewModels();
        }

        #endregion

        #region adjustment creation

        /// <summary>
        /// Adapts a getter that takes a preset index to the instrument-only GetAdjustment signature
        /// by capturing presetIndex in the closure, so each link row reads its own preset.
        /// </summary>
        private GetAdjustment NGCreateGetAdjustmentCallback(GetPresetAdjustment<bool> getAdjustmentWitPresetIndex, int presetIndex)
        {
            return fi => getAdjustmentWitPresetIndex(fi, presetIndex);
        }

        /// <summary>
        /// Returns null when the instrument has no preset-linking feature or when the preset's link
        /// flag is not an IAdjustment&lt;bool&gt;. Callers treat null as nothing to adjust on that
        /// side.
        /// </summary>
        private AdjustmentInfo<bool> GetPresetLinkAdjustment(IFittingInstrument fi, int presetIndex)
        {
            IAdjustment<bool> isPresetLinkedAdjustment =
                fi.VirtualHearingAid.GetComponent<IPresetLinkingFeature>()?.FeaturePresets[presetIndex].IsPresetLinked
                as IAdjustment<bool>;

            if (isPresetLinkedAdjustment == null)
            {
                return null;
            }
            
            return new AdjustmentInfo<bool>(
                isPresetLinkedAdjustment,
                presetIndex,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.MEMORY_ADVANCED_MEMORY_LINK_UNDO_TEXT), false, UndoTextTypeOption.UseBaseText),
                true);
        }

        /// <summary>
        /// The checks run in a fixed order. A missing environment preset or a linkable memory gives
        /// no tooltip. Otherwise the custom-memory text is chosen before the one-way text, and the
        /// two-way text is the fallback.
        /// </summary>
        private string GetLinkAlertToolTip(AdjustmentInfo<bool> adjustmentInfo, FittingSide side)
        {
            IVirtualHearingAid vha = Instruments[side].VirtualHearingAid;
            if (vha.GetComponent<IEnvironmentsFeature>().FeaturePresets[adjustmentInfo.PresetIndex] == null)
            {
                return string.Empty;
            }

            // Reads false when the hearing aid is null.
            bool oneWayLinkingActive = vha?.GetComponent<IPresetLinkingFeature>().IsOneWayPresetLinkingActive.Position ?? false;

            if (PresetUtils.IsPresetLinkable(vha, adjustmentInfo.PresetIndex))
            {
                return String.Empty; // No alert if memory can be linked
            }
            if (PresetUtils.IsCustomPreset(vha, adjustmentInfo.PresetIndex))
            {
                return UITranslator.GetString(ProFitStringKeys.MEMORY_ADVANCED_CUSTOM_MEMORY_TOOLTIP); // Custom memory alert takes precedence over all
            }
            if (oneWayLinkingActive)
            {
                return UITranslator.GetString(ProFitStringKeys.MEMORY_ADVANCED_ONEWAY_LINKING_TOOLTIP); // Cannot link memory
            }
            
            return UITranslator.GetString(ProFitStringKeys.MEMORY_ADVANCED_TWOWAY_LINKING_TOOLTIP); // Singles don't match
        }


        /// <summary>
        /// The TelephoneReleaseAdjustmentExists properties rely on a null result here to mean that
        /// side has no telephone release adjustment.
        /// </summary>
        private AdjustmentInfo<TelephoneReleaseTime> GetTelephoneReleaseAdjustment(IFittingInstrument fi)
        {
            return AdjustmentFittingViewModel.CreateAdjustmentInfo(fi.VirtualHearingAid?.GetComponent<IAudioInputFeature>()?.TelephoneReleaseTime,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.MEMORY_ADVANCED_TELECOIL_RELEASE_TIME_TITLE)));
        }

        /// <summary>
        /// The session notes details tag changes to this flag so they appear in the session notes
        /// under the matching entry.
        /// </summary>
        private AdjustmentInfo<bool> GetIncludeLastMemoryInRotationAdjustment(IFittingInstrument fi)
        {
            return AdjustmentFittingViewModel.CreateAdjustmentInfo(fi.VirtualHearingAid?.GetComponent<IPresetEnabledFeature>().IsPresetFourInRotation,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.MEMORY_ADVANCED_INCLUDE_LAST_MEMORY_IN_ROTATION_UNDO_TEXT)),
                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.IncludeProgramFourInRotation));
        }

        private AdjustmentInfo<bool> GetIncludeCustomMemoryInRotationAdjustment(IFittingInstrument fi)
        {
            return AdjustmentFittingViewModel.CreateAdjustmentInfo(fi.VirtualHearingAid?.GetComponent<IPresetEnabledFeature>().IsCustomPresetInRotation,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.MEMORY_ADVANCED_INCLUDE_CUSTOM_MEMORY_IN_ROTATION_UNDO_TEXT)),
                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.IncludeCustomProgramInRotation));
        }

        #endregion


        #region public properties

        public bool TelephoneReleaseAdjustmentExists => LeftTelephoneReleaseAdjustmentExists || RightTelephoneReleaseAdjustmentExists;

        /// <summary>
        /// Builds a new adjustment info on every read just to test it for null; nothing is cached.
        /// </summary>
        public bool RightTelephoneReleaseAdjustmentExists => GetTelephoneReleaseAdjustment(RightFI) != null;

        public bool LeftTelephoneReleaseAdjustmentExists => GetTelephoneReleaseAdjustment(LeftFI) != null;

        /// <summary>
        /// Assigned only in RefreshAdjustmentViewModels, which raises its change notification.
        /// </summary>
        public BinauralOptionAdjustmentCompositeViewModel TelephoneReleaseAdjustmentContext { get; private set; }

        public BinauralBooleanAdjustmentCompositeViewModel IncludeLastMemoryInRotationAdjustmentContext { get; private set; }

        public BinauralBooleanAdjustmentCompositeViewModel IncludeCustomMemoryInRotationAdjustmentContext { get; private set; }

        public BinauralBooleanAdjustmentCompositeViewModel EnableMemoryPushAndHoldAdjustmentContext { get; private set; }

        /// <summary>
        /// The collection reference never changes; its contents are replaced under the lock on each
        /// refresh.
        /// </summary>
        public ObservableCollection<BinauralBooleanAdjustmentCompositeViewModel> MemoryLinkAdjustmentContexts { get; }

        public ObservableCollection<CopyMovePresetSource> CopyMoveDataSource { get; }

        public ObservableCollection<string> CopyMoveDataTarget { get; }

        /// <summary>
        /// The commands are re-queried only when SetProperty reports that the value actually
        /// changed, so setting the same index again does nothing.
        /// </summary>
        public int CopyMoveFromSelectedIndex
        {
            get
            {
                return _copyMoveFromSelectedIndex;
            }
            set
            {
                if (SetProperty(ref _copyMoveFromSelectedIndex, value))
                {
                    _copyMemoryCommand.FireCanExecuteChanged();
                    _moveMemoryCommand.FireCanExecuteChanged();
                }
            }
        }

        public int CopyMoveToSelectedIndex
        {
            get
            {
                return _copyMoveToSelectedIndex;
            }
            set
            {
                if (SetProperty(ref _copyMoveToSelectedIndex, value))
                {
                    _copyMemoryCommand.FireCanExecuteChanged();
                    _moveMemoryCommand.FireCanExecuteChanged();
                }
            }
        }

        public ICommand CopyMemoryCommand
        {
            get { return _copyMemoryCommand; }
        }

        public ICommand MoveMemoryCommand
        {
            get { return _moveMemoryCommand; }
        }

        /// <summary>
        /// Always false during remote fitting. Otherwise it is true if at least one instrument
        /// supports the preset movement service, and a null instrument or hearing aid counts as not
        /// supporting it.
        /// </summary>
        public bool CanCopyAndMoveMemory
        {
            get
            {
                if (IsRemoteFitting)
                {
                    return false;
                }

                return Instruments.Any(fi => fi?.VirtualHearingAid?.IsComponentSupported<IPresetMovementService>(false) == true);
            }
        }

        /// <summary>
        /// With one side fitted, only that instrument is tested. When binaural, both must have a
        /// single fitting preset; for example, left with 1 and right with 4 gives false.
        /// </summary>
        public bool IsSingleMemory
        {
            get
            {
                if (CurrentSide != FittingSide.Binaural)
                {
                    return InstrumentIsSinglePreset(Instruments[CurrentSide]);
                }
                
                return InstrumentIsSinglePreset(RightFI) && InstrumentIsSinglePreset(LeftFI);
            }
        }

        /// <summary>
        /// True only when binaural and exactly one side is single-preset. For example, right with 1
        /// preset and left with 4 gives true, while 4 and 4 gives false.
        /// </summary>
        public bool CircuitsAreDifferent
        {
            get
            {
                return (CurrentSide == FittingSide.Binaural)
                    && !(InstrumentIsSinglePreset(RightFI) == InstrumentIsSinglePreset(LeftFI));
            }
        }
        /// <summary>
        /// A null hearing aid compares null with 1, which yields false, so a missing instrument
        /// counts as not single-preset.
        /// </summary>
        private bool InstrumentIsSinglePreset(IFittingInstrument fi)
        {
            return fi.VirtualHearingAid?.PresetConfiguration.FittingPresets.Count == 1;
        }

        /// <summary>
        /// Either condition makes the page unable to fit memories.
        /// </summary>
        public bool CantFit
        {
            get
            {
                return CircuitsAreDifferent || IsSingleMemory;
            }
        }

        /// <summary>
        /// Only the current instrument is consulted, even when both sides are fitted.
        /// </summary>
        public MemoryLinkingStyle MemoryLinkingStyle
        {
            get
            {
                if (GetACurrentFittingInstrument().VirtualHearingAid.GetComponent<IPresetLinkingFeature>().IsOneWayPresetLinkingActive.Position)
                {
                    return MemoryLinkingStyle.OneWay;
                }

                return MemoryLinkingStyle.TwoWay;
            }
        }

        /// <summary>
        /// The icon is hidden only when one-way linking is on and no preset is linked.
        /// </summary>
        public bool HideAlertIcon
        {
            get
            {
                var linkingService = GetACurrentFittingInstrument().VirtualHearingAid.GetComponent<IPresetLinkingFeature>();
                return linkingService.IsOneWayPresetLinkingActive.Position && linkingService.GetLinkedPresetIndexes().Any() == false;
            }
        }
        #endregion

        #region commands

        /// <summary>
        /// Collects each single side on which the selected from and to indices are distinct and
        /// both editable. The selected indices are compared directly as preset indices; for
        /// example, from 0 and to 1 adds a side only if its editable presets contain both 0 and 1.
        /// </summary>
        private SideHelper GetCopySide()
        {
            SideHelper sideHelper = new SideHelper();

            foreach (Dormerex2Side dormerex2Side in CurrentSide.GetSingleDormerex2SideIterator())
            {
                List<int> editablePresets = GetInstrument(dormerex2Side).GetAllEditablePresets().ToList();
                if (CopyMoveFromSelectedIndex != CopyMoveToSelectedIndex
                 && editablePresets.Contains(CopyMoveFromSelectedIndex)
                 && editablePresets.Contains(CopyMoveToSelectedIndex))
                {
                    sideHelper.Add(dormerex2Side);
                }
            }

            return sideHelper;
        }

        /// <summary>
        /// Copy needs no running operation, at least one qualifying side, and a target below 4, so
        /// index 4 can be a source but never a target.
        /// </summary>
        private bool CanExecuteCopyMemory(object parameter)
        {
            return !IsCopyingOrMovingMemories
                && !GetCopySide().IsNone
                && CopyMoveToSelectedIndex < 4;
        }

        /// <summary>
        /// Marks the page busy and re-queries both commands before starting, so neither button can
        /// start a second operation.
        /// </summary>
        private void ExecuteCopyMemory(object parameter)
        {
            IsCopyingOrMovingMemories = true;

            _copyMemoryCommand.FireCanExecuteChanged();
            _moveMemoryCommand.FireCanExecuteChanged();

            DataTracking.TrackData.MemoriesAdvancedActionTaken("Copy");

            // The indices are copied into locals so the operation uses the values from the moment
            // the command ran, even if the selection changes during the call.
            int copyMoveFromSelectedIndex = CopyMoveFromSelectedIndex;
            int copyMoveToSelectedIndex = CopyMoveToSelectedIndex;

            try
            {
                PerformCopyOrMoveMemory(GetCopySide(),
                    ProFitStringKeys.MEMORY_ADVANCED_COPY_UNDO_TEXT,
                    (side, binauralSyncKey) =>
                    {
                        Instruments[side].VirtualHearingAid?.GetComponent<IPresetMovementService>()?.CopyTo(copyMoveFromSelectedIndex, copyMoveToSelectedIndex, binauralSyncKey);
                    },
                    copyMoveFromSelectedIndex,
                    copyMoveToSelectedIndex,
                    SessionAdjustmentCategory.PresetCopy);
            }
            finally
            {
                // The finally block clears the busy flag and re-enables the buttons even when the
                // operation throws.
                IsCopyingOrMovingMemories = false;

                _copyMemoryCommand.FireCanExecuteChanged();
                _moveMemoryCommand.FireCanExecuteChanged();
            }
        }

        /// <summary>
        /// If IsCopyingOrMovingMemories is true then we are in the middle of an operation and should not run over concurrently
        /// </summary>
        public bool IsCopyingOrMovingMemories
        {
            get
            {
                return _isCopyingOrMovingMemories;
            }
            set
            {
                SetProperty(ref _isCopyingOrMovingMemories, value);
            }
        }

        /// <summary>
        /// Works like GetCopySide but tests base memory indices instead of editable presets, so
        /// move may accept a narrower set of memories than copy.
        /// </summary>
        private SideHelper GetMoveSide()
        {
            SideHelper sideHelper = new SideHelper();

            foreach (Dormerex2Side dormerex2Side in CurrentSide.GetSingleDormerex2SideIterator())
            {
                List<int> baseMemoryIndices = PresetUtils.GetBaseMemoryIndicesForInstrument(GetInstrument(dormerex2Side).VirtualHearingAid).ToList();
                if (CopyMoveFromSelectedIndex != CopyMoveToSelectedIndex
                 && baseMemoryIndices.Contains(CopyMoveFromSelectedIndex)
                 && baseMemoryIndices.Contains(CopyMoveToSelectedIndex))
                {
                    sideHelper.Add(dormerex2Side);
                }
            }

            return sideHelper;
        }

        /// <summary>
        /// Unlike copy, move is also blocked during remote fitting and requires both indices to be
        /// below 4.
        /// </summary>
        private bool CanExecuteMoveMemory(object parameter)
        {
            return !IsRemoteFitting
                && !IsCopyingOrMovingMemories
                && !GetMoveSide().IsNone
                && CopyMoveFromSelectedIndex < 4
                && CopyMoveToSelectedIndex < 4;
        }

        /// <summary>
        /// Mirrors ExecuteCopyMemory, except that it calls MoveTo and uses the move-side rule.
        /// </summary>
        private void ExecuteMoveMemory(object parameter)
        {
            IsCopyingOrMovingMemories = true;

            _moveMemoryCommand.FireCanExecuteChanged();
            _copyMemoryCommand.FireCanExecuteChanged();

            DataTracking.TrackData.MemoriesAdvancedActionTaken("Move");

            int copyMoveFromSelectedIndex = CopyMoveFromSelectedIndex;
            int copyMoveToSelectedIndex = CopyMoveToSelectedIndex;

            try
            {
                PerformCopyOrMoveMemory(GetMoveSide(),
                    ProFitStringKeys.MEMORY_ADVANCED_MOVE_UNDO_TEXT,
                    (side, binauralSyncKey) =>
                    {
                        Instruments[side].VirtualHearingAid?.GetComponent<IPresetMovementService>()?.MoveTo(copyMoveFromSelectedIndex, copyMoveToSelectedIndex, binauralSyncKey);
                    },
                    copyMoveFromSelectedIndex,
                    copyMoveToSelectedIndex,
                    SessionAdjustmentCategory.PresetMove);
            }
            finally
            {
                IsCopyingOrMovingMemories = false;
                _moveMemoryCommand.FireCanExecuteChanged();
                _copyMemoryCommand.FireCanExecuteChanged();
            }
        }

        /// <summary>
        /// A missing hearing aid counts as not Bluetooth-to-mobile.
        /// </summary>
        private bool IsBluetoothToMobileDevice(IFittingInstrument instrument)
        {
            var vha = instrument.VirtualHearingAid;

            if (vha == null)
            {
                return false;
            }

            return FeatureUtils.IsBluetoothToMobileDevice(vha);
        }

        /// <summary>
        /// Runs the checks first, then the operation inside a transaction, then shows the error.
        /// Each check may record an error, and any recorded error skips the operation. An error
        /// raised during the operation marks the transaction for cancellation.
        /// </summary>
        private void PerformCopyOrMoveMemory(SideHelper copyMoveSide, ProFitStringKeys undoKey, Action<Dormerex2Side, Guid?> runMemoryOperation, int copyMoveFromSelectedIndex, int copyMoveToSelectedIndex, SessionAdjustmentCategory category)
        {
            _copyMoveErrorMapping = null;

            // The sibling check applies only when both sides are fitted and both instruments are
            // Bluetooth-to-mobile devices.
            bool isDestinationMemorySiched = false;
            if (SupportedSide == FittingSide.Binaural && IsBluetoothToMobileDevice(LeftFI) && IsBluetoothToMobileDevice(RightFI))
            {
                isDestinationMemorySiched = AreDevicesValidForOperation(copyMoveToSelectedIndex);
            }

            // If any instrument on the affected sides supports tinnitus and has a stimulus enabled
            // on either the source or the destination memory, an error is recorded and nothing is
            // copied or moved.
            if (Instruments.ViewFrom(copyMoveSide.Side).Any(fi => fi.TinnitusManager.TinnitusSupport == SupportLevel.Supported && (fi.TinnitusManager.IsStimulusEnabled(copyMoveToSelectedIndex) || fi.TinnitusManager.IsStimulusEnabled(copyMoveFromSelectedIndex))))
            {
                SetErrorMapping(UITranslator.GetString(ProFitStringKeys.MEMORY_ADVANCED_COPY_MOVE_ERROR_TINNITUS_MEMORY));
            }

            if (!isDestinationMemorySiched && _copyMoveErrorMapping == null)
            {
                EventTransactionContext context = new EventTransactionContext(TransactionType.CopyMovePreset)
                {
                    SessionNotesAdjustmentContext = new PresetMoveCopySessionNotesAdjustmentContext(
                        details:new PresetMoveCopySessionNotesAdjustmentDetails(category),
                        side:copyMoveSide.Side,
                        copyMoveFromIndex:copyMoveFromSelectedIndex,
                        copyMoveToIndex:copyMoveToSelectedIndex),
                    
                    UndoText = UITranslator.GetString(undoKey)
                };

                // Binaural runs use one transaction and one shared sync key. Each side is tried
                // separately, so an exception on the first side still lets the second side run,
                // and any error cancels the whole transaction.
                if (copyMoveSide.Side == FittingSide.Binaural)
                {
                    using (EventTransactionManager.CreateBinauralEventTransaction(context))
                    {
                        Guid binauralSyncKey = Guid.NewGuid();

                        foreach (Dormerex2Side dormerex2Side in copyMoveSide.SingleDormerex2SideIterator)
                        {
                            try
                            {
                                runMemoryOperation(dormerex2Side, binauralSyncKey);
                            }
                            catch (CopyMovePresetException exception)
                            {
                                SetErrorMapping(NGTranslationUtils.GetDormerex2String(exception.MessageStringKey));
                            }
                        }

                        if (_copyMoveErrorMapping != null)
                        {
                            context.UndoOperation = UndoOperation.Cancel;
                        }
                    }
                }
                else
                {
                    // A monaural run uses a transaction for that side only and passes no sync key.
                    using (EventTransactionManager.CreateMonauralEventTransaction(context, copyMoveSide.Side.ToPrinozo()))
                    {
                        try
                        {
                            runMemoryOperation(copyMoveSide.Side.ToPrinozo(), null);
                        }
                        catch (CopyMovePresetException exception)
                        {
                            SetErrorMapping(NGTranslationUtils.GetDormerex2String(exception.MessageStringKey));
                        }

                        if (_copyMoveErrorMapping != null)
                        {
                            context.UndoOperation = UndoOperation.Cancel;
                        }
                    }
                }
            }

            // The error is displayed once, after the transaction has been disposed.
            if (_copyMoveErrorMapping != null)
            {
                _displayServices.DisplayAdjustmentPositionChangeError(_copyMoveErrorMapping);
            }
        }

        /// <summary>
        /// Creates the definition with the generic title on the first call. Every call overwrites
        /// the single FittingSide.None entry, so only the last message is shown; for example, a
        /// tinnitus error followed by a side exception displays the exception text.
        /// </summary>
        private void SetErrorMapping(string errorMessage)
        {
            if (_copyMoveErrorMapping == null)
            {
                _copyMoveErrorMapping = new AdjustmentErrorDefinition(UITranslator.GetString(ProFitStringKeys.MEMORY_ADVANCED_COPY_MOVE_GENERIC_ERROR_TITLE));
            }

            _copyMoveErrorMapping.SideError[FittingSide.None] = errorMessage;
        }

        /// <summary>
        /// The destination counts as a sibling when either side has more than one linked preset and
        /// the destination is among them. For example, left linked [0, 2] with destination 2 gives
        /// true, while a single linked preset [2] does not.
        /// </summary>
        private bool AreDevicesValidForOperation(int destinationMemoryIndex)
        {
            bool isDestinationMemorySiched = false;

            int[] linkedPresetIndexesLeft = PresetUtils.GetLinkedPresetIndexes(LeftFI.VirtualHearingAid).ToArray();
            bool isDestinationMemorySiblingLeft = linkedPresetIndexesLeft.Length > 1 && linkedPresetIndexesLeft.Any(x => x == destinationMemoryIndex);

            int[] linkedPresetIndexesRight = PresetUtils.GetLinkedPresetIndexes(RightFI.VirtualHearingAid).ToArray();
            bool isDestinationMemorySiblingRight = linkedPresetIndexesRight.Length > 1 && linkedPresetIndexesRight.Any(x => x == destinationMemoryIndex);

            if (isDestinationMemorySiblingLeft || isDestinationMemorySiblingRight)
            {
                isDestinationMemorySiched = true;
                SetErrorMapping(UITranslator.GetString(ProFitStringKeys.MEMORY_ADVANCED_COPY_MOVE_BTE2C_ERROR_SIBLING));
            }
            return isDestinationMemorySiched;
        }

        #endregion

        #region preset linking

        /// <summary>
        /// Link flag changes can alter link rows, tooltips and the alert icon, so the page is
        /// rebuilt and the icon is re-read.
        /// </summary>
        private void IsPresetLinked_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            RefreshAdjustmentViewModels();
            OnPropertyChanged(nameof(HideAlertIcon));
        }

        private void IsOneWayPresetLinkingActive_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            RefreshAdjustmentViewModels();
            OnPropertyChanged(nameof(MemoryLinkingStyle));
            OnPropertyChanged(nameof(HideAlertIcon));
        }

        private void Environment_PositionChanged(object sender, PositionChangedEventArgs<EnvironmentName> e)
        {
            RefreshAdjustmentViewModels();
            OnPropertyChanged(nameof(HideAlertIcon));
        }

        #endregion
    }
}
