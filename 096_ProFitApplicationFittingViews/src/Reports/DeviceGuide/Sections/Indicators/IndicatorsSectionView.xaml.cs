/*
 * Builds the indicators section of the device guide report by deciding, when the section is
 * activated, which audible and visual indicator subsections apply to the fitted instruments.
 * SetActive runs separate support checks for volume, tinnitus, balance and LED indicators. It
 * creates only the subsection view models whose checks pass and stores them in three nullable
 * properties. IsAvailable is derived from whether any of those properties is set, so SetActive
 * raises its change notification explicitly after the properties are filled in.
 */
#nullable enable

using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Indicators;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.Indicators.SubSections;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews;
using ProFit.Framework.Components;


namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.Indicators
{
    public partial class IndicatorsSectionView : UserControl
    {
        public IndicatorsSectionView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// NonShared creation policy makes MEF build a separate view model instance for every import.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class IndicatorsSectionViewModel : DeviceGuideSectionViewModel
    {
        /// <summary>
        /// Backing fields stay null until SetActive creates the matching subsection, and a null
        /// field means that subsection is not shown.
        /// </summary>
        AudibleIndicatorsSubSectionViewModelBase? _indicatorSoundsControlViewModel;
        AudibleIndicatorsSubSectionViewModelBase? _volumeIndicatorSoundsControlViewModel;
        VisualIndicatorsSubSectionViewModel? _visualIndicatorsControlViewModel;

        [ImportingConstructor]
        public IndicatorsSectionViewModel(IFittingViewModelContext context, ConfigurationPanelViewModel configurationPanelViewModel,
            SlotBasedAccessoriesViewModel slotBasedAccessoriesViewModel, LEAudioAccessoriesViewModel leAudioAccessoriesViewModel, IndicatorsViewModel indicatorsViewModel) :
            base(context, configurationPanelViewModel, slotBasedAccessoriesViewModel, leAudioAccessoriesViewModel, indicatorsViewModel)
        {
        }

        /// <summary>
        /// Has no setter of its own, so nothing notifies on it when the three properties change;
        /// SetActive raises the notification by name once it has finished.
        /// </summary>
        public override bool IsAvailable => IndicatorSoundsControlViewModel != null ||
                                            VolumeOnlyIndicatorSoundsControlViewModel != null ||
                                            VisualIndicatorsControlViewModel != null;

        public AudibleIndicatorsSubSectionViewModelBase? IndicatorSoundsControlViewModel
        {
            get => _indicatorSoundsControlViewModel;
            set => SetProperty(ref _indicatorSoundsControlViewModel, value);
        }

        public AudibleIndicatorsSubSectionViewModelBase? VolumeOnlyIndicatorSoundsControlViewModel
        {
            get => _volumeIndicatorSoundsControlViewModel;
            set => SetProperty(ref _volumeIndicatorSoundsControlViewModel, value);
        }

        public VisualIndicatorsSubSectionViewModel? VisualIndicatorsControlViewModel
        {
            get => _visualIndicatorsControlViewModel;
            set => SetProperty(ref _visualIndicatorsControlViewModel, value);
        }

        protected override void SetActive()
        {
            base.SetActive();

            // Volume counts only when a control path exists for it and the device also has volume
            // indicators enabled for the binaural side.
            bool supportsVolume = SupportsVolume() && AudibleIndicatorsSubSectionViewModelBase.
                DeviceHasVolumeIndicatorsEnabled(Instruments, FittingSide.Binaural);

            bool supportsTinnitus = SupportsTinnitus() && AudibleIndicatorsSubSectionViewModelBase.
                DeviceHasTinnitusIndicatorsEnabled(Instruments, FittingSide.Binaural);


            bool supportsBalance = SupportsBalance() && AudibleIndicatorsSubSectionViewModelBase.
                DeviceHasBalanceIndicatorsEnabled(Instruments, FittingSide.Binaural);

            // This is a deferred query, so it is evaluated again on each Any() call and inside the
            // subsection's constructor. Instruments whose LED flag is null are dropped, but a
            // false flag is kept, so Any() is true whenever at least one instrument reports the
            // flag at all.
            var supportsVisualIndicators = Instruments.Select(instrument => instrument?.VirtualHearingAid?.GetComponent<IIndicatorsFeature>()?.IsLedEnabled)
                .Where(x => x != null);

            // Make sure we have something to do...
            if (!supportsVolume && !supportsTinnitus && !supportsBalance && !supportsVisualIndicators.Any()) return;

            // The result comes from AllVolumeIndicatorsAreSpeech and decides which subsection
            // receives the volume indicators.
            bool isAnySpeech = AllVolumeIndicatorsAreSpeech();

            // If the volume is supported and all indicators are speech, make the speech only section
            if (supportsVolume && isAnySpeech)
            {
                // Volume goes either to this speech subsection or to the tone subsection, never
                // both. For example, with volume and tinnitus supported and speech indicators,
                // both subsections are created, and the tone one gets false for volume.
                VolumeOnlyIndicatorSoundsControlViewModel =
                    new AudibleIndicatorsSubSectionViewModelVolumeSpeech(Instruments);
            }

            // If the volume is supported and not all indicators are speech, or when tinnitus is Supported, or when balance 
            // is supported, make the tone only section
            if (supportsVolume && !isAnySpeech || supportsTinnitus || supportsBalance)
            {
                // The tone subsection receives one flag per function. Volume is set only when its
                // indicators are not speech.
                IndicatorSoundsControlViewModel =
                    new AudibleIndicatorsSubSectionViewModelTone(Instruments, supportsVolume && !isAnySpeech, supportsTinnitus,
                        supportsBalance);
            }

            if (supportsVisualIndicators.Any())
            {
                // The filtered LED values are passed on as the same lazy sequence.
                VisualIndicatorsControlViewModel = new VisualIndicatorsSubSectionViewModel(supportsVisualIndicators);
            }

            // Indicates section availability
            OnPropertyChanged(nameof(IsAvailable));
        }

        /// <summary>
        /// Determines whether the volume function is supported.
        /// </summary>
        /// <returns>A value that indicates if the volume function is supported.</returns>
        private bool SupportsVolume()
        {
            // Returns true without any gesture check when any instrument has T2 enabled, a remote
            // control is paired, or indicators were opened from the remote. Otherwise a Volume
            // function must exist and a gesture on either side must select volume control. A null
            // SelectionManager makes the comparison with true fail, so the method returns false.
            if (!Instruments.Enumerate().Any(x => IsT2Enabled(x.VirtualHearingAid)) && 
                !_accessoriesViewModel.IsRemoteControlPaired && 
                !_showIndicatorsInitiatedFromRemote)
            {
                if (SelectionManager?.Functions.Any(x => x.FunctionType == UserControlFunctionType.Volume) == true)
                {
                    return GetGestures(PRINOZO.Common.ComponentFramework.Data.Side.Right)
                            .Any(x => x.SelectedFunction.IsVolumeControl()) == true ||
                        GetGestures(PRINOZO.Common.ComponentFramework.Data.Side.Left)
                            .Any(x => x.SelectedFunction.IsVolumeControl()) == true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the tinnitus function is supported.
        /// </summary>
        /// <returns>A value that indicates if the tinnitus function is supported.</returns>
        private bool SupportsTinnitus()
        {
            // A stimulus must be enabled on at least one side before any control path is
            // considered. Unlike volume, there is no shortcut for a paired remote.
            if (!IsTinnitusEnabled(LeftFI) && !IsTinnitusEnabled(RightFI))
                return false;

            if (!Instruments.Enumerate().Any(x => IsT2Enabled(x.VirtualHearingAid)))
            {
                if (SelectionManager?.Functions.Any(x =>
                    x.FunctionType == UserControlFunctionType.Tinnitus) == true)
                {
                    return GetGestures(PRINOZO.Common.ComponentFramework.Data.Side.Right)
                            .Any(x => x.SelectedFunction.IsTinnitusLevelControl()) == true ||
                        GetGestures(PRINOZO.Common.ComponentFramework.Data.Side.Left)
                            .Any(x => x.SelectedFunction.IsTinnitusLevelControl()) == true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Balance applies only to CROS fittings and has no T2 shortcut. It needs a Balance
        /// function and a balance gesture on either side.
        /// </summary>
        private bool SupportsBalance()
        {
            if (IsCrosFitting)
            {
                if (SelectionManager?.Functions.Any(x =>
                    x.FunctionType == UserControlFunctionType.Balance) == true)
                {
                    return GetGestures(PRINOZO.Common.ComponentFramework.Data.Side.Right)
                            .Any(x => x.SelectedFunction.IsBalanceControl()) == true ||
                        GetGestures(PRINOZO.Common.ComponentFramework.Data.Side.Left)
                            .Any(x => x.SelectedFunction.IsBalanceControl()) == true;
                }
            }

            return false;
        }

        // Tinnitus is enabled when we have a stimulus enabled in any preset.
        private bool IsTinnitusEnabled(IFittingInstrument? fi) => fi.TinnitusManager.IsStimulusEnabledInAnyPreset();

        /// <summary>
        /// For each side, the side qualifies only when it has volume indicators enabled and all of
        /// them are speech. How the per-side results are combined is left to Either.
        /// </summary>
        private bool AllVolumeIndicatorsAreSpeech()
        {
            return Instruments.Either((fi, side) => AudibleIndicatorsSubSectionViewModelBase.
                DeviceHasVolumeIndicatorsEnabled(Instruments, side.ToFittingSide()) &&
                AudibleIndicatorsSubSectionViewModelBase.DeviceHasAllVolumeIndicatorsAsSpeech(Instruments, side.ToFittingSide()));
        }
    }
}
