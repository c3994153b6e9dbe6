/*
 * Provides a monaural noise reduction sound class on the sound enhancement base. It builds sound
 * manager position view models for int-valued adjustments only, and its up/down controls step
 * through positions using transactional commands.
 */
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Utils;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace ProFit.Application.FittingViews.AcousticAnalyzer 
{
    public class MonauralNoiseReductionClassViewModel : SoundEnhancementClassViewModel
    {
        public MonauralNoiseReductionClassViewModel(bool allowCustomMemories, IWinningTranslatedSynonymProvider wtsp, IFittingViewModelContext context)
            : base(AdjustmentClassType.MonauralNoiseReduction, allowCustomMemories, wtsp, context)
        {
        }

        protected override PositionAdjustmentViewModel<T> CreatePositionAdjustmentViewModel<T>(GetPresetAdjustment<T> getPresetAdjustment, Side side, int presetIndex)
        {
            var instrument = this.Instruments[side];
            // Returns null when the side's instrument has no virtual hearing aid or no getter was
            // supplied. Callers must therefore accept a null view model.
            if (instrument.VirtualHearingAid == null || getPresetAdjustment == null)
            {
                return null;
            }
            
            // Find the program identified by the given preset index
            AdjustmentInfo<T> adjInfo = getPresetAdjustment(instrument, presetIndex);
            // This adjustment class only supports int based adjustment.
            AdjustmentInfo<int> intValueAdjInfo = adjInfo as AdjustmentInfo<int>;
            // The cast fails for any T other than int, so non-int adjustments fall through to the
            // null return at the end.
            if (intValueAdjInfo != null)
            {
                // Get the environment adjustment, if presets are being tracked.
                IAdjustment<EnvironmentName> environmentsAdjustment = adjInfo.TracksPresetEnabled
                    ? instrument.VirtualHearingAid.GetEnvironmentsAdjustment(adjInfo.PresetIndex)
                    : null;

                // The label shown is taken from the adjustment's current position at construction
                // time. The result is cast back to PositionAdjustmentViewModel<T>, which succeeds
                // here because T is int.
                return new SoundManagerPositionAdjustmentViewModel(
                           instrument.VirtualHearingAid,
                           side,
                           intValueAdjInfo,
                           intValueAdjInfo.Adjustment.GetCatLabelForCurrentPosition(),
                           environmentsAdjustment) as PositionAdjustmentViewModel<T>;
            }
            return null;
        }

        protected override IUpDownAdjustmentViewModelFactory<T> GetUpDownAdjustmentViewModelFactory<T>()
        {
            // A fresh factory is built on every call. UseTransactionalCommands is set before any
            // view model is made with it.
            return new MoveNextUpDownAdjustmentViewModelFactory<T>() { UseTransactionalCommands = true };
        }
    }
}
