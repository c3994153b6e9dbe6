/*
 * Shows the fast compressor strength for each preset, using the first FastCompressorStrength class
 * found in the sound manager's FastCompressorClasses. The header is the sound manager's
 * FastCompressorLabel. When no such class or adjustment collection exists, placeholder items are
 * returned, one per preset index. Otherwise the class text is converted to a grid name and passed,
 * with the adjustments, to the base helper, in the same way as the comfort class feature.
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
    public class FastCompressorPresetFeature : FittingSummaryPresetFeatureBase
    {
        private readonly SoundManagerViewModel _soundManagerViewModel;

        public FastCompressorPresetFeature(FittingSummaryPresetFeaturesViewModel parentViewModel, SoundManagerViewModel soundManagerViewModel)
            : base(parentViewModel)
        {
            _soundManagerViewModel = soundManagerViewModel;
        }

        public override FittingSummaryPresetFeature PresetFeature => FittingSummaryPresetFeature.FastCompressor;

        /// <summary>
        /// Neither the header nor the row method checks the sound manager for null, so it must be
        /// supplied non-null.
        /// </summary>
        public override string Header => _soundManagerViewModel.FastCompressorLabel;
        protected override IEnumerable<PresetFeatureDataItem> GetPresetFeatureDataItemsForThisFeature(IVirtualHearingAid rightVha, IVirtualHearingAid leftVha, IEnumerable<int> rightPresetIndices, IEnumerable<int> leftPresetIndices, IEnumerable<int> allPresetIndicies, FittingSide featureSupportedSide)
        {
            // Only the first matching class is used. A null FastCompressorClasses or no match
            // leaves this null, which leads to the placeholder branch.
            var fastCompressorViewModel = _soundManagerViewModel.FastCompressorClasses?.FirstOrDefault(x => x.ClassType == AdjustmentClassType.FastCompressorStrength);

            if (fastCompressorViewModel?.ComfortClassAdjustments == null)
            {
                return GetFakePresetItems(PresetFeature, allPresetIndicies.Count(), "FastCompressor");
            }

            var stringConverter = new StringToGridFriendlyNameConverter();
            // The `as string` cast leaves featureName null if the converter returns a non-string
            // value.
            var featureName = stringConverter.Convert(fastCompressorViewModel.SoundClassText, typeof(string), null, CultureInfo.CurrentCulture) as string;

            return GetPresetItemsForAdjustments(fastCompressorViewModel.ComfortClassAdjustments, featureName, rightPresetIndices, leftPresetIndices, GetPositionStringValue, null, StringValueTemplate);
        }
    }
}
