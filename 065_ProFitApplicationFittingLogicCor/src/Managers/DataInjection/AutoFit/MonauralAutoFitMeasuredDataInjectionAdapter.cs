/*
 * Feeds one side's auto-fit intermediary spectra into acoustic model optimization V3.
 * LoadMeasuredData packs the three spectra into a ModelPredictionResult, has the service process
 * it, and hands the output to the sub-feature. ResetData asks the sub-feature to drop its measured
 * data.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3;

namespace ProFit.Application.FittingLogicCore.Managers.DataInjection.AutoFit;

public class MonauralAutoFitMeasuredDataInjectionAdapter : IMonauralDataInjectionAdapter<MonauralAutoFitIntermediaryData>
{
    private readonly IAcousticModelOptimizationV3Service _amoV3Service;
    private readonly IAcousticModelOptimizationV3SubFeature _amoV3SubFeature;

    public MonauralAutoFitMeasuredDataInjectionAdapter(Side side, IAcousticModelOptimizationV3Service amoV3Service, IAcousticModelOptimizationV3SubFeature amoV3SubFeature)
    {
        Side = side;
        _amoV3Service = amoV3Service;
        _amoV3SubFeature = amoV3SubFeature;
    }

    public Side Side { get; }

    public void LoadMeasuredData(MonauralAutoFitIntermediaryData realEarData)
    {
        var modelPredictionResult = new ModelPredictionResult(
            realEarData.RealEarCouplerDifferenceHearingAid,
            realEarData.VentInCorrection,
            realEarData.VentOutCorrection
            );

        // The three trailing arguments are passed as zero, and the returned results go straight to
        // SetAutoFitResult along with true.
        var measuredLoadedResults = _amoV3Service.ProcessResults(modelPredictionResult, 0, 0, 0);

        _amoV3SubFeature.SetAutoFitResult(measuredLoadedResults, true);
    }

    public void ResetData()
    {
        // This call takes no side argument, so Side does not limit what gets cleared.
        _amoV3SubFeature.ClearAllMeasuredData();
    }

    public void Dispose()
    {
    }
}
