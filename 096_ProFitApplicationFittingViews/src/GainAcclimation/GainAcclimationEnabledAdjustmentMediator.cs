/*
 * Boolean mediator for the acclimation on/off switch that can move a change to another side before
 * applying it. The requested side passes through an optional filter, and the base mediator then
 * applies the change while a busy cursor is shown.
 */
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using Zenrovio.Shared.Controls.WPF;
using System;

namespace ProFit.Application.FittingViews.GainAcclimation
{
    public class GainAcclimationEnabledAdjustmentMediator : BooleanAdjustmentMediator
    {
        private Func<FittingSide, FittingSide> _enabledSideFilter { get; }

        public GainAcclimationEnabledAdjustmentMediator(Pair<AdjustmentInfo<bool>> booleanAdjustmentInfos, IEventTransactionManager eventTransactionManager, Func<FittingSide, FittingSide> enabledSideFilter) : base(ShouldApplyChangesBinaurally, booleanAdjustmentInfos, eventTransactionManager)
        {
            _enabledSideFilter = enabledSideFilter;
        }

        /// <summary>
        /// Always false. This is the binaural rule handed to the base mediator.
        /// </summary>
        public static bool ShouldApplyChangesBinaurally() => false;

        public override void SetIsSelected(FittingSide side, bool isSelected)
        {
            try
            {
                ApplicationCursorManager.SetCursor(CursorType.Busy);
                FittingSide actualSide = side;
                if (_enabledSideFilter != null)
                {
                    actualSide = _enabledSideFilter(side);
                }
                // When the result is a single ear, the base call runs inside a transaction that is
                // created here and disposed as the block ends. A Binaural result goes straight to
                // the base.
                if (actualSide != FittingSide.Binaural)
                {
                    using (_eventTransactionManager.CreateBinauralEventTransaction(null))
                    {
                        base.SetIsSelected(actualSide, isSelected);
                    }
                }
                else
                {
                    base.SetIsSelected(actualSide, isSelected);
                }
            }
            finally
            {
                // Restores the cursor even if the filter or the base call throws.
                ApplicationCursorManager.RestoreFromCursor(CursorType.Busy);
            }

        }
    }
}
