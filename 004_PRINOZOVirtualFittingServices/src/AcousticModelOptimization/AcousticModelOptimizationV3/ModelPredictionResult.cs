/*
 * Carries the three spectra of one model prediction together as a positional record.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3
{
    public record ModelPredictionResult(Spectrum RealEarCouplerDifferenceHearingAid, Spectrum VentInCorrection, Spectrum VentOutCorrection) { }

}
