/*
 * Up/down factory for integer adjustments. It swaps the base increment and decrement commands for
 * multi-adjustment versions, which are built from the adjustment info and preset alone.
 */
using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public class MultiAdjustmentUpDownAdjustmentViewModelFactory : UpDownAdjustmentViewModelFactory<int>
    {
        #region Base Class Overrides

        protected override AdjustmentDecrementCommand<int> DecrementCommandCreator(AdjustmentInfo<int> adjustmentInfo, IAdjustment<EnvironmentName> preset, IReadOnlyList<int> positionSequence, CancelPositionChangeFunc<int>? cancelPositionChange = null)
        {
            // Each call builds a fresh command from the adjustment info and preset for this side.
            return new MultiAdjustmentDecrementCommand(adjustmentInfo, preset);
        }

        protected override AdjustmentIncrementCommand<int> IncrementCommandCreator(AdjustmentInfo<int> adjustmentInfo, IAdjustment<EnvironmentName> preset, IReadOnlyList<int> positionSequence, CancelPositionChangeFunc<int>? cancelPositionChange = null)
        {
            // Mirrors the decrement override, so both directions are built from the same two
            // inputs.
            return new MultiAdjustmentIncrementCommand(adjustmentInfo, preset);
        }

        #endregion Base Class Overrides
    }
}
