using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace PRINOZO.Fitting.Services.VentRecommendation.Implementation
{
    /// <summary>
    /// Reads a prediction model of the vent recommendation from the JSON file embedded beside it, named after the
    /// model (written from the machine-learning provider factory: the models themselves are not part of this source,
    /// so the files ship empty).
    /// </summary>
    public abstract class VentRecommendationMachineLearningDataProvider : IVentRecommendationMachineLearningDataProvider
    {
        protected VentRecommendationMachineLearningDataProvider(string modelName)
        {
            var type = typeof(VentRecommendationMachineLearningDataProvider);
            using (var stream = type.Assembly.GetManifestResourceStream(type.Namespace + "." + modelName + ".json"))
            using (var reader = new StreamReader(stream))
            {
                var model = JsonConvert.DeserializeObject<PredictionModel>(reader.ReadToEnd());
                PredictionModelValues = model.PredictionModelValues;
                PredictionModelBiasValues = model.PredictionModelBiasValues;
            }
        }

        /// <inheritdoc/>
        public IReadOnlyList<IReadOnlyList<double>> PredictionModelValues { get; }

        /// <inheritdoc/>
        public IReadOnlyList<double> PredictionModelBiasValues { get; }

        private class PredictionModel
        {
            public List<List<double>> PredictionModelValues { get; set; } = new List<List<double>>();

            public List<double> PredictionModelBiasValues { get; set; } = new List<double>();
        }
    }
}
