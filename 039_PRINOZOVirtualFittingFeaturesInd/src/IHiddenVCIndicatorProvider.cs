namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// The private (hidden) volume control indicator that stands behind a public one.
    /// </summary>
    public interface IHiddenVCIndicatorProvider
    {
        IIndicator GetPrivateVCIndicator(IIndicator publicIndicator);
    }
}
