/*
 * A wizard page tied to one fitting side, with an option to show swap fit progress.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.SwapFit
{
    public interface ISwapFitWizardViewModel: IWizardViewModel
    {
        FittingSide SwapFitSide { get; }
        bool ShowSwapFitProgress { get; }
    }
}
