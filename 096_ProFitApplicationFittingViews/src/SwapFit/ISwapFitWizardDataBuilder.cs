/*
 * Exposes the swap fit wizard data a builder has assembled.
 */
using ProFit.Application.FittingLogicCore.FeatureCommandParameters;

namespace ProFit.Application.FittingViews.SwapFit
{
    public interface ISwapFitWizardDataBuilder
    {
        SwapFitWizardData WizardData { get; }
    }
}
