using PRINOZO.VirtualFitting.Features.Indicators;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    /// <summary>
    /// Provides an interface to a service responsible for initializing the frequency for each dynamic indicators.
    /// </summary>
    public interface IIndicatorFrequencyInitializationService
    {
        /// <summary>
        /// Initializes the frequency for an indicator
        /// </summary>
        /// <param name="indicatorEvent">The indicator event with the initialization context</param>
        /// <param name="indicator">The indicator to set frequency.</param>
        void InitializeFrequency(IndicatorEvent indicatorEvent, IIndicator indicator);
    }
}
