/*
 * Shows the directionality mode for each preset, taking the adjustments from the sound manager's
 * DirectionalityModeClass. If the sound manager, that class or its adjustments are missing,
 * placeholder items are returned, one per preset index. Otherwise the base helper renders position
 * strings under the fixed name "DirectionalityType".
 */
using PRINOZO.VirtualFitting.HearingAid;

using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Framework.Components;

using ProFitStringEnums;

using Zenrovio.Shared.Controls.WPF;

using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.FittingSummary.PresetFeatures
{
    public class DirectionalityTypePresetFeature : FittingSummaryPresetFeatureBase
    {
        private readonly SoundManagerViewModel _soundManagerViewModel;

        public DirectionalityTypePresetFeature(FittingSummaryPresetFeaturesViewModel parentViewModel, SoundManagerViewModel acousticAnalyzerViewModel)
            : base(parentViewModel)
        {
            _soundManagerViewModel = acousticAnalyzerViewModel;
        }

        public override FittingSummaryPresetFeature PresetFeature => FittingSummaryPresetFeature.DirectionalityType;

        public override string Header => UITranslator.GetString(ProFitStringKeys.Header_2075_Directionality);

        protected override IEnumerable<PresetFeatureDataItem> GetPresetFeatureDataItemsForThisFeature(IVirtualHearingAid rightVha, IVirtualHearingAid leftVha, IEnumerable<int> rightPresetIndices, IEnumerable<int> leftPresetIndices, IEnumerable<int> allPresetIndicies, FittingSide featureSupportedSide)
        {
            // The sound manager may be null here, and the null-conditional access carries that
            // through to the check below.
            var directionalityTypeViewModel = _soundManagerViewModel?.DirectionalityModeClass;

            if (directionalityTypeViewModel?.ComfortClassAdjustments == null)
            {
                return GetFakePresetItems(PresetFeature, allPresetIndicies.Count(), "DirectionalityType");
            }

            // Unlike the comfort and fast compressor features, the name is a fixed string and is
            // not run through the grid name converter. This is also the only feature in these
            // files that sets isDirectionalityData.
            return GetPresetItemsForAdjustments(directionalityTypeViewModel.ComfortClassAdjustments, "DirectionalityType", rightPresetIndices, leftPresetIndices, GetPositionStringValue, null, StringValueTemplate, isDirectionalityData: true);
        }
    }
}
