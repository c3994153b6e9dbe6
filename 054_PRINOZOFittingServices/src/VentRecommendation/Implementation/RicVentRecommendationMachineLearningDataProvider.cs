namespace PRINOZO.Fitting.Services.VentRecommendation.Implementation
{
    /// <summary>
    /// The prediction model of receiver-in-canal styles.
    /// </summary>
    public class RicVentRecommendationMachineLearningDataProvider : VentRecommendationMachineLearningDataProvider
    {
        public RicVentRecommendationMachineLearningDataProvider()
            : base("RicVentRecommendationModel")
        {
        }
    }
}
