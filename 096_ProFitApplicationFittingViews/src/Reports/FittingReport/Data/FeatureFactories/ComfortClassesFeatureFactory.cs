/*
 * Builds report features from every comfort class of the sound manager for one fitting side.
 * Create folds all classes into a single translated feature whose sub-features are named by each
 * class's text. CreateMany instead yields one feature per class, named by the class text, each
 * holding one unnamed sub-feature. Both rely on the base helper to turn a class's adjustments into
 * per-side cell texts.
 */
#region

using System.Collections.Generic;
using System.Linq;
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

#endregion

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data.FeatureFactories
{
    public class ComfortClassesFeatureFactory : ComfortClassFeatureFactoryBase
    {
        #region Fields
        private readonly FittingSide _side;
        private readonly SoundManagerViewModel _soundManagerViewModel;
        #endregion

        #region public methods
        public ComfortClassesFeatureFactory(FittingSide side, SoundManagerViewModel soundManagerViewModel)
        {
            _side = side;
            _soundManagerViewModel = soundManagerViewModel;
        }


        /// <summary>
        /// ToList runs the query at once, so the comfort classes and their cell texts are read when
        /// this is called, not when the result is later enumerated.
        /// </summary>
        public IEnumerable<FittingReportFeature> CreateMany()
        {
            return _soundManagerViewModel.ComfortClasses.Select
                (
                    comfortClass =>
                    {
                        var subFeatureValues = GetSubFeatureValuesForComfortClass(comfortClass, _side);
                        var subFeature = new FittingReportSubFeature {
                                SubFeatureType = FittingReportSubFeatureType.ComfortClass,
                                Values = subFeatureValues
                            };

                        return new FittingReportFeature {FeatureName = comfortClass.SoundClassText, SubFeatures = new List<FittingReportSubFeature> {subFeature}};
                    }
                ).ToList();
        }

        /// <summary>
        /// The Select below is deferred until ToList in the return statement, so class texts and
        /// cell texts are read only there; with no comfort classes the feature has an empty
        /// sub-feature list.
        /// </summary>
        public override FittingReportFeature Create()
        {
            var subFeatures = _soundManagerViewModel.ComfortClasses.Select
                (
                    comfortClass =>
                    {
                        var subFeatureValues = GetSubFeatureValuesForComfortClass(comfortClass, _side);
                        return new FittingReportSubFeature {SubFeatureName = comfortClass.SoundClassText, SubFeatureType = FittingReportSubFeatureType.ComfortClass, Values = subFeatureValues};
                    }
                );

            return new FittingReportFeature
            {
                FeatureName = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ComfortClasses),
                SubFeatures = subFeatures.ToList()
            };
        }
        #endregion
    }
}
