/*
 * Contributes the gain acclimation parameter to the stateless environments process.
 * FetchPositionMaps looks up the "Gain Acclimation" feature data and stores a single bool position
 * map, or null when the data is absent. GetParametersToRead adds that map for supported
 * environments, so it depends on a prior fetch. ApplyEnvironmentToParameters has an empty body and
 * leaves destination values unchanged.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation.SubServices
{
    public class GainAcclimationStatelessEnvironmentsSubService : IStatelessEnvironmentsSubService
    {
        private readonly IPositionMapFactory _positionMapFactory;
        /// <summary>
        /// Key looked up in the feature data dictionary passed to FetchPositionMaps.
        /// </summary>
        private const string _featureDataKey = "Gain Acclimation";

        /// <summary>
        /// Holds the only state of this sub-service between FetchPositionMaps and
        /// GetParametersToRead. It is null before a fetch and after a fetch without feature data.
        /// </summary>
        private IPositionMap<bool> _gainAcclimationPositionMap;

        public GainAcclimationStatelessEnvironmentsSubService(IPositionMapFactory positionMapFactoryOverride = null)
        {
            _positionMapFactory = positionMapFactoryOverride ?? PositionMapFactory.Common;
        }

        public IReadOnlyCollection<ParameterIdentifier> GetParametersToRead(IHearingAidConfigurationKey hearingAidConfigurationKey, RepositoryContainer dataAccess, EnvironmentName environmentName, int sourcePresetIndex, string sourcePresetContext, IList<string> contextsToRemove)
        {
            var parametersToRead = new List<ParameterIdentifier>();
            // For an unsupported environment the map is ignored and an empty list is returned.
            if (StatelessEnvironmentsService.EnvironmentIsSupported(environmentName))
            {
                parametersToRead.AddIfSupported(_gainAcclimationPositionMap, contextsToRemove);
            }
            return parametersToRead;
        }

        public void ApplyEnvironmentToParameters(IHearingAidConfigurationKey hearingAidConfigurationKey, RepositoryContainer dataAccess, DigitalInstrumentValues destinationParameterValues, EnvironmentName environmentName, int destinationPresetIndex, string destinationPresetContext, IHearingAidConfiguration hearingAidConfiguration)
        {          
        }

        public void FetchPositionMaps(IReadOnlyDictionary<string, FeatureData> featureData, IPresetConfiguration presetConfiguration, int sourcePresetIndex, EnvironmentName environmentName)
        {
            // Resetting the map keeps a map from an earlier fetch from being used when the feature
            // is now absent.
            if (!featureData.ContainsKey(_featureDataKey))
            {
                _gainAcclimationPositionMap = null;
                return;
            }

            var gainAcclimationFeatureData = featureData[_featureDataKey];

            // Unlike the maps in the other sub-services, this one is created from the preset
            // configuration alone. No source preset index is passed to the factory.
            _gainAcclimationPositionMap =
                _positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(gainAcclimationFeatureData, "AutomaticIsEnabled", presetConfiguration);
        }
    }
}
