/*
 * Builds the Fitting Summary rows for one sound class view model that is supplied from outside,
 * and takes the header from that view model's SoundClassText. When the view model or its
 * adjustments are missing, the rows are placeholder items, one per preset index. Otherwise the
 * class text is passed through StringToGridFriendlyNameConverter and handed, with the adjustments,
 * to the base class helper that renders position strings. The static GetSoundClassForPresetFeature
 * selects which view model a given summary feature should use. It searches the sound manager's
 * enhancement classes first and its comfort classes second.
 */
using PRINOZO.VirtualFitting.HearingAid;

using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

using ProFitStringEnums;

using Zenrovio.Shared.Controls.WPF;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ProFit.Application.FittingViews.FittingSummary.PresetFeatures
{
    public class ComfortClassPresetFeature : FittingSummaryPresetFeatureBase
    {
        /// <summary>
        /// May be null. Both Header and row building use null-conditional access on it, so a null
        /// view model gives an empty header and placeholder rows instead of throwing.
        /// </summary>
        private readonly ComfortClassViewModel _comfortClassViewModel;
        private readonly string _automationLabel;
        /// <summary>
        /// PresetFeature returns whatever value was passed in, so one class can stand for any of
        /// the features mapped in GetSoundClassForPresetFeature.
        /// </summary>
        private readonly FittingSummaryPresetFeature _presetFeature;

        /// <summary>
        /// automationLabel is used only when placeholder items are produced. Real rows are named
        /// from the converted sound class text instead.
        /// </summary>
        public ComfortClassPresetFeature(FittingSummaryPresetFeaturesViewModel parentViewModel, ComfortClassViewModel comfortClassViewModel, FittingSummaryPresetFeature feature, string automationLabel = "Comfort")
            : base(parentViewModel)
        {
            _comfortClassViewModel = comfortClassViewModel;
            _presetFeature = feature;
            _automationLabel = automationLabel;
        }

        public override FittingSummaryPresetFeature PresetFeature => _presetFeature;

        public override string Header => GetAcousticAnalyzerFeatureHeader();

        protected override IEnumerable<PresetFeatureDataItem> GetPresetFeatureDataItemsForThisFeature(IVirtualHearingAid rightVha, IVirtualHearingAid leftVha, IEnumerable<int> rightPresetIndices, IEnumerable<int> leftPresetIndices, IEnumerable<int> allPresetIndicies, FittingSide featureSupportedSide)
        {
            // A null view model and a null adjustment collection both reach this branch, because
            // the null-conditional access turns a missing view model into null.
            if (_comfortClassViewModel?.ComfortClassAdjustments == null)
            {
                // One placeholder per preset index. Four indices give four fake items, whatever
                // the right and left index lists contain.
                return GetFakePresetItems(PresetFeature, allPresetIndicies.Count(), _automationLabel);
            }

            var stringConverter = new StringToGridFriendlyNameConverter();
            // If the converter returns something that is not a string, the `as` cast yields null,
            // and featureName is passed on as null.
            var featureName = stringConverter.Convert(_comfortClassViewModel.SoundClassText, typeof(string), null, CultureInfo.CurrentCulture) as string;

            return GetPresetItemsForAdjustments(_comfortClassViewModel.ComfortClassAdjustments, featureName, rightPresetIndices, leftPresetIndices, GetPositionStringValue, null, StringValueTemplate);
        }

        protected string GetAcousticAnalyzerFeatureHeader()
        {
            // Falls back to an empty string so the header is never null.
            return _comfortClassViewModel?.SoundClassText ?? string.Empty;
        }

        /// <summary>
        /// soundManagerViewModel must not be null, since each case dereferences it directly. A
        /// missing class collection is skipped through the null-conditional access, and
        /// FirstOrDefault keeps only the first match when several entries share a class type.
        /// </summary>
        internal static ComfortClassViewModel GetSoundClassForPresetFeature(FittingSummaryPresetFeature feature, SoundManagerViewModel soundManagerViewModel)
        {
            switch (feature)
            {
                case FittingSummaryPresetFeature.VoiceIq:
                    // VoiceIq maps to the SMNR class type. If SoundEnhancementClasses is null or
                    // has no SMNR entry, ComfortClasses is searched next.
                    return soundManagerViewModel.SoundEnhancementClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.SMNR) ?? soundManagerViewModel.ComfortClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.SMNR);
                case FittingSummaryPresetFeature.Quiet:
                    return soundManagerViewModel.SoundEnhancementClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.Quiet) ?? soundManagerViewModel.ComfortClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.Quiet);
                case FittingSummaryPresetFeature.Wind:
                    return soundManagerViewModel.SoundEnhancementClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.Wind) ?? soundManagerViewModel.ComfortClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.Wind);
                case FittingSummaryPresetFeature.Machine:
                    return soundManagerViewModel.SoundEnhancementClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.Machine) ?? soundManagerViewModel.ComfortClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.Machine);
                case FittingSummaryPresetFeature.Music:
                    return soundManagerViewModel.SoundEnhancementClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.Music) ?? soundManagerViewModel.ComfortClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.Music);
                case FittingSummaryPresetFeature.MonauralNoiseReduction:
                    return soundManagerViewModel.SoundEnhancementClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.MonauralNoiseReduction) ?? soundManagerViewModel.ComfortClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.MonauralNoiseReduction);
                case FittingSummaryPresetFeature.TransientNoiseReduction:
                    return soundManagerViewModel.SoundEnhancementClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.TransientNoiseReduction) ?? soundManagerViewModel.ComfortClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.TransientNoiseReduction);
                case FittingSummaryPresetFeature.BinauralNoiseReduction:
                    return soundManagerViewModel.SoundEnhancementClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.BinauralNoiseReduction) ?? soundManagerViewModel.ComfortClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.BinauralNoiseReduction);
            }

            // Features not listed here, for example Cros, get null. A ComfortClassPresetFeature
            // built with that null then shows placeholder rows.
            return null;
        }
    }
}
