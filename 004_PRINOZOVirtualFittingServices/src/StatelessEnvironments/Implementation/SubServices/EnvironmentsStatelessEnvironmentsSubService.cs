using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation.SubServices
{
    /// <summary>
    /// Sub-service that writes the environment setting itself, read from the "Environments" feature
    /// data.
    /// </summary>
    public class EnvironmentsStatelessEnvironmentsSubService : IStatelessEnvironmentsSubService
    {
        #region Member Variables

        private IPositionMap<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> _positionMap;
        /// <summary>
        /// Stored by FetchPositionMaps only when the feature data is present, and used to look up
        /// mobile presets.
        /// </summary>
        private IPresetConfiguration _presetConfiguration;

        private readonly IPositionMapFactory _positionMapFactory;
        private const string _featureDataKey = "Environments";

        #endregion

        public EnvironmentsStatelessEnvironmentsSubService(IPositionMapFactory positionMapFactoryOverride = null)
        {
            _positionMapFactory = positionMapFactoryOverride ?? PositionMapFactory.Common;
        }

        #region IEnvironmentsSubService

        public IReadOnlyCollection<ParameterIdentifier> GetParametersToRead(IHearingAidConfigurationKey hearingAidConfigurationKey, RepositoryContainer dataAccess, PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName environmentName, int sourcePresetIndex, string sourcePresetContext, IList<string> contextsToRemove)
        {
            var result = new List<ParameterIdentifier>();

            if (StatelessEnvironmentsService.EnvironmentIsSupported(environmentName))
            {
                result.AddIfSupported(_positionMap, contextsToRemove);
            }

            return result;
        }

        public void ApplyEnvironmentToParameters(IHearingAidConfigurationKey hearingAidConfigurationKey, RepositoryContainer dataAccess, DigitalInstrumentValues destinationParameterValues, PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName environmentName, int destinationPresetIndex, string destinationPresetContext, IHearingAidConfiguration hearingAidConfiguration)
        {
            // Without a map there is nothing to write, and _presetConfiguration may never have
            // been set.
            if (_positionMap == null)
                return;
            
            PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName environmentToUse;
            if (StatelessEnvironmentsService.EnvironmentIsSupported(environmentName))
            {
                // In a mobile preset every environment except Disabled is written as Normal. For
                // example, Restaurant written to a mobile preset becomes Normal, while Disabled is
                // written as it is.
                environmentToUse = _presetConfiguration.MobilePresets.Contains(destinationPresetIndex)
                                    && environmentName != PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.Disabled ? 
                                    PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.Normal : environmentName;
            }
            else
            {
                // Unsupported environments leave the environment parameter as it was.
                return;
            }

            _positionMap.ApplyPositionMapToParameters(environmentToUse,
                        destinationPresetIndex, destinationPresetContext, destinationParameterValues);
        }

        public void FetchPositionMaps(IReadOnlyDictionary<string, FeatureData> featureData, IPresetConfiguration presetConfiguration, int sourcePresetIndex, PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName environmentName)
        {
            if (featureData.ContainsKey(_featureDataKey) == false)
            {
                // _presetConfiguration is not cleared here; the early return in
                // ApplyEnvironmentToParameters keeps it from being used while the map is null.
                _positionMap = null;
                return;
            }

            _presetConfiguration = presetConfiguration;
            var featureDataInstance = featureData[_featureDataKey];

            _positionMap =
                _positionMapFactory.CreateStringBasedPositionMapIfExists<
                    PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName>(
                    featureDataInstance, "Environment", presetConfiguration,
                    sourcePresetIndex);
        }

        #endregion
    }
}
