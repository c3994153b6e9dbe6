/*
 * Carries one auto-fit outcome: four correction spectra, all of which
 * AcousticModelOptimizationV3SubFeature forwards, plus three boolean flags about the measurement.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.MeasuredRealEarData;

public record AutoFitResult(
        Spectrum VentInCorrection, 
        Spectrum VentOutCorrection,
        Spectrum ResidualCavityCorrection,
        Spectrum RealEarCouplerDifferenceInsert,
        bool WearDetectionFlagged,
        bool UnreliableMeasurementFlagged,
        bool LeakDetectionFlagged);
