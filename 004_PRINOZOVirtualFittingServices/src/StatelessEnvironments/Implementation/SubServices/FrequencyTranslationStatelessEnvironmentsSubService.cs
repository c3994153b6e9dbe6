/*
 * Contributes the frequency translation parameters to the stateless environments process.
 * FetchPositionMaps reads the "Frequency Translation" feature data and stores an enabled-flag map
 * and a gain map for the source preset. GetParametersToRead adds those maps and three fixed
 * parameter identifiers. Because the maps live in fields, FetchPositionMaps should run first, or
 * GetParametersToRead sees maps from an earlier call. ApplyEnvironmentToParameters has an empty
 * body and changes no destination values.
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
    public class FrequencyTranslationStatelessEnvironmentsSubService: IStatelessEnvironmentsSubService
    {
        /// <summary>
        /// Key looked up in the feature data passed to FetchPositionMaps; if the key is missing,
        /// both maps are cleared.
        /// </summary>
        private const string _featureDataKey = "Frequency Translation";
        private readonly IPositionMapFactory _positionMapFactory;

        /// <summary>
        /// Null until FetchPositionMaps finds the feature data, and reset to null whenever a later
        /// fetch does not find it.
        /// </summary>
        private IPositionMap<bool> _isFrequencyTranslationEnabledPositionMap;
        private IPositionMap<int> _frequencyTranslationGainPositionMap;        

        public FrequencyTranslationStatelessEnvironmentsSubService(IPositionMapFactory positionMapFactoryOverride = null)
        {
            _positionMapFactory = positionMapFactoryOverride ?? PositionMapFactory.Common;
        }

        public IReadOnlyCollection<ParameterIdentifier> GetParametersToRead(IHearingAidConfigurationKey hearingAidConfigurationKey,
            RepositoryContainer dataAccess, EnvironmentName environmentName, int sourcePresetIndex, string sourcePresetContext,
            IList<string> contextsToRemove)
        {
            var parametersToRead = new List<ParameterIdentifier>();
            // For an unsupported environment nothing is added, and the returned list is empty.
            if (StatelessEnvironmentsService.EnvironmentIsSupported(environmentName))
            {
                parametersToRead.AddIfSupported(_isFrequencyTranslationEnabledPositionMap, contextsToRemove);
                parametersToRead.AddIfSupported(_frequencyTranslationGainPositionMap, contextsToRemove);

                // These three are added directly under sourcePresetContext rather than through a
                // position map. They are therefore requested for every supported environment, even
                // when the last fetch found no feature data, and contextsToRemove is not applied
                // to them here.
                parametersToRead.Add(new ParameterIdentifier(sourcePresetContext, "FrequencyTranslationKneeFrequency"));
                parametersToRead.Add(new ParameterIdentifier(sourcePresetContext, "FrequencyTranslationSplittingFilterGain"));
                parametersToRead.Add(new ParameterIdentifier(sourcePresetContext, "FrequencyTranslationWarpingRatio"));
            }
            return parametersToRead;
        }

        public void ApplyEnvironmentToParameters(IHearingAidConfigurationKey hearingAidConfigurationKey, RepositoryContainer dataAccess, DigitalInstrumentValues destinationParameterValues, EnvironmentName environmentName, int destinationPresetIndex, string destinationPresetContext, IHearingAidConfiguration hearingAidConfiguration)
        {
        }

        public void FetchPositionMaps(IReadOnlyDictionary<string, FeatureData> featureData, IPresetConfiguration presetConfiguration,
            int sourcePresetIndex, EnvironmentName environmentName)
        {
            // Clearing both maps keeps maps from an earlier fetch out of the next
            // GetParametersToRead call.
            if (!featureData.ContainsKey(_featureDataKey))
            {
                _isFrequencyTranslationEnabledPositionMap = null;
                _frequencyTranslationGainPositionMap = null;

                return;
            }

            var frequencyTranslationFeatureData = featureData[_featureDataKey];

            _isFrequencyTranslationEnabledPositionMap =
                _positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(frequencyTranslationFeatureData,
                    "IsFrequencyTranslationEnabled", presetConfiguration, sourcePresetIndex);

            // Gain is read as an int map, unlike the bool enabled flag above. Both are built for
            // sourcePresetIndex.
            _frequencyTranslationGainPositionMap =
                _positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(frequencyTranslationFeatureData,
                    "FrequencyTranslationGain", presetConfiguration, sourcePresetIndex);           
        }
    }
}
