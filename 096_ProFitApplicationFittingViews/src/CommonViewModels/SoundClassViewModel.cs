/*
 * Holds the bindable state for one sound-class row, built on a parent
 * SupportedSideAdjustmentFittingViewModel that supplies the instruments, the supported and current
 * sides, the activity state and the method that refreshes binaural composites. ClassType, TimeType
 * and EarToEarType must be set before RefreshAdjustmentContexts runs, because it reads them. The
 * refresh builds the per-side position adjustments, the time-constant option composite and, when
 * an ear-to-ear type is set, the ear-to-ear boolean composite, and it derives the side
 * availability flags from them. The label and tooltip converter delegates read the position
 * adjustments made by the latest refresh, and Dispose releases the current SoundClassAdjustment.
 */
using System;
using System.Linq;
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.CommonViewModels
{
    /// <summary>
    /// View model for a sound class
    /// </summary>
    public class SoundClassViewModel : PropertyChangedViewModel, IDisposable
    {
        /// <summary>
        /// The owning view model. Sides, instruments, IsActive and the composite refresh method all
        /// come from it.
        /// </summary>
        protected readonly SupportedSideAdjustmentFittingViewModel ParentViewModel;
        /// <summary>
        /// Synonym provider passed on to the helpers that build undo texts and session-note details
        /// for each adjustment.
        /// </summary>
        protected readonly IWinningTranslatedSynonymProvider _wtsp;

        private bool _showInformationIcon;
        private double _binauralValue;
        private string _soundClassText;
        private AdjustmentClassType _classType;
        private AdjustmentClassType _timeType;
        private AdjustmentClassType _earToEarType;
        private bool _isEarToEarSupported;
        private bool _isEarToEarAllowed;
        private bool _isEarToEarEnabled;
        /// <summary>
        /// The cloud flag and the side fill and enable flags start as true and change only when a
        /// caller sets them.
        /// </summary>
        private bool _enabledInCloud = true;
        private bool _showLeftSideFill = true;
        private bool _enableLeftSide = true;
        private bool _showRightSideFill = true;
        private bool _enableRightSide = true;

        /// <summary>
        /// Sets fixed layout values (TickSize 15, FillMargin 3, wrapping on). These are plain
        /// auto-properties, so changing them later raises no notification.
        /// </summary>
        public SoundClassViewModel(SupportedSideAdjustmentFittingViewModel parentViewModel, IWinningTranslatedSynonymProvider wtsp)
        {
            ParentViewModel = parentViewModel;
            _wtsp = wtsp;
            TickSize = 15;
            FillMargin = 3;
            AllowTextWrapping = true;
        }

        #region Custom properties

        /// <summary>
        /// Set to true as the first step of RefreshAdjustmentContexts and back to false as its last
        /// step.
        /// </summary>
        public bool IsRefreshing { get; private set; }

        /// <summary>
        /// Rebuilds every adjustment view model for the current preset and side. isActive only
        /// decides whether change notifications are raised at the end; whether a
        /// SoundClassAdjustment is created at all depends on ParentViewModel.IsActive.
        /// </summary>
        internal void RefreshAdjustmentContexts(bool isActive)
        {
            IsRefreshing = true;

            // The old adjustment is disposed before its reference is overwritten on the next line.
            SoundClassAdjustment?.Dispose();

            // When the parent is inactive this becomes null, which makes IsSideAvailable return
            // false for both sides. Either side's position view model can also be null when that
            // side has no instrument, no hearing aid, or no adjustment for ClassType.
            SoundClassAdjustment = this.ParentViewModel.IsActive ? new SoundClassAdjustmentViewModel(CreatePositionAdjustmentViewModel(PRINOZO.Common.ComponentFramework.Data.Side.Left), CreatePositionAdjustmentViewModel(PRINOZO.Common.ComponentFramework.Data.Side.Right), CurrentSide, this) : null;

            try
            {
                // The parent's flag is raised only for this one call. The finally block lowers it
                // again even if the refresh throws, so other adjustments refreshed through the
                // parent afterwards never see it set.
                ParentViewModel.UseCurrentSideWhenCreatingBinauralAdjustmentViewModel = true;
                // The existing composite goes back into the parent together with a factory for
                // NoiseAdaptationSwitchingSpeed choices, combined with BinauralEnablingMode.OR,
                // and a per-instrument lookup that yields null when TimeType has no adjustment.
                TimeConstantsAdjustment = this.ParentViewModel.RefreshAdjustmentViewModel(TimeConstantsAdjustment,
                    new OptionAdjustmentViewModelFactory<PRINOZO.VirtualFitting.Features.AEC.NoiseAdaptationSwitchingSpeed>(BinauralEnablingMode.OR) { },
                    fi =>
                    {
                        return GetTimeConstantsAdjustment(fi);
                    });
            }
            finally
            {
                ParentViewModel.UseCurrentSideWhenCreatingBinauralAdjustmentViewModel = false;
            }

            // Only the enabled flag is reset on each refresh. IsEarToEarSupported and
            // IsEarToEarAllowed keep whatever EnableEarToEar last set them to.
            IsEarToEarEnabled = false;
            if (EarToEarType != AdjustmentClassType.None)
            {
                // One fitting instrument from the context is probed first, to see whether the
                // ear-to-ear adjustment exists before the binaural composite is built.
                var fi = this.ParentViewModel.ViewModelContext.GetAFittingInstrument();
                AdjustmentInfo<bool> e2EAdjustmentSet = GetE2EAdjustment(fi);
                if (e2EAdjustmentSet != null)
                {
                    EarToEarAdjustment = this.ParentViewModel.RefreshAdjustmentViewModel(EarToEarAdjustment,
                            new BooleanAdjustmentViewModelFactory(),
                            f => GetE2EAdjustment(f));
                    if (EarToEarAdjustment != null)
                    {
                        // In a binaural fitting both per-side ear-to-ear adjustments must exist.
                        // In a single-side fitting, ear-to-ear is enabled only when the probed
                        // instrument's wireless configuration reports it as paired.
                        if (SupportedSide == ProFit.Framework.Components.FittingSide.Binaural)
                        {
                            if (EarToEarAdjustment.RightAdjustment != null && EarToEarAdjustment.LeftAdjustment != null)
                            {
                                EnableEarToEar();
                            }
                        }
                        else
                        {
                            if (fi.VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature>().WirelessConfiguration.IsAidPaired())
                            {
                                EnableEarToEar();
                            }
                        }
                    }
                }
            }

            // Availability is computed after SoundClassAdjustment has been rebuilt, because
            // IsSideAvailable reads it.
            IsRightAvailable = IsSideAvailable(PRINOZO.Common.ComponentFramework.Data.Side.Right);
            IsLeftAvailable = IsSideAvailable(PRINOZO.Common.ComponentFramework.Data.Side.Left);

            IsRightSideIncludedInCurrentSide = CurrentSide.IsSideIncluded(ProFit.Framework.Components.FittingSide.Right);
            IsLeftSideIncludedInCurrentSide = CurrentSide.IsSideIncluded(ProFit.Framework.Components.FittingSide.Left);

            MinHeader = ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Rear);
            MaxHeader = ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Front);

            // Most of these values are plain auto-properties or are read through from the parent,
            // so a bound view sees the new values only through these explicit notifications. With
            // isActive false the values change silently.
            if (isActive)
            {
                OnPropertyChanged(nameof(SoundClassAdjustment));
                OnPropertyChanged(nameof(TimeConstantsAdjustment));

                OnPropertyChanged(nameof(MaxHeader));
                OnPropertyChanged(nameof(ColSpan));

                OnPropertyChanged(nameof(IsRightAvailable));
                OnPropertyChanged(nameof(IsLeftAvailable));
                OnPropertyChanged(nameof(HasTimeConstantChoices));

                OnPropertyChanged(nameof(SupportedSide));
                OnPropertyChanged(nameof(CurrentSide));

                OnPropertyChanged(nameof(EarToEarAdjustment));
                OnPropertyChanged(nameof(IsRightSideIncludedInCurrentSide));
                OnPropertyChanged(nameof(IsLeftSideIncludedInCurrentSide));
                OnPropertyChanged(nameof(CrosTransmitterSide));
            }

            IsRefreshing = false;
        }

        /// <summary>
        /// True when the side is in SupportedSide and SoundClassAdjustment has an adjustment for
        /// it. The MNR and non-MNR flags together cover every supported side, so their only extra
        /// effect is in the Music case. A Music side whose adjustment is disabled is unavailable
        /// unless its instrument supports MNR. Example: a supported right side with the Music
        /// class, a disabled adjustment and no MNR support gives false.
        /// </summary>
        private bool IsSideAvailable(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            var isSideSupported = (SupportedSide.IsSideIncluded(side.ToFittingSide()));
            var isMNRSide = isSideSupported && ParentViewModel.GetInstrument(side).VirtualHearingAid.SupportsMNR();
            var isTranslatedNotMnrSide = isSideSupported && !isMNRSide;

            var isAvailable = SoundClassAdjustment?.AdjustmentForSide(side.ToFittingSide()) != null && (isTranslatedNotMnrSide | isMNRSide);
            if (isAvailable && ClassType == AdjustmentClassType.Music && !SoundClassAdjustment.AdjustmentForSide(side.ToFittingSide()).IsEnabled && !isMNRSide)
            {
                isAvailable = false;
            }
            return isAvailable;
        }

        /// <summary>
        /// Reads the EarToEarType adjustment at the instrument's current preset and pairs it with
        /// its undo text. Returns null when the hearing aid has no such adjustment, and
        /// RefreshAdjustmentContexts then skips all ear-to-ear setup.
        /// </summary>
        private AdjustmentInfo<bool> GetE2EAdjustment(ProFit.Application.FittingLogicCore.IFittingInstrument fi)
        {
            var adj = AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<bool>(EarToEarType, fi.VirtualHearingAid, fi.CurrentPresetIndex);

            if (adj != null)
            {
                return new AdjustmentInfo<bool>(adj, AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(EarToEarType, _wtsp));
            }

            return null;
        }
        /// <summary>
        /// Looks up the TimeType adjustment at preset index 0, not at the instrument's current
        /// preset, and wraps it with its undo text. Returns null when there is none.
        /// </summary>
        private AdjustmentInfo<PRINOZO.VirtualFitting.Features.AEC.NoiseAdaptationSwitchingSpeed> GetTimeConstantsAdjustment(ProFit.Application.FittingLogicCore.IFittingInstrument fi)
        {
            var adj = AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<PRINOZO.VirtualFitting.Features.AEC.NoiseAdaptationSwitchingSpeed>(TimeType, fi.VirtualHearingAid, 0);
            if (adj != null)
            {
                return new AdjustmentInfo<PRINOZO.VirtualFitting.Features.AEC.NoiseAdaptationSwitchingSpeed>(adj, AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(TimeType, _wtsp));
            }

            return null;
        }

        /// <summary>
        /// Marks ear-to-ear as supported, then sets the other two flags from the first supported
        /// instrument. It is enabled only when that instrument is on preset 0, and allowed only
        /// when the environment of its current preset is AutomaticWirelessOff.
        /// </summary>
        private void EnableEarToEar()
        {
            IsEarToEarSupported = true;
            var fi = ParentViewModel.SupportedInstruments.First();
            IsEarToEarEnabled = fi.CurrentPresetIndex == 0;
            IsEarToEarAllowed = fi.VirtualHearingAid.GetPresetEnvironment(fi.CurrentPresetIndex) == PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.AutomaticWirelessOff;
        }

        /// <summary>
        /// Builds one side's position view model from the ClassType adjustment at that instrument's
        /// current preset. Returns null when the side has no instrument, no hearing aid, or no such
        /// adjustment.
        /// </summary>
        private IPositionAdjustmentViewModel CreatePositionAdjustmentViewModel(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            var fi = ParentViewModel.Instruments[side];
            if (fi?.VirtualHearingAid == null)
            {
                return null;
            }

            var adj = AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<int>(ClassType, fi.VirtualHearingAid, fi.CurrentPresetIndex);
            if (adj == null)
            {
                return null;
            }
            var environmentsAdjustment = fi.VirtualHearingAid.GetEnvironmentsAdjustment(fi.CurrentPresetIndex);
            // The undo text is empty. The session-note details and the category label of the
            // adjustment's current position are attached instead.
            return new PositionAdjustmentViewModel<int>(fi.VirtualHearingAid, side.ToFittingSide(), new AdjustmentInfo<int>(adj, undoText: string.Empty, AcousticAnalyzerAdjustmentHelpers.GetSessionNotesAdjustmentDetailsForClassType(this.ClassType, _wtsp, ParentViewModel.Instruments, CrosTransmitterSide, fi.CurrentPresetIndex)), adj.GetCatLabelForPosition(adj.Position), environmentsAdjustment);
        }
        #endregion

        #region Properties
        public bool EnabledInCloud
        {
            get { return _enabledInCloud; }
            set { SetProperty(ref _enabledInCloud, value); }
        }

        public virtual bool ShowInformationIcon
        {
            get { return _showInformationIcon; }
            set { SetProperty(ref _showInformationIcon, value); }
        }

        public int TickSize { get; set; }

        public int FillMargin { get; set; }

        public bool AllowTextWrapping { get; set; }

        public bool ShowLeftSideFill
        {
            get { return _showLeftSideFill; }
            set { SetProperty(ref _showLeftSideFill, value); }
        }

        public bool EnableLeftSide
        {
            get { return _enableLeftSide; }
            set { SetProperty(ref _enableLeftSide, value); }
        }

        public bool ShowRightSideFill
        {
            get { return _showRightSideFill; }
            set { SetProperty(ref _showRightSideFill, value); }
        }

        public bool EnableRightSide
        {
            get { return _enableRightSide; }
            set { SetProperty(ref _enableRightSide, value); }
        }

        public double BinauralValue
        {
            get { return _binauralValue; }
            set
            {
                SetProperty(ref _binauralValue, value);
            }
        }
        public string MaxHeader { get; set; }
        public string MinHeader { get; set; }

        public string SoundClassText
        {
            get
            {
                return _soundClassText;
            }
            set
            {
                SetProperty(ref _soundClassText, value);
            }
        }

        public AdjustmentClassType ClassType
        {
            get { return _classType; }
            set { SetProperty(ref _classType, value); }
        }

        public AdjustmentClassType TimeType
        {
            get { return _timeType; }
            set { SetProperty(ref _timeType, value); }
        }

        public AdjustmentClassType EarToEarType
        {
            get { return _earToEarType; }
            set { SetProperty(ref _earToEarType, value); }
        }

        public SoundClassAdjustmentViewModel SoundClassAdjustment { get; set; }

        public BinauralOptionAdjustmentCompositeViewModel TimeConstantsAdjustment { get; set; }

        public BinauralBooleanAdjustmentCompositeViewModel EarToEarAdjustment { get; set; }

        public string TimeConstantsToolTip
        {
            get
            {
                // Fills the ElementControlledByNR template with SoundClassText using the current
                // culture. It is recomputed on every read and raises no change notification of its
                // own.
                return string.Format(System.Globalization.CultureInfo.CurrentCulture, ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ElementControlledByNR), SoundClassText);
            }
        }

        /// <summary>
        /// False when there is no time-constant composite; otherwise true when its active
        /// adjustment exposes a non-null choice list.
        /// </summary>
        public bool HasTimeConstantChoices => TimeConstantsAdjustment != null ? TimeConstantsAdjustment.ActiveAdjustment.AvailableChoices != null : false;

        /// <summary>
        /// Requires SoundClassAdjustment to be non-null. The right adjustment is used whenever the
        /// current side includes right, so a binaural current side resolves to right, and only a
        /// left-only side gives the left one.
        /// </summary>
        private IPositionAdjustmentViewModel GetAdjustmentForCurrentSide()
        {
            if (!CurrentSide.IsSideIncluded(ProFit.Framework.Components.FittingSide.Right))
            {
                return SoundClassAdjustment.LeftAdjustment;
            }
            return SoundClassAdjustment.RightAdjustment;
        }

        /// <summary>
        /// Exposed as a delegate for the view. Because PositionToLabelConverter is virtual, a
        /// subclass override is what this delegate calls.
        /// </summary>
        public Func<ProFit.Framework.Components.FittingSide, ProFit.Framework.Components.FittingSide, double, string> PositionToLabelConverterFunc => PositionToLabelConverter;

        /// <summary>
        /// Uses the adjustment of the side the value came from and returns an empty string when
        /// that side has none. The value is rounded with Convert.ToInt32; at the adjustment's
        /// current value the tooltip text is returned, and at any other position the performance
        /// text. Example: 2.6 becomes 3; if the adjustment sits at 3 the tooltip is returned,
        /// otherwise the performance string for 3.
        /// </summary>
        protected virtual string PositionToLabelConverter(ProFit.Framework.Components.FittingSide originatingSide, ProFit.Framework.Components.FittingSide currentSide, double val)
        {
            var adjustmentVm = originatingSide == ProFit.Framework.Components.FittingSide.Right ? SoundClassAdjustment.RightAdjustment : SoundClassAdjustment.LeftAdjustment;
            var valString = string.Empty;
            if (adjustmentVm != null)
            {
                int position = Convert.ToInt32(val);
                valString = position != adjustmentVm.Value ? adjustmentVm.GetPerformanceStringForPosition(position) : adjustmentVm.GetToolTipForPosition(position);
            }
            return valString;
        }

        public Func<double, string> PositionToTooltipTextConverterFunc => PositionToTooltipTextConverter;

        /// <summary>
        /// Uses the current side's adjustment and returns an empty string when it is null. The int
        /// cast truncates, so 2.9 gives position 2.
        /// </summary>
        private string PositionToTooltipTextConverter(double val)
        {
            var adjustmentVm = GetAdjustmentForCurrentSide();
            if (adjustmentVm == null)
            {
                return "";
            }
            return adjustmentVm.GetToolTipForPosition((int)(val));
        }

        public int ColSpan { get; set; }

        public bool IsRightAvailable { get; set; }
        public bool IsLeftAvailable { get; set; }

        public bool IsRightSideIncludedInCurrentSide { get; set; }
        public bool IsLeftSideIncludedInCurrentSide { get; set; }

        public ProFit.Framework.Components.FittingSide SupportedSide => ParentViewModel.SupportedSide;

        public ProFit.Framework.Components.FittingSide CurrentSide => ParentViewModel.CurrentSide;
        public bool IsEarToEarSupported
        {
            get { return _isEarToEarSupported; }
            set { SetProperty(ref _isEarToEarSupported, value); }
        }

        public bool IsEarToEarAllowed
        {
            get { return _isEarToEarAllowed; }
            set { SetProperty(ref _isEarToEarAllowed, value); }
        }

        public bool IsEarToEarEnabled
        {
            get { return _isEarToEarEnabled; }
            set { SetProperty(ref _isEarToEarEnabled, value); }
        }

        public ProFit.Framework.Components.FittingSide CrosTransmitterSide => ParentViewModel.CrosTransmitterSide;
        #endregion

        /// <summary>
        /// Releases the current SoundClassAdjustment and does nothing when none was created.
        /// </summary>
        public void Dispose()
        {
            if (this.SoundClassAdjustment != null)
            {
                this.SoundClassAdjustment.Dispose();
            }
        }
    }
}
