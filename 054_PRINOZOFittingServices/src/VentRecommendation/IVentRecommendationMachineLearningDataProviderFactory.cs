namespace PRINOZO.Fitting.Services.VentRecommendation
{
    using TeldeLia.Definition.ProductStructures;

    /// <summary>
    /// Chooses the prediction model of the vent recommendation algorithm for a style (written from its implementation).
    /// </summary>
    public interface IVentRecommendationMachineLearningDataProviderFactory
    {
        /// <summary>
        /// Creates the prediction model provider for the given style.
        /// </summary>
        IVentRecommendationMachineLearningDataProvider CreateVentRecommenderMachineLearningDataProvider(Style style);
    }
}
