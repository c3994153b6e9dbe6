using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;

namespace PRINOZO.VirtualFitting.Services.MeasuredRealEar.Implementation
{
    /// <summary>
    /// Checks and processes what the real-ear wizard measured (065 AutoRealEarMeasurementDataManager). It applies no
    /// tolerance, smoothing or calibration rule: a curve is within tolerance when the aid stores each of its bands as
    /// measured, and a band the tool gave no finite level takes the fitting formula's average real-ear unaided gain,
    /// the curve the manager stores when nothing was measured.
    /// </summary>
    public class MeasuredRealEarService : IMeasuredRealEarService
    {
        // The aid keeps both curves as signed 7-bit dB values and coerces the rest
        // (017 AutoRealEarMeasurementToolDataSubFeature).
        private const int MaxStoredLevel = (1 << 6) - 1;
        private const int MinStoredLevel = -MaxStoredLevel - 1;

#pragma warning disable 649 // 649 - The compiler is not able to see that objects are injected.
        [NeedsDependency]
        private readonly IAcousticViewConversionService _acousticViewConversionService;

        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
#pragma warning restore 649

        public Spectrum ProcessMeasuredRealEarUnaidedGain(Spectrum measuredRealEarUnaidedGain)
        {
            var average = _acousticViewConversionService.GetAverageRealEarUnaidedGain(measuredRealEarUnaidedGain.Definition,
                                                                                      _fittingConfigurationFeature.FittingFormula.Position);

            return new Spectrum(measuredRealEarUnaidedGain.Levels.Select((level, i) => double.IsFinite(level) ? level : average.Levels[i]),
                                measuredRealEarUnaidedGain.Definition);
        }

        public bool IsMeasuredRealEarUnaidedGainWithinTolerance(Spectrum measuredRealEarUnaidedGain) => IsStoredAsMeasured(measuredRealEarUnaidedGain);

        public bool IsModelErrorWithinTolerance(Spectrum autoRealEarModelError) => IsStoredAsMeasured(autoRealEarModelError);

        private static bool IsStoredAsMeasured(Spectrum spectrum) =>
            spectrum.Levels.All(level => double.IsFinite(level) && level >= MinStoredLevel && level <= MaxStoredLevel);
    }
}
