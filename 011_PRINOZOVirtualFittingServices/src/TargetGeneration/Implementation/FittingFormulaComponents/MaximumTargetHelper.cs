using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    /// <summary>
    /// Turns uncomfortable levels that the user entered on the audiogram into a maximum target.
    /// </summary>
    public static class MaximumTargetHelper
    {
        /// <summary>
        /// Each entered level, in dB HL, is converted to 2cc SPL; the result is given on
        /// desiredUclSpectrumDefinition, as real-ear SPL for the real-ear coupler mode and as 2cc
        /// SPL otherwise. When spectrumCalculation is given, the result is recorded in it.
        /// </summary>
        public static Spectrum GetUncomfortableThresholdsFromUserEnteredValues(
            Spectrum uncomfortableThresholds,
            CouplerMode couplerMode,
            FittingFormulaName fittingFormulaParameters,
            IAcousticViewConversionService acousticViewConversionService,
            SpectrumDefinition desiredUclSpectrumDefinition,
            ISpectrumCalculation spectrumCalculation = null)
        {
            uncomfortableThresholds.ThrowIfNull(nameof(uncomfortableThresholds));
            acousticViewConversionService.ThrowIfNull(nameof(acousticViewConversionService));
            desiredUclSpectrumDefinition.ThrowIfNull(nameof(desiredUclSpectrumDefinition));

            var twoCcSpl = new Spectrum(uncomfortableThresholds.Tones
                .Select(tone => acousticViewConversionService.ConvertHearingLossToTwoCCSPL(tone, fittingFormulaParameters)).ToList());

            var result = couplerMode == CouplerMode.RealEar
                ? acousticViewConversionService.ConvertTwoCCSPLToRealEarSplForAudiometer(twoCcSpl, desiredUclSpectrumDefinition, fittingFormulaParameters)
                : twoCcSpl.AdaptWithInterpolation(desiredUclSpectrumDefinition);

            spectrumCalculation?.SetResult(result, "Uncomfortable levels entered by the user");

            return result;
        }
    }
}
