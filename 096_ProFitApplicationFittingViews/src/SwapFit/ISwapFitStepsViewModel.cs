/*
 * Step list for the swap fit wizard. Steps are added by name, and the current step moves forward
 * or back, or completes in place.
 */
using System.Collections.ObjectModel;

namespace ProFit.Application.FittingViews.SwapFit
{
    public interface ISwapFitStepsViewModel
    {
        void MoveCurrentStepToNext();

        void MoveCurrentStepToPrevious();

        void CompleteCurrentStepWithoutMoving();

        void AddStep(string stepName);

        ObservableCollection<WizardStep> SwapFitSteps { get; }
    }
}
