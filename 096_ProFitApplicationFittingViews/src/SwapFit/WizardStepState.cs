/*
 * Progress state of a wizard step: incomplete, current or complete.
 */
namespace ProFit.Application.FittingViews.SwapFit
{
    public enum WizardStepState
    {
        Incomplete,
        CurrentStep,
        Complete
    }
}
