/*
 * Distinguishes music bars of the quick fit view from those of fine tuning.
 */
# nullable enable
namespace ProFit.Application.FittingViews.FittingGraphs.ViewModels;

internal enum MusicBarType
{
    QuickFit,
    FineTuning
}
