/*
 * Tracks the ordered steps of the swap fit wizard, each in one of three states: Incomplete,
 * CurrentStep or Complete. Steps are appended with AddStep and all start Incomplete, so no step is
 * current until MoveCurrentStepToNext first runs and promotes the first one. The move methods find
 * the current step by its state rather than by index. They then complete or reset it and promote a
 * neighbour by searching the list again.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.SwapFit
{
    [Export(typeof(ISwapFitStepsViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SwapFitStepsViewModel : PropertyChangedViewModel, ISwapFitStepsViewModel
    {
        public ObservableCollection<WizardStep> SwapFitSteps { get; private set; }

        [ImportingConstructor]
        public SwapFitStepsViewModel()
        {
            SwapFitSteps = new ObservableCollection<WizardStep>();
        }

        public void AddStep(string stepName)
        {
            SwapFitSteps.Add(new WizardStep { Name = stepName });
        }

        public void CompleteCurrentStepWithoutMoving()
        {
            var currentStep = GetCurrentWizardStep();

            if (currentStep != null)
            {
                currentStep.Completion = WizardStepState.Complete;
            }
        }

        /// <summary>
        /// For example, with A Complete, B current and C Incomplete, this leaves A and B Complete
        /// and makes C current.
        /// </summary>
        public void MoveCurrentStepToNext()
        {
            var currentStep = GetCurrentWizardStep();

            if (currentStep != null)
            {
                currentStep.Completion = WizardStepState.Complete;
            }

            // If no step is still Incomplete, no step becomes current.
            var nextStep = SwapFitSteps.FirstOrDefault(step => step.Completion == WizardStepState.Incomplete);

            if (nextStep != null)
            {
                nextStep.Completion = WizardStepState.CurrentStep;
            }
        }

        /// <summary>
        /// For example, with A and B Complete and C current, this makes C Incomplete and B current.
        /// </summary>
        public void MoveCurrentStepToPrevious()
        {
            var currentStep = GetCurrentWizardStep();

            if (currentStep != null)
            {
                currentStep.Completion = WizardStepState.Incomplete;
            }

            var lastCompletedStep = SwapFitSteps.LastOrDefault(step => step.Completion == WizardStepState.Complete);

            if (lastCompletedStep != null)
            {
                lastCompletedStep.Completion = WizardStepState.CurrentStep;
            }
            else
            {
                // Reached when no step is Complete. First throws InvalidOperationException if the
                // list is empty.
                MoveCurrentStepToBeginning();
            }
        }

        /// <summary>
        /// Returns null when no step is current, for example before the first move; among several
        /// matches the earliest one wins.
        /// </summary>
        private WizardStep GetCurrentWizardStep()
        {
            return SwapFitSteps.FirstOrDefault(step => step.Completion == WizardStepState.CurrentStep);
        }

        private void MoveCurrentStepToBeginning()
        {
            var firstStep = SwapFitSteps.First();
            firstStep.Completion = WizardStepState.CurrentStep;
        }
    }

    public class WizardStep : PropertyChangedViewModel
    {
        private string _Name;

        public WizardStep()
        {
            Completion = WizardStepState.Incomplete;
        }

        public string Name
        {
            get { return _Name; }
            set { SetProperty(ref _Name, value); }
        }

        private WizardStepState _completion;
        public WizardStepState Completion
        {
            get { return _completion; }
            set { SetProperty(ref _completion, value); }
        }
    }
}
