/*
 * Abstract base for adjustment view models; its constructor only calls the base.
 */
namespace ProFit.Application.TechnicalToolbox.AudiologyFeatures
{
    public abstract class AdjustmentViewModel : FeatureViewModelBase
    {
        protected AdjustmentViewModel() : base()
        {
        }
    }
}
