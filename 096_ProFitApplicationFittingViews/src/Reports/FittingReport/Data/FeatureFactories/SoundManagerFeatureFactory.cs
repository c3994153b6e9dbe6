/*
 * Produces the sound manager section of the fitting report for one side. It holds one comfort
 * class sub-feature for each sound enhancement class of the sound manager view model, with values
 * from the base class helper GetSubFeatureValuesForComfortClass. Nothing is produced when the view
 * model is missing or does not support sound enhancement.
 */
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Framework.Components;
using System.Linq;
using static ProFitStringEnums.ProFitStringKeys;

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data.FeatureFactories
{
    public class SoundManagerFeatureFactory : ComfortClassFeatureFactoryBase
    {
        private readonly FittingSide _side;
        private readonly SoundManagerViewModel _soundManagerViewModel;

        public SoundManagerFeatureFactory(FittingSide side, SoundManagerViewModel acousticAnalyzerViewModel)
        {
            _side                 = side;
            _soundManagerViewModel = acousticAnalyzerViewModel;
        }

        public override FittingReportFeature Create()
        {
            // The pattern is false both for a null view model and for unsupported enhancement, so
            // both cases return null.
            if (_soundManagerViewModel is not { IsSoundEnhancementSupported: true }) return null;

            // Select is deferred, so the per-class work runs when ToList is called while building
            // the returned feature, once per class in SoundEnhancementClasses order.
            var subFeatures = _soundManagerViewModel.SoundEnhancementClasses
                                                    .Select(soundClass =>
                                                            {
                                                                // The values come from the base class for this
                                                                // factory's side.
                                                                var values = GetSubFeatureValuesForComfortClass(soundClass, _side);

                                                                var subFeatureName = GetSubFeatureName(soundClass);

                                                                return new FittingReportSubFeature
                                                                       {
                                                                           SubFeatureName = subFeatureName,
                                                                           SubFeatureType = FittingReportSubFeatureType.ComfortClass,
                                                                           Values         = values
                                                                       };
                                                            });

            return new FittingReportFeature
                   {
                       FeatureName = UITranslator.GetString(FittingReport_Feature_SoundManager),
                       SubFeatures = subFeatures.ToList(),
                   };
        }

        /// <summary>
        /// Uses the class's own SoundClassText, except for monaural noise reduction, whose name is
        /// replaced by the translated mono page title.
        /// </summary>
        private static string GetSubFeatureName(ComfortClassViewModel soundClass)
        {
            var className = soundClass.SoundClassText;

            if (soundClass.ClassType == AdjustmentClassType.MonauralNoiseReduction)
            {
                className = UITranslator.GetString(Description_SoundEnhancement_MonoPage_Title);
            }

            return className;
        }
    }
}
