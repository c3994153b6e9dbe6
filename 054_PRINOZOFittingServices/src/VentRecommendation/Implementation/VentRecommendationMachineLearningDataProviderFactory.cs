/*
 * Picks the machine learning data provider from the style's shell code. Custom, CrosTrainer, Open
 * and Flex share the custom provider, Ric gets its own, and any other shell code throws.
 */
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System;

namespace PRINOZO.Fitting.Services.VentRecommendation.Implementation
{
    /// <summary>
    /// Based on the style, return the appropriate Vent Recommendation Machine Learning Data Provider.
    /// </summary>
    public class VentRecommendationMachineLearningDataProviderFactory : IVentRecommendationMachineLearningDataProviderFactory
    {
        /// <inheritdoc/>
        public IVentRecommendationMachineLearningDataProvider CreateVentRecommenderMachineLearningDataProvider(Style style)
        {
            var shellCode = style.ToShellCode();
            switch (shellCode)
            {
                // These four labels fall through to one return, so all of them get the same custom
                // model data.
                case ShellCode.Custom:
                case ShellCode.CrosTrainer:
                case ShellCode.Open:
                case ShellCode.Flex:
                    return new CustomVentRecommendationMachineLearningDataProvider();
                case ShellCode.Ric:
                    return new RicVentRecommendationMachineLearningDataProvider();
            }

            // Any shell code not listed above ends here, so an unsupported style fails at once
            // rather than getting a default model.
            throw new InvalidOperationException();
        }
    }
}
