namespace PRINOZO.Fitting.Services.VentRecommendation
{
    using System.Collections.Generic;

    /// <summary>
    /// Provides the prediction model of the vent recommendation algorithm.
    /// </summary>
    public interface IVentRecommendationMachineLearningDataProvider
    {
        /// <summary>
        /// Gets the rows of the prediction model's weight matrix, one per channel used, one column per candidate vent size.
        /// </summary>
        IReadOnlyList<IReadOnlyList<double>> PredictionModelValues { get; }

        /// <summary>
        /// Gets the prediction model's bias, one value per candidate vent size.
        /// </summary>
        IReadOnlyList<double> PredictionModelBiasValues { get; }
    }
}
