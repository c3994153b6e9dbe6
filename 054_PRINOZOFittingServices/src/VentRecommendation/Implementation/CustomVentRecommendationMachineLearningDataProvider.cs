namespace PRINOZO.Fitting.Services.VentRecommendation.Implementation
{
    /// <summary>
    /// The prediction model of custom, CROS trainer, open and flex styles.
    /// </summary>
    public class CustomVentRecommendationMachineLearningDataProvider : VentRecommendationMachineLearningDataProvider
    {
        public CustomVentRecommendationMachineLearningDataProvider()
            : base("CustomVentRecommendationModel")
        {
        }
    }
}
