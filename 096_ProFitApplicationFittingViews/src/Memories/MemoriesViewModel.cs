/*
 * Drives the memories fitting page: it builds a two-section accordion, reports whether the fitted
 * instruments can use this page, and raises a coil/microphone-off alert. SetActive builds the
 * accordion, subscribes to side changes and to each preset's environment, signal configuration
 * mode and attenuation adjustments, then refreshes all bound state; SetInactive removes the same
 * handlers. Every adjustment change funnels into RefreshCoilMicrophoneOffAlert, and side changes
 * go to RefreshFittingCompatibilityProperties, which only raises notifications for computed
 * getters. The view reports its size so OnAccordionSizeChanged can compute the height left for the
 * open section.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.UserControls;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.Memories
{
    /// <summary>
    /// MEF exports the view model, and NonShared makes it create a fresh instance for each import
    /// rather than sharing one.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MemoriesViewModel : AdjustmentFittingViewModel
    {
        /// <summary>
        /// Filled as an out argument by RefreshCoilMicrophoneOffAlert and exposed through both
        /// alert properties.
        /// </summary>
        private bool _t2RemoteControlCoilMicOff;

        [ImportingConstructor]
        public MemoriesViewModel(IFittingViewModelContext context,
            MemoryStandardViewModel memoryStandardViewModel,
            MemoryAdvancedViewModel memoryAdvancedViewModel)
            : base(context)
        {
            MemoryStandardViewModel = memoryStandardViewModel;
            MemoryAdvancedViewModel = memoryAdvancedViewModel;
        }

        /// <summary>
        /// Replaced with a new instance on each SetActive, so it is null until the first
        /// activation.
        /// </summary>
        public AccordionViewModel AccordionViewModel { get; private set; }
        public MemoryStandardViewModel MemoryStandardViewModel { get; }
        public MemoryAdvancedViewModel MemoryAdvancedViewModel { get; }

        /// <summary>
        /// Example: in Binaural mode this is true only if both sides report exactly one preset; on
        /// a single side, only that side's instrument is checked.
        /// </summary>
        public bool IsSingleMemory
        {
            get
            {
                if (CurrentSide != FittingSide.Binaural)
                {
                    return InstrumentIsSinglePreset(GetInstrument(CurrentSide.ToPrinozo()));
                }
                
                return InstrumentIsSinglePreset(RightFI) && InstrumentIsSinglePreset(LeftFI);
            }
        }

        /// <summary>
        /// True only in binaural mode when one side has a single preset and the other does not, for
        /// example the right with one preset and the left with four.
        /// </summary>
        public bool CircuitsAreDifferent
        {
            get
            {
                return CurrentSide == FittingSide.Binaural && InstrumentIsSinglePreset(RightFI) != InstrumentIsSinglePreset(LeftFI);
            }
        }

        public bool CantFit => CircuitsAreDifferent || IsSingleMemory;

        public bool CoilMicrophoneOffHasAlert => CoilMicrophoneOffHasRemoteControlAlert;

        public bool CoilMicrophoneOffHasRemoteControlAlert => _t2RemoteControlCoilMicOff;

        public string CoilMicrophoneOffT2Warning => ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ALERT_SETTING_T2_MICROPHONE_OFF2_SM);

        public List<Tuple<FittingSide, string>> CoilMicrophoneOffT2MemorySpecificWarnings { get; private set; }

        public ICommand NavigateToUserControlsCommand => ViewModelContext.NavigationServices.NavigateToUserControlsAssignUserControls;
        public ICommand NavigateToFittingSummaryCommand => ViewModelContext.NavigationServices.NavigateToFittingSummary;

        /// <summary>
        /// A missing VirtualHearingAid turns the comparison into null == 1, which is false, so such
        /// an instrument does not count as single preset.
        /// </summary>
        private bool InstrumentIsSinglePreset(IFittingInstrument fi)
        {
            return fi.VirtualHearingAid?.PresetConfiguration.FittingPresets.Count == 1;
        }

        #region Base Overrides

        protected override void SetActive()
        {
            base.SetActive();

            // With mismatched circuits the page moves to the side that has more than one preset.
            // If the right side is single preset the left is shown; otherwise the right is shown.
            if (CircuitsAreDifferent)
            {
                CurrentSide = InstrumentIsSinglePreset(RightFI) ? FittingSide.Left : FittingSide.Right;
            }

            // Building the accordion here rather than in the constructor gives each activation a
            // fresh accordion whose label reflects the current instruments' telecoil
            // configuration.
            SetupAccordion();
            SideChanged += FittingViewModel_SideChanged;

            // Loops over each side the iterator yields, and for every environment preset hooks up
            // to three change sources so that any of them triggers an alert refresh.
            foreach (Side side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                var instrument = GetInstrument(side).VirtualHearingAid;

                foreach (IEnvironmentsFeaturePreset environmentsFeaturePreset in instrument
                    .GetEnvironmentsFeature()
                    .FeaturePresets)
                {
                    environmentsFeaturePreset.Environment.PositionChanged += Environment_PositionChanged;
                    // The audio input feature may be absent; the null-conditional then yields null
                    // and the subscription is skipped. The audio preset is looked up by the
                    // environment preset's PresetIndex.
                    var signalConfigurationMode = instrument.GetComponent<IAudioInputFeature>()?.FeaturePresets[environmentsFeaturePreset.PresetIndex].SignalConfigurationMode;
                    if (signalConfigurationMode != null)
                    {
                        signalConfigurationMode.PositionChanged += SignalConfigurationModeAdjustmentOnPositionChanged;
                    }
                    var e2EPhoneStreamingMicGainAdjustment = instrument.GetComponent<IAudioInputFeature>()?.FeaturePresets[environmentsFeaturePreset.PresetIndex].Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation;
                    if (e2EPhoneStreamingMicGainAdjustment != null)
                    {
                        e2EPhoneStreamingMicGainAdjustment.PositionChanged += E2EPhoneStreamingMicGainAdjustment_PositionChanged;
                    }
                }
            }

            // A refresh here sets the initial state, because the handlers only fire on later
            // changes.
            RefreshCoilMicrophoneOffAlert();
            RefreshFittingCompatibilityProperties();
        }

        private void FittingViewModel_SideChanged(object sender, EventArgs e)
        {
            RefreshFittingCompatibilityProperties();
        }

        private void Environment_PositionChanged(object sender, PositionChangedEventArgs<EnvironmentName> e)
        {
            RefreshCoilMicrophoneOffAlert();
        }

        private void SignalConfigurationModeAdjustmentOnPositionChanged(object sender, PositionChangedEventArgs<SignalConfigurationMode> e)
        {
            RefreshCoilMicrophoneOffAlert();
        }

        private void E2EPhoneStreamingMicGainAdjustment_PositionChanged(object sender, PositionChangedEventArgs<TelecoilAndMicrophoneAttenuationLevel> e)
        {
            RefreshCoilMicrophoneOffAlert();
        }

        /// <summary>
        /// Only the remote control flag is kept from the out arguments; the adaptive alert flag and
        /// the remote control type land in locals and are dropped. The notifications follow the
        /// call so that bindings read the new values.
        /// </summary>
        private void RefreshCoilMicrophoneOffAlert()
        {
            bool isCoilMicrophoneOffAdaptiveAlert;
            T2RemoteControlType coilMicrophoneOffT2RemoteControlType;

            CoilMicrophoneOffT2MemorySpecificWarnings = InstrumentAlertWatch.GetMicrophoneOffT2Info(
                Instruments.Right.VirtualHearingAid, Instruments.Left.VirtualHearingAid,
                out isCoilMicrophoneOffAdaptiveAlert, out _t2RemoteControlCoilMicOff, out coilMicrophoneOffT2RemoteControlType,
                includeT2RemoteControl: true);
            OnPropertyChanged(nameof(CoilMicrophoneOffT2MemorySpecificWarnings));
            OnPropertyChanged(nameof(CoilMicrophoneOffT2Warning));
            OnPropertyChanged(nameof(CoilMicrophoneOffHasAlert));
            OnPropertyChanged(nameof(CoilMicrophoneOffHasRemoteControlAlert));
        }

        /// <summary>
        /// These getters are computed from CurrentSide and the instruments on demand, so raising
        /// change notifications is all a refresh needs.
        /// </summary>
        private void RefreshFittingCompatibilityProperties()
        {
            OnPropertyChanged(nameof(IsSingleMemory));
            OnPropertyChanged(nameof(CantFit));
            OnPropertyChanged(nameof(CircuitsAreDifferent));
        }

        protected override void SetInactive()
        {
            base.SetInactive();

            // Unsubscribes in the same order and with the same null checks as SetActive, so each
            // handler added there is removed.
            SideChanged -= FittingViewModel_SideChanged;

            foreach (Side side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                var instrument = GetInstrument(side).VirtualHearingAid;

                foreach (IEnvironmentsFeaturePreset environmentsFeaturePreset in instrument
                    .GetEnvironmentsFeature()
                    .FeaturePresets)
                {
                    environmentsFeaturePreset.Environment.PositionChanged -= Environment_PositionChanged;
                    var signalConfigurationMode = instrument.GetComponent<IAudioInputFeature>()?.FeaturePresets[environmentsFeaturePreset.PresetIndex].SignalConfigurationMode;
                    if (signalConfigurationMode != null)
                    {
                        signalConfigurationMode.PositionChanged -= SignalConfigurationModeAdjustmentOnPositionChanged;
                    }
                    var e2EPhoneStreamingMicGainAdjustment = instrument.GetComponent<IAudioInputFeature>()?.FeaturePresets[environmentsFeaturePreset.PresetIndex].Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation;
                    if (e2EPhoneStreamingMicGainAdjustment != null)
                    {
                        e2EPhoneStreamingMicGainAdjustment.PositionChanged -= E2EPhoneStreamingMicGainAdjustment_PositionChanged;
                    }
                }
            }
        }

        #endregion

        private void SetupAccordion()
        {
            AccordionViewModel = new AccordionViewModel();

            // The standard section is created selected and therefore expanded; the advanced
            // section starts collapsed. Both take this view model as their content.
            AccordionViewModel.AddItem(new MemoriesAccordionSectionViewModel(GetStandardMemoriesAccordionLabel(),
                "Section_MemoriesStandard", MemoriesAccordionSectionType.Standard, this, true));

            AccordionViewModel.AddItem(new MemoriesAccordionSectionViewModel(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TELECOIL_OUTPUT_T), "Section_MemoriesAdvanced",
                MemoriesAccordionSectionType.Advanced, this, false));
        }

        private string GetStandardMemoriesAccordionLabel()
        {
            // A missing VirtualHearingAid yields false through ?? false instead of throwing.
            bool isHasTelecoil = Instruments.Either((instrument, side) =>
            {
                return instrument.VirtualHearingAid?.HearingAidConfiguration.CircuitConfiguration.HasTelecoil ?? false;
            });

            return UITranslator.GetString(isHasTelecoil ? ProFitStringEnums.ProFitStringKeys.WARNING_SILICON_TELECOIL_OPTIONAL : ProFitStringEnums.ProFitStringKeys.MEMORY_T);
        }

        internal void OnAccordionSizeChanged(Size newSize)
        {
            // Subtracts fixed pixel allowances from the new height. Example with two sections and
            // an accordion 500 high: 500 - 15 - 2*50 - 1*5 = 380.
            const int tabItemHeight = 50;
            const int paddingHeight = 15;
            const int itemMarginHeight = 5;
            int accordionItemHeights = tabItemHeight * AccordionViewModel.Items.Count;
            int paddingBetweenTabs = itemMarginHeight * (AccordionViewModel.Items.Count - 1);
            // Math.Max keeps the panel at least 1 high, even when the accordion is smaller than
            // its headers and padding.
            PanelHeight = Math.Max(1, newSize.Height - paddingHeight - accordionItemHeights - paddingBetweenTabs);
            OnPropertyChanged(nameof(PanelHeight));            
        }

        public double PanelHeight { get; private set; }
    }
}
