/*
 * Builds the directionality feature for one fitting side from the sound manager and the virtual
 * hearing aid. The feature always carries the directional-mode sub-feature, then a
 * spatial-awareness and a roll-off sub-feature, each appended only when the sound manager reports
 * support for it. Mode and spatial-awareness values come from the shared comfort-class helper,
 * while roll-off values are checked against preset enablement through the hearing aid. Returns
 * null when there is no sound manager or directionality is unsupported.
 */
#region

using System.Collections.Generic;
using System.Linq;
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using PRINOZO.VirtualFitting.HearingAid;

#endregion

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data.FeatureFactories
{
    public class DirectionalityFeatureFactory : ComfortClassFeatureFactoryBase
    {
        #region Fields
        private readonly FittingSide _side;
        private readonly SoundManagerViewModel _soundManagerViewModel;
        private readonly IVirtualHearingAid _vha;
        #endregion

        #region public methods
        public DirectionalityFeatureFactory(
            FittingSide side,
            IVirtualHearingAid vha,
            SoundManagerViewModel soundManagerViewModel
            )
        {
            _side = side;
            _soundManagerViewModel = soundManagerViewModel;
            _vha = vha;
        }

        public override FittingReportFeature Create()
        {
            if (_soundManagerViewModel == null || !_soundManagerViewModel.IsDirectionalitySupported)
            {
                return null;
            }

            var dirViewModel = _soundManagerViewModel.DirectionalityModeClass;
            // Preset indices are read up front so the roll-off step can pair each roll-off
            // adjustment with the preset at the same position.
            var dirPresetIndices = dirViewModel.GetAllPresetIndices();

            var directionalModeSubFeatureValues = GetSubFeatureValuesForComfortClass(dirViewModel, _side);

            var dirModeSubFeature = new FittingReportSubFeature
            {
                SubFeatureName = dirViewModel.RowHeaderText,
                SubFeatureType = FittingReportSubFeatureType.DirectionalityMode,
                Values = directionalModeSubFeatureValues
            };

            var feature = new FittingReportFeature
            {
                FeatureName = UITranslator.GetString
                    (ProFitStringEnums.ProFitStringKeys.DirectionalityModes),
                SubFeatures = new List<FittingReportSubFeature> { dirModeSubFeature }
            };

            // Spatial awareness comes from the first directionality class of type
            // SpatialAdaptation; appending after the mode sub-feature fixes the report order as
            // mode, spatial awareness, roll-off.
            if (_soundManagerViewModel.IsDnnBasedSpatialAwarenessSupported)
            {
                var spatialAwarenessViewModel = _soundManagerViewModel.DirectionalityClasses
                    .Where(x => x.ClassType == AdjustmentClassType.SpatialAdaptation).FirstOrDefault();

                var spatialAwarenessSubFeatureValues = GetSubFeatureValuesForComfortClass(spatialAwarenessViewModel, _side);

                var spatialAwarenessSubFeature = new FittingReportSubFeature
                {
                    SubFeatureName = spatialAwarenessViewModel.RowHeaderText,
                    SubFeatureType = FittingReportSubFeatureType.SpatialAwareness,
                    Values = spatialAwarenessSubFeatureValues
                };

                feature.SubFeatures.Add(spatialAwarenessSubFeature);
            }

            if (_soundManagerViewModel.IsRollOffSupported)
            {
                var rollOffAdjustments = dirViewModel.RollOffAdjustments;

                var rollOffSubFeatureValues = rollOffAdjustments.Select
                    (
                        (rollOffAdjustment, index) =>
                        {
                            // Pairs the adjustment with the preset at the same index; when there
                            // are fewer indices than adjustments, ElementAtOrDefault returns the
                            // type's default value instead of throwing, e.g. with three
                            // adjustments and two indices the third adjustment gets the default.
                            var dirPresetIndex = dirPresetIndices.ElementAtOrDefault(index);

                            // A disabled preset reports the false marker; an enabled one passes
                            // this side's adjustment to the base helper, where a null adjustment
                            // (also when rollOffAdjustment itself is null) gives n/a.
                            var offStringValue = _vha.IsPresetEnabled(dirPresetIndex) ? GetStringValueForAdjustmentViewModel
                                (rollOffAdjustment?.AdjustmentForSide(_side)) : FalseStringValue;

                            return new StringValue{ Value = offStringValue };
                        }
                    ).ToList();

                var rollOffSubFeature = new FittingReportSubFeature
                {
                    SubFeatureName = UITranslator.GetString
                        (ProFitStringEnums.ProFitStringKeys.RollOff),
                    SubFeatureType = FittingReportSubFeatureType.RollOff,
                    Values = rollOffSubFeatureValues
                };

                feature.SubFeatures.Add(rollOffSubFeature);
            }

            return feature;
        }
        #endregion
    }
}
