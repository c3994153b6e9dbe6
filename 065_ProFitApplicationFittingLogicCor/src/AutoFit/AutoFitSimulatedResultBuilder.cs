/*
 * Assembles a simulated AutoFitResult from settable correction spectra and three anomaly flags.
 * Each spectrum starts as an empty Broadband100 spectrum, and every flag starts false.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization;
using Spectrum = PRINOZO.Common.ComponentFramework.Data.Spectrum;

namespace ProFit.Application.FittingLogicCore.AutoFit;

public class AutoFitSimulatedResultBuilder
{
    /// <summary>
    /// The `new()` initializer is replaced by the constructor's argument.
    /// </summary>
    public SimulatedMonauralFbcSettingsProvider FbcSettingsProvider { get; } = new();
    public Spectrum RECD { get; set; } = new(SpectrumDefinition.Broadband100);
    public Spectrum VentInCorrection { get; set; } = new(SpectrumDefinition.Broadband100);
    public Spectrum VentOutCorrection { get; set; } = new(SpectrumDefinition.Broadband100);
    public Spectrum ResidualCavityCorrection { get; set; } = new(SpectrumDefinition.Broadband100);

    public AutoFitSimulatedResultBuilder(SimulatedMonauralFbcSettingsProvider fbcSettingsProvider)
    {
        FbcSettingsProvider = fbcSettingsProvider;
    }

    public bool UnreliableMeasurementFlagged { get; set; }
    public bool LeakDetectionFlagged { get; set; }
    public bool WearDetectionFlagged { get; set; }

    public AutoFitResult GetSimulationResult()
    {
        // The flags are passed by position in the order wear, unreliable, leak, which differs from
        // the order the properties are declared in. Any reordering has to keep each value in its
        // matching constructor position.
        return new AutoFitResult(
            VentInCorrection,
            VentOutCorrection,
            ResidualCavityCorrection,
            RECD,
            WearDetectionFlagged,
            UnreliableMeasurementFlagged,
            LeakDetectionFlagged);
    }
}
