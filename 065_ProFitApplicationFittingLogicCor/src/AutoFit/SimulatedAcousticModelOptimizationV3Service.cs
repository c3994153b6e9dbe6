/*
 * Stands in for the acoustic model optimization service by returning a prebuilt result.
 * GenerateAutoFitResult takes that result from the builder and, as a side effect, resets and
 * reinitializes max stable gain and feedback canceller state on the instrument's virtual hearing
 * aid through a fake provider. The measurement-processing entry points throw
 * NotSupportedException.
 */
#nullable enable


using ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3;
using PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3.Implementation;
using PRINOZO.VirtualFitting.Services.AcousticModelOptimization.Implementation;

namespace ProFit.Application.FittingLogicCore.AutoFit;

public class SimulatedAcousticModelOptimizationV3Service : IAcousticModelOptimizationV3Service
{
    /// <summary>
    /// Both fields accept null in the constructor, yet GenerateAutoFitResult dereferences them, so
    /// both must be non-null before it is called.
    /// </summary>
    private readonly AutoFitSimulatedResultBuilder? _resultBuilder;
    private readonly IFittingInstrument? _instrument;

    public SimulatedAcousticModelOptimizationV3Service(AutoFitSimulatedResultBuilder? resultBuilder, IFittingInstrument? instrument)
    {
        _resultBuilder = resultBuilder;
        _instrument = instrument;
    }

    /// <summary>
    /// Always null in this implementation.
    /// </summary>
    public Spectrum InwardFacingMicImpulseResponse { get; } = null!;

    /// <summary>
    /// deviceSpecificReceiverSensitivity is ignored; the returned reference is the one fetched from
    /// the builder before the feedback canceller steps run.
    /// </summary>
    public AutoFitResult GenerateAutoFitResult(Spectrum deviceSpecificReceiverSensitivity)
    {
        AutoFitResult result = _resultBuilder!.GetSimulationResult();

        var fbcGainDataProvider = new FakeDigitalMaxStableGainDataProvider(_instrument!.VirtualHearingAid);
        fbcGainDataProvider.ResetMaxStableGainAndFbcState();

        fbcGainDataProvider.SetMaxStableGain(_resultBuilder!.FbcSettingsProvider.GetTargetGainSpectrum, 0);
        // Initialization is passed true for every target result type except NoFeedbackMeasured.
        fbcGainDataProvider.InitializeFbc(_resultBuilder.FbcSettingsProvider.TargetResultType != SimulatedTalnomexResultType.NoFeedbackMeasured);

        return result;
    }

    public AutoFitResult ProcessResults(ModelPredictionResult modelPredictionResult,
                                        WearDetectionResult wearDetectionResult,
                                        LeakDetectionResult leakDetectionResult,
                                        UnreliableMeasurementResult unreliableMeasurementResult)
    {
        // Only GenerateAutoFitResult is usable here; this method and
        // SetInwardFacingMicMeasurements always throw.
        throw new NotSupportedException();
    }

    public void SetInwardFacingMicMeasurements(IReadOnlyList<double> denormalizedResponse, IReadOnlyList<double> scaledStimulus)
    {
        throw new NotSupportedException();
    }
}
