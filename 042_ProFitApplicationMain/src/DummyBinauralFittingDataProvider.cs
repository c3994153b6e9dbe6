/*
 * Provides auto-center results for one fitting instrument. The instrument is the imported
 * FittingModel's right or left instrument, chosen by the imported Side.
 * CalculateAutoCenterStrategy chooses gain or output spectrums from the instrument's level unit.
 * It builds soft and loud target spectrums from the instrument's target, and model spectrums at
 * input levels checked for the current memory. These go to FittingDataManager.CalculateAutoCenter,
 * and the four visibility flags are then applied to the returned strategy. Every event-transaction
 * method throws NotSupportedException.
 */
using System.ComponentModel.Composition;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingViews;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using static PRINOZO.Common.EAModel.MecoModelInputTypeExtensions;
using SideIce = PRINOZO.Common.ComponentFramework.Data.Side;
using MecoModelInputSource = PRINOZO.Common.EAModel.MecoModelInputSource;
using SpectrumIce = PRINOZO.Common.ComponentFramework.Data.Spectrum;
using SpectrumDefinition = PRINOZO.Common.ComponentFramework.Data.SpectrumDefinition;

namespace ProFit.Application.Main;

/// <summary>
/// With the Shared creation policy, the MEF container gives one instance to every importer, so all
/// of them see the same Side and FittingModel.
/// </summary>
[Export]
[PartCreationPolicy(CreationPolicy.Shared)]
public class DummyBinauralFittingDataProvider : IBinauralFittingDataProvider
{
    [Import]
    public FittingModel FittingModel { get; set; }

    [Import]
    public FittingSide Side { get; set; }

    [Import]
    public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; set; }

    /// <summary>
    /// Returns null when the selected instrument has no VirtualHearingAid, so callers must handle a
    /// null result; otherwise it returns the computed strategy after the visibility criteria have
    /// been applied to it.
    /// </summary>
    public IAutoCenterResult CalculateAutoCenterStrategy<T>(bool softVisible, bool averageVisible, bool loudVisible, bool maxOutputVisible, Func<MecoModelInputSource> getModelInput) where T : IModelSpectrums
    {
        AutoCenterStrategyBase strategyToReturn = null;
        if (FittingInstrument.VirtualHearingAid != null)
        {
            // A Linear level unit selects gain spectrums; every other unit selects output
            // spectrums.
            if (FittingInstrument.ModelAndTargetParameters.LevelUnit == LevelUnit.Linear)
            {
                strategyToReturn = GetModelGainCurvesStrategy(FittingInstrument);
            }
            else
            {
                strategyToReturn = GetModelOutputCurvesStrategy(FittingInstrument);
            }

            // The criteria are applied after CalculateAutoCenter, so the strategy is computed from
            // all curves and then adjusted to the soft, average, loud and max-output curves that
            // are visible.
            var crit = new AutoCenterResponseVisibilityCriteria(softVisible, averageVisible, loudVisible, maxOutputVisible);
            strategyToReturn.ApplyCriteriaRules(crit);
        }

        return strategyToReturn;
    }

    public event EventHandler<BinauralFittingDataChangedEventArgs> BinauralFittingDataChanged;

    public IDisposable CreateBinauralEventTransaction(IEventTransactionContext context)
    {
        throw new NotSupportedException();
    }

    public IDisposable CreateMonauralEventTransaction(IEventTransactionContext context, SideIce side)
    {
        throw new NotSupportedException();
    }

    public IDisposable CreateEventTransactionForFittingSide(IEventTransactionContext context, FittingSide side)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// This is re-evaluated on each access, so changing Side between calls switches instruments;
    /// any value other than Right maps to the left instrument.
    /// </summary>
    private IFittingInstrument FittingInstrument => Side == FittingSide.Right ? FittingModel.RightFittingInstrument : FittingModel.LeftFittingInstrument;

    private ModelOutputSpectrums GetOutputCurves(IFittingInstrument fittingInstrument)
    {
        // The current memory index becomes the Meco input source; the same source checks all three
        // levels and is handed to the spectrums.
        MecoModelInputSource requestedMecoLevelInput = CurrentMemoryIndexProvider.CurrentMemoryIndex.ToMecoModelInputSource();
        IModelingResponseService modelingResponseService = fittingInstrument.VirtualHearingAid.GetComponent<IModelingResponseService>();
        // Each configured level passes through GetValidInputLevel, so the spectrums receive a
        // level the modeling service accepts for this input source, not necessarily the raw
        // configured value.
        int softInput = modelingResponseService.GetValidInputLevel(fittingInstrument.ModelAndTargetParameters.SoftInputLevel, requestedMecoLevelInput);
        int averageInput = modelingResponseService.GetValidInputLevel(fittingInstrument.ModelAndTargetParameters.AverageInputLevel, requestedMecoLevelInput);
        int loudInput = modelingResponseService.GetValidInputLevel(fittingInstrument.ModelAndTargetParameters.LoudInputLevel, requestedMecoLevelInput);
        return new ModelOutputSpectrums(fittingInstrument.VirtualHearingAid,
            requestedMecoLevelInput,
            fittingInstrument.ModelAndTargetParameters.InputStimulus,
            fittingInstrument.ModelAndTargetParameters.Coupler,
            softInput,
            averageInput,
            loudInput);
    }

    /// <summary>
    /// Mirrors GetOutputCurves but builds gain spectrums; both take the same inputs, so changes to
    /// one usually belong in the other.
    /// </summary>
    private ModelGainSpectrums GetModelGainCurves(IFittingInstrument fittingInstrument)
    {
        MecoModelInputSource requestedMecoLevelInput = CurrentMemoryIndexProvider.CurrentMemoryIndex.ToMecoModelInputSource();
        IModelingResponseService modelingResponseService = fittingInstrument.VirtualHearingAid.GetComponent<IModelingResponseService>();
        int softInput = modelingResponseService.GetValidInputLevel(fittingInstrument.ModelAndTargetParameters.SoftInputLevel, requestedMecoLevelInput);
        int averageInput = modelingResponseService.GetValidInputLevel(fittingInstrument.ModelAndTargetParameters.AverageInputLevel, requestedMecoLevelInput);
        int loudInput = modelingResponseService.GetValidInputLevel(fittingInstrument.ModelAndTargetParameters.LoudInputLevel, requestedMecoLevelInput);
        return new ModelGainSpectrums(fittingInstrument.VirtualHearingAid,
            requestedMecoLevelInput,
            fittingInstrument.ModelAndTargetParameters.InputStimulus,
            fittingInstrument.ModelAndTargetParameters.Coupler,
            softInput,
            averageInput,
            loudInput);
    }

    private SpectrumIce GetSoftTargetCurves()
    {
        // The display spectrums are keyed by level category and depend on the open-ear flag; a
        // null dictionary yields null. Because SortedList keys are ascending, the
        // SpectrumDefinition gets the Soft keys in ascending order, paired with their values.
        Dictionary<InputLevelCategory, SortedList<int, double>> dictionary = CommonFittingDataFunctions.GetDisplaySpectrumsFromTarget(FittingInstrument.Target, FittingInstrument.AcousticOptionSideManager.IsOpenEar);
        if (dictionary != null)
        {
            return new SpectrumIce(dictionary[InputLevelCategory.Soft].Values, new SpectrumDefinition(dictionary[InputLevelCategory.Soft].Keys));
        }

        return null;
    }

    private SpectrumIce GetLoudTargetCurves()
    {
        // Same lookup as GetSoftTargetCurves, taking the Loud entry instead.
        Dictionary<InputLevelCategory, SortedList<int, double>> dictionary = CommonFittingDataFunctions.GetDisplaySpectrumsFromTarget(FittingInstrument.Target, FittingInstrument.AcousticOptionSideManager.IsOpenEar);
        if (dictionary != null)
        {
            return new SpectrumIce(dictionary[InputLevelCategory.Loud].Values, new SpectrumDefinition(dictionary[InputLevelCategory.Loud].Keys));
        }

        return null;
    }

    private AutoCenterStrategyBase GetModelGainCurvesStrategy(IFittingInstrument fittingInstrument)
    {
        // The arguments run soft target, loud target, soft target, loud target, model, model. Each
        // getter call builds a new object, so targets are derived four times and model spectrums
        // twice per call.
        return FittingModel.FittingDataManager.CalculateAutoCenter<ModelGainSpectrums>(GetSoftTargetCurves(),
            GetLoudTargetCurves(),
            GetSoftTargetCurves(),
            GetLoudTargetCurves(),
            GetModelGainCurves(fittingInstrument),
            GetModelGainCurves(fittingInstrument));
    }

    private AutoCenterStrategyBase GetModelOutputCurvesStrategy(IFittingInstrument fittingInstrument)
    {
        return FittingModel.FittingDataManager.CalculateAutoCenter<ModelOutputSpectrums>(GetSoftTargetCurves(),
            GetLoudTargetCurves(),
            GetSoftTargetCurves(),
            GetLoudTargetCurves(),
            GetOutputCurves(fittingInstrument),
            GetOutputCurves(fittingInstrument));
    }
}
