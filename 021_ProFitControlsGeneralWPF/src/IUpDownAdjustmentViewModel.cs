/*
 * View model for a stepper adjustment: increment and decrement commands, a sequence hook for
 * grouping repeated steps, and tooltips with or without a fitting side that UpdateTooltips
 * refreshes.
 */
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    public interface IUpDownAdjustmentViewModel
    {
        PreviewableCommand IncrementCommand { get;  }
        PreviewableCommand DecrementCommand { get; }

        IAdjustmentSequence AdjustmentSequence { get; }

        string IncrementToolTipWithoutSide { get; }
        string DecrementToolTipWithoutSide { get; }
        string GetIncrementTooltip(FittingSide side);
        string GetDecrementTooltip(FittingSide side);
        void UpdateTooltips();
    }

}
