/*
 * Provides a comfort class for the sound manager that never applies changes to both ears at once.
 * It builds a position view model for each side and preset from int-valued adjustments. The Music
 * class gets the auto-music variant, and every other class gets the standard sound manager view
 * model.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Services;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Framework.Utils;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    public class SoundManagerAdjustmentClassViewModel : ComfortClassViewModel
    {
        /// <summary>
        /// The optional ear-to-ear class type is passed to the base. The other extra type is always
        /// None.
        /// </summary>
        public SoundManagerAdjustmentClassViewModel(AdjustmentClassType classType, bool allowCustomPrograms, IWinningTranslatedSynonymProvider wtsp, IFittingViewModelContext context, AdjustmentClassType earToEarType = AdjustmentClassType.None)
            : base(classType, allowCustomPrograms, wtsp, context, AdjustmentClassType.None, earToEarType)
        {
        }

        protected override bool ShouldApplyChangesBinaurally()
        {
            // Returning false keeps each side's change on that side only.
            return false;
        }

        /// <summary>
        /// Creates an instance of the position adjustment view model used by the sound manager
        /// </summary>
        protected override PositionAdjustmentViewModel<T> CreatePositionAdjustmentViewModel<T>(GetPresetAdjustment<T> getPresetAdjustment, Side side, int presetIndex)
        {
            var instrument = Instruments[side];
            // Returns null when the side's instrument has no virtual hearing aid or no getter was
            // supplied.
            if (instrument.VirtualHearingAid == null || getPresetAdjustment == null)
            {
                return null;
            }

            // Find the program identified by the given preset index
            AdjustmentInfo<T> adjInfo = getPresetAdjustment(instrument, presetIndex);
            // Sound manager component only supports int based adjustment.
            AdjustmentInfo<int> intValueAdjInfo = adjInfo as AdjustmentInfo<int>;
            if (intValueAdjInfo != null)
            {
                // Get the environment adjustment, if presets are being tracked.
                IAdjustment<EnvironmentName> environmentsAdjustment = adjInfo.TracksPresetEnabled
                    ? instrument.VirtualHearingAid.GetEnvironmentsAdjustment(adjInfo.PresetIndex)
                    : null;

                // For Music, only the raw adjustment is passed on, and the auto-music view model
                // re-wraps it with an empty description.
                if (ClassType == AdjustmentClassType.Music)
                {
                    return new SoundManagerAutoMusicPositionAdjustmentViewModel(
                               instrument.VirtualHearingAid,
                               side,
                               intValueAdjInfo.Adjustment,
                               intValueAdjInfo.Adjustment.GetCatLabelForCurrentPosition(),
                               environmentsAdjustment) as PositionAdjustmentViewModel<T>;
                }

                // Every non-Music class with an int adjustment reaches this point. A non-int
                // adjustment falls through to null.
                return new SoundManagerPositionAdjustmentViewModel(
                           instrument.VirtualHearingAid,
                           side,
                           intValueAdjInfo,
                           intValueAdjInfo.Adjustment.GetCatLabelForCurrentPosition(),
                           environmentsAdjustment) as PositionAdjustmentViewModel<T>;
            }
            return null;
        }
    }
}
