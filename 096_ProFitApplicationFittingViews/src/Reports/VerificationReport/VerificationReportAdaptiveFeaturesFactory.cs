/*
 * Builds the adaptive-feature rows of a verification report for one side and one preset. The
 * constructor stores its inputs and then at once reads the sound manager view model, the virtual
 * hearing aid and the fitting instrument. From these it fills a dictionary of comfort-class rows
 * plus separate feedback-canceller and directionality rows. Construction order matters: every
 * field must be set before BuildAdaptiveFeaturesList runs. GetSortedList then reads this fixed
 * state and returns the rows in a set order, so repeated calls give the same result.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Application.FittingViews.Reports.FittingReport.Data.FeatureFactories;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    /// <summary>
    /// Creates an ordered list of AdaptiveFeature instances from the given arguments.
    /// </summary>
    public class VerificationReportAdaptiveFeaturesFactory
    {
        #region Fields

        private readonly FittingSide _side;
        private readonly int _presetIndex;
        private readonly SoundManagerViewModel _soundManagerViewModel;
        private readonly IVirtualHearingAid _vha;
        private readonly IFittingInstrument _fi;
        /// <summary>
        /// Holds one row per sound or comfort class type. Add throws if two classes share a type,
        /// and types absent from GetSortedList's fixed order are never returned.
        /// </summary>
        private readonly Dictionary<AdjustmentClassType, AdaptiveFeature> _features = new Dictionary<AdjustmentClassType, AdaptiveFeature>();

        /// <summary>
        /// These are nullable so GetSortedList can tell that a row was never built. This one and
        /// the next are set only by CreateFBCStatus and CreateDirectionalityMode.
        /// </summary>
        private AdaptiveFeature? _fbcFeature = null;
        private AdaptiveFeature? _directionalityModeFeature = null;

        #endregion Fields

        public VerificationReportAdaptiveFeaturesFactory(FittingSide side, int presetIndex, IFittingInstrument fi, IVirtualHearingAid vha, SoundManagerViewModel soundManagerViewModel)
        {
            this._side = side;
            // A preset index of 5 is read as 4, and every other value is kept. The result later
            // indexes sub-feature lists, roll-off adjustments and FBC presets, so an index past
            // their ends throws.
            this._presetIndex = presetIndex == 5 ? 4 : presetIndex;
            this._soundManagerViewModel = soundManagerViewModel;
            this._fi = fi;
            this._vha = vha;
            // Runs last so that every field it reads is already assigned.
            BuildAdaptiveFeaturesList();
        }

        private void BuildAdaptiveFeaturesList()
        {
            this.CreateSoundClasses();
            this.CreateDirectionalityMode();
            this.CreateFBCStatus();
        }

        /// <summary>
        /// Returns FBC first, then directionality, then comfort classes in a fixed order. For
        /// example, with only Wind and SMNR rows and no FBC or directionality, the result is SMNR
        /// then Wind.
        /// </summary>
        public List<AdaptiveFeature> GetSortedList()
        {
            List<AdaptiveFeature> sortedList = new List<AdaptiveFeature>();

            if (_fbcFeature != null)
            {
                sortedList.Add(_fbcFeature.Value);
            }

            if (_directionalityModeFeature != null)
            {
                sortedList.Add(_directionalityModeFeature.Value);
            }

            // We need a specific order here, so setting these to their proper location regardless of if it's in the dictionary
            if (_features.ContainsKey(AdjustmentClassType.SMNR))
            {
                sortedList.Add(_features[AdjustmentClassType.SMNR]);
            }
            if (_features.ContainsKey(AdjustmentClassType.BinauralNoiseReduction))
            {
                sortedList.Add(_features[AdjustmentClassType.BinauralNoiseReduction]);
            }
            if (_features.ContainsKey(AdjustmentClassType.MonauralNoiseReduction))
            {
                sortedList.Add(_features[AdjustmentClassType.MonauralNoiseReduction]);
            }
            if (_features.ContainsKey(AdjustmentClassType.Quiet))
            {
                sortedList.Add(_features[AdjustmentClassType.Quiet]);
            }
            if (_features.ContainsKey(AdjustmentClassType.TransientNoiseReduction))
            {
                sortedList.Add(_features[AdjustmentClassType.TransientNoiseReduction]);
            }
            if (_features.ContainsKey(AdjustmentClassType.Wind))
            {
                sortedList.Add(_features[AdjustmentClassType.Wind]);
            }
            if (_features.ContainsKey(AdjustmentClassType.Machine))
            {
                sortedList.Add(_features[AdjustmentClassType.Machine]);
            }
            if (_features.ContainsKey(AdjustmentClassType.Music))
            {
                sortedList.Add(_features[AdjustmentClassType.Music]);
            }

            return sortedList;
        }

        #region Utils

        private void CreateSoundClasses()
        {
            if (_soundManagerViewModel != null)
            {
                //Dynamic Sound Enhancement Comfort Classes
                foreach (SoundEnhancementClassViewModel vm in _soundManagerViewModel.SoundEnhancementClasses)
                {
                    List<string> subFeatureValues = GetSubFeatureValuesForComfortClass(vm, _side);
                    // Picks the value for the current preset from the per-adjustment texts. A list
                    // shorter than _presetIndex + 1 throws.
                    _features.Add(vm.ClassType, new AdaptiveFeature(vm.SoundClassText, subFeatureValues[_presetIndex]));
                }
            }

            //Static Comfort Classes
            foreach (ComfortClassViewModel vm in _soundManagerViewModel.ComfortClasses)
            {
                List<string> subFeatureValues = GetSubFeatureValuesForComfortClass(vm, _side);
                // Uses the same lookup for static comfort classes. Both loops share _features, so
                // a class type present in both collections throws on the second Add.
                _features.Add(vm.ClassType, new AdaptiveFeature(vm.SoundClassText, subFeatureValues[_presetIndex]));
            }
        }

        private void CreateDirectionalityMode()
        {
            // Directionality Mode
            var directionalityModeVM = _soundManagerViewModel.DirectionalityModeClass;
            if (directionalityModeVM != null)
            {
                // Takes the value for the current preset, computed the same way as for comfort
                // classes.
                string directionalityMode = GetSubFeatureValuesForComfortClass(directionalityModeVM, _side)[_presetIndex];

                // Look at the RollOff value for the current side and preset index
                var isSyncedOptionVM = directionalityModeVM.RollOffAdjustments.ElementAt(_presetIndex)?.AdjustmentForSide(_side);
                if (isSyncedOptionVM != null)
                {
                    // For example, mode text "Adaptive" and choice "On" give "Adaptive (On)".
                    directionalityMode += $" ({isSyncedOptionVM.SelectedChoice.Name})";
                }
                _directionalityModeFeature = new AdaptiveFeature(directionalityModeVM.SoundClassText, directionalityMode);
            }
        }

        private void CreateFBCStatus()
        {
            // SummitCIC IHS (special case) - don't show FBC
            // The SummitCIC has its own FBC, but this is not in the HA config and should not show in the device drawings or description
            if (_vha.HearingAidConfiguration.CrosDeviceType != CrosDeviceType.Cros)
            {
                IFeedbackCancellationFeature fbcComponent = _vha.GetComponent<IFeedbackCancellationFeature>();
                // The null-conditional guards a missing component. A null mode at this preset
                // means no FBC row is produced.
                if (fbcComponent?.FeaturePresets[_presetIndex].FeedbackCancellationMode != null)
                {
                    string fbcValue = fbcComponent.FeaturePresets[_presetIndex].FeedbackCancellationMode.GetCatLabelForCurrentPosition();

                    if (fbcComponent.FeedbackCancellerInitializationState == FeedbackCancellerInitializationState.InitializationFailed)
                    {
                        // Appends the translated failure note in parentheses after the position
                        // label.
                        fbcValue += " (" + UITranslator.GetString(ProFitStringKeys.FeedbackCancellationInitializationFailed) + ")";
                    }

                    // The row label is the feedback-canceller synonym for the instrument's
                    // hearing-aid controller.
                    _fbcFeature = new AdaptiveFeature(NGTranslationUtils.GetSynonym(Synonyms.FeedbackCanceler, _fi.MarketedHearingAidController.HearingAidController, false), fbcValue);
                }
            }
        }

        private List<string> GetSubFeatureValuesForComfortClass(ComfortClassViewModel comfortClass, FittingSide side)
        {
            // Produces one text per adjustment for the given side, in ComfortClassAdjustments
            // order.
            List<string> subFeatureValues = comfortClass.ComfortClassAdjustments.Select(adj => (adj.CellViewModel.GetText(side))).ToList();

            // Ear-To-Ear isn't included in the sub features list, so it must be added here.
            if (comfortClass.IsEarToEarSupported)
            {
                // This default is kept when no adjustment exists for the side or it is disabled.
                // An enabled adjustment gives the true or false string depending on IsSelected.
                string eteSupported = FittingReportFeatureFactory.NotAvailableStringValue;
                IBooleanAdjustmentViewModel etoEAdjustment = comfortClass.EarToEarAdjustment.GetAdjustment(side);

                if (etoEAdjustment != null && etoEAdjustment.IsEnabled)
                {
                    eteSupported = FittingReportFeatureFactory.FalseStringValue;
                    if (etoEAdjustment.IsSelected)
                    {
                        eteSupported = FittingReportFeatureFactory.TrueStringValue;
                    }
                }

                // The ear-to-ear value is appended last: with three adjustments, it becomes index
                // 3.
                subFeatureValues.Add(eteSupported);
            }

            return subFeatureValues;
        }

        #endregion Utils
    }
}
