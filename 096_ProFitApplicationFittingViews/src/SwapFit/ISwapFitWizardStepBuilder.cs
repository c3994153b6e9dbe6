/*
 * Builds the swap fit wizard's steps. BuildSteps takes a progress callback, which receives a
 * number and a side, along with the command for going forward; the builder then exposes the steps,
 * the step list view model and the wizard data.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ProFit.Application.FittingLogicCore.FeatureCommandParameters;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.SwapFit
{
    public interface ISwapFitWizardStepBuilder
    {
        ObservableCollection<ISwapFitWizardViewModel> WizardSteps { get; }

        ISwapFitStepsViewModel StepsViewModel { get; }

        SwapFitWizardData WizardData { get; }

        void BuildSteps(Action<int, FittingSide> updateProgress, ICommand nextCommand);
    }
}
