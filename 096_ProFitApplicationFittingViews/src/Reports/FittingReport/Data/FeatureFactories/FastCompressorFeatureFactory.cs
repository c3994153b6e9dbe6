/*
 * Builds the fast-compressor feature for one fitting side under the sound manager's
 * fast-compressor label. It holds one ComfortClass-typed sub-feature per fast-compressor class,
 * named by the class text and filled by the shared comfort-class helper.
 */
#region

using System.Linq;
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Framework.Components;

#endregion

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data.FeatureFactories
{
    public class FastCompressorFeatureFactory : ComfortClassFeatureFactoryBase
    {
        #region Fields
        private readonly FittingSide _side;
        private readonly SoundManagerViewModel _soundManagerViewModel;
        #endregion

        #region Public Methods
        public FastCompressorFeatureFactory(FittingSide side, SoundManagerViewModel soundManagerViewModel)
        {
            _side = side;
            _soundManagerViewModel = soundManagerViewModel;
        }

        public override FittingReportFeature Create()
        {
            // A missing sound manager counts as unsupported, so Create returns null rather than
            // throwing, and callers must accept a null feature.
            if (!(_soundManagerViewModel?.IsFastCompressorSupported ?? false))
            {
                return null;
            }

            // Deferred until ToList in the return statement, so the classes are read only when the
            // feature is built.
            var subFeatures = _soundManagerViewModel.FastCompressorClasses.Select
                (
                    soundClass =>
                    {
                        var comfortClassSubFeatureValues = GetSubFeatureValuesForComfortClass(soundClass, _side);
                        return new FittingReportSubFeature
                        {
                            SubFeatureName = soundClass.SoundClassText,
                            SubFeatureType = FittingReportSubFeatureType.ComfortClass,
                            Values = comfortClassSubFeatureValues
                        };
                    }
                );

            return new FittingReportFeature
            {
                FeatureName = _soundManagerViewModel.FastCompressorLabel,
                SubFeatures = subFeatures.ToList()
            };
        }
        #endregion
    }
}
